/*
 * Hosts the WPF assistant control inside a fixed-size Windows Forms window through an ElementHost
 * that fills the client area. The model constructor builds the view model from the prompt model
 * and the Spotfire application and gives it to the control. It then wires the control's Close
 * event to close the form. Closing the form disposes it, so one instance serves one session.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Integration;
using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    public class ImportLiveDesignReportAssistantForm : System.Windows.Forms.Form
    {
        private readonly LiveDesignDataSourcePromptModelForAssistant _model;
        public ImportLiveDesignReportAssistantForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so that the hosted control exists before
        /// its ViewModel and Close event are set.
        /// </summary>
        public ImportLiveDesignReportAssistantForm(LiveDesignDataSourcePromptModelForAssistant model, AnalysisApplication currentApplication) : this()
        {
            _model = model;
            ldReportAssistant.ViewModel = new ImportLiveDesignReportAssistantViewModel(model, currentApplication);
            ldReportAssistant.Close += LdReportAssistant_Close;
            this.FormClosed += ImportLiveDesignReportAssistantForm_FormClosed;
        }

        private void ImportLiveDesignReportAssistantForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Releases the form's resources as soon as it has closed, without waiting for a caller
            // to dispose it.
            this.Dispose();
        }

        private void LdReportAssistant_Close(object sender, EventArgs e)
        {
            // Close can arrive from a thread other than the form's; Invoke runs Close on the
            // form's thread and blocks until it returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(Close));
                return;
            }

            Close();
        }

        private void ImportLiveDesignReportAssistantForm_Load(object sender, EventArgs e)
        {
            // Gives the new window keyboard focus when it first loads.
            Focus();
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {

            // Only designer components are disposed here; the hosted control is released through
            // the form's control tree in base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportLiveDesignReportAssistantForm));
            this.wpfHost = new System.Windows.Forms.Integration.ElementHost();
            this.ldReportAssistant = new ImportLiveDesignReportAssistantControl();
            this.SuspendLayout();
            // 
            // wpfHost
            // 
            this.wpfHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wpfHost.Location = new System.Drawing.Point(0, 0);
            this.wpfHost.Name = "wpfHost";
            this.wpfHost.Size = new System.Drawing.Size(993, 702);
            this.wpfHost.TabIndex = 0;
            this.wpfHost.Child = this.ldReportAssistant;
            // 
            // ImportLiveDesignReportAssistantForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(993, 702);
            this.Controls.Add(this.wpfHost);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ImportLiveDesignReportAssistantForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import LiveDesign Report Assistant";
            this.Load += new System.EventHandler(this.ImportLiveDesignReportAssistantForm_Load);
            this.ResumeLayout(false);

        }        

        #endregion

        /// <summary>
        /// Bridges Windows Forms and WPF; its Child is the assistant control.
        /// </summary>
        private System.Windows.Forms.Integration.ElementHost wpfHost;
        private ImportLiveDesignReportAssistantControl ldReportAssistant;
    }
}
