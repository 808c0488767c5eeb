/*
 * WinForms window that hosts LiveDesignToolsHubControl and ties its lifetime to the control's. The
 * model-taking constructor gives the control a new view model and listens for the control's Close,
 * which closes the form, and closing the form then disposes it.
 */
using System;
using System.Windows.Forms;
using Seltezo.DataSource.LiveDesign.Assistant.Models;
using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    /// <summary>
    /// Form hosting the LiveDesign tools hub control.
    /// </summary>
    public partial class LiveDesignToolsHubForm : Form
    {
        private readonly ILiveDesignDataSourceModelForView _model;
        public LiveDesignToolsHubForm()
        {
            InitializeComponent();
        }

        public LiveDesignToolsHubForm(ILiveDesignDataSourceModelForView model, AnalysisApplication currentApplication, bool closeToolAfterAction = true) : this()
        {
            _model = model;
            ldReportAssistant.ViewModel = new LiveDesignToolsHubViewModel(model, currentApplication, closeToolAfterAction, false);
            ldReportAssistant.Close += LdReportAssistant_Close;
            FormClosed += ImportLiveDesignReportAssistantForm_FormClosed;
        }

        private void ImportLiveDesignReportAssistantForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Dispose();
        }

        private void LdReportAssistant_Close(object sender, EventArgs e)
        {
            // The control's Close can arrive on a thread other than the form's, so Close is
            // marshalled onto the form's thread with Invoke before returning.
            if (InvokeRequired)
            {
                Invoke(new Action(Close));
                return;
            }
            Close();
        }

        private void ImportLiveDesignReportAssistantForm_Load(object sender, EventArgs e)
        {
            Focus();
        }
    }
}
