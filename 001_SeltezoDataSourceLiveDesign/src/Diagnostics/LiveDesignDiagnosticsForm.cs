/*
 * Binds a diagnostic model to the form's controls. The constructor points the grid and the area
 * combo box at the model's lists, copies the model's version, area and preference values into the
 * inputs, and then attaches change handlers so that later edits write straight back into the
 * model. Run Check starts each worker under one shared session id. Each finished worker is handled
 * on the UI thread: its result is applied, and once every worker reports Run the session is ended
 * and Export is enabled. Worker PropertyChanged events update the state icon in that worker's row,
 * and preferences are saved when the form closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public partial class LiveDesignDiagnosticsForm : Form
    {
        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(typeof(LiveDesignDiagnosticsForm));

        /// <summary>
        /// Set only by the constructor that takes a model. The event handlers all read it, so they
        /// depend on that constructor having run.
        /// </summary>
        private readonly LiveDesignConnectorDiagnosticToolModel _model;
        /// <summary>
        /// A new id is made on each Run Check click. It is passed to every worker's Run and later
        /// to EndCheck, so all results are tied to one check.
        /// </summary>
        private Guid _runningSession;

        public LiveDesignDiagnosticsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calling this() runs InitializeComponent first, so the controls and binding sources exist
        /// before they are filled.
        /// </summary>
        public LiveDesignDiagnosticsForm(LiveDesignConnectorDiagnosticToolModel model) : this()
        {
            _model = model;
            bsDiagnostics.DataSource = _model.DiagnosticWorkers;
            bsSpotfireAreas.DataSource = _model.SpotfireAreas;
            foreach (DiagnosticWorker d in _model.DiagnosticWorkers)
                d.PropertyChanged += Diagnostic_PropertyChanged;

            // Values are copied before each TextChanged handler is attached, so these first
            // assignments do not write back into the model.
            mtbVersion.Text = _model.Version;
            mtbVersion.TextChanged += MtbVersion_TextChanged;

            cbAreas.SelectedItem = _model.SelectedArea;
            cbAreas.SelectedIndexChanged += CbAreas_SelectedIndexChanged;

            txtBootstrapConfigToolDirectory.Text = _model.DiagnosticPreferences?.ConfigToolPath;
            txtBootstrapConfigToolDirectory.TextChanged += TxtBootstrapConfigToolDirectory_TextChanged;
            txtBootstrapConfigToolDirectory.DoubleClick += TxtBootstrapConfigToolDirectory_DoubleClick;

            txtBootstrapFile.Text = _model.DiagnosticPreferences?.DefaultBootstrapFile;
            txtBootstrapFile.TextChanged += TxtBootstrapFile_TextChanged;
            txtBootstrapFile.DoubleClick += TxtBootstrapFile_DoubleClick;

            txtBootstrapFilePassword.Text = _model.DiagnosticPreferences?.DefaultBootstrapFilePassword;
            txtBootstrapFilePassword.TextChanged += TxtBootstrapFilePassword_TextChanged;

            Shown += LiveDesignDiagnosticsForm_Shown;
            Closed += LiveDesignDiagnosticsForm_Closed;

            // The handler is also called directly. This keeps _model.SelectedArea in step with the
            // combo box even when index 0 was already selected and no change event fires. It also
            // replaces the area assigned from the model just above.
            if (bsSpotfireAreas.Count > 0)
            {
                cbAreas.SelectedIndex = 0;
                CbAreas_SelectedIndexChanged(this, EventArgs.Empty);
            }
            else
            {
                cbAreas.SelectedIndex = -1;
            }
        }

        private void LiveDesignDiagnosticsForm_Shown(object sender, EventArgs e)
        {
            System.Security.Principal.IPrincipal CurrentUser = System.Threading.Thread.CurrentPrincipal;
            // Users in neither role get the first layout row collapsed to height 0. That row holds
            // the whole settings panel, so version, area and administrator fields are all hidden.
            if (!(CurrentUser.IsInRole("Admin") || CurrentUser.IsInRole("Administrator")))
            {
                tableLayoutPanel2.RowStyles[0].Height = 0;
            }
        }

        private void LiveDesignDiagnosticsForm_Closed(object sender, EventArgs e)
        {
            // Edits only change the in-memory preferences while the form is open; they are written
            // out here, on close.
            _model.DiagnosticPreferences?.Save();
        }

        private void TxtBootstrapFilePassword_TextChanged(object sender, EventArgs e)
        {
            _model.DiagnosticPreferences.DefaultBootstrapFilePassword = txtBootstrapFilePassword.Text;
        }

        private void TxtBootstrapFile_DoubleClick(object sender, EventArgs e)
        {
            var fileDialog = new OpenFileDialog {Filter = "Xml files (*.xml)|*.xml"};
            // Opens in the configured tool directory when one is set; otherwise the dialog keeps
            // its own default.
            fileDialog.InitialDirectory = !string.IsNullOrWhiteSpace(_model.DiagnosticPreferences.ConfigToolPath)
                                         ? _model.DiagnosticPreferences.ConfigToolPath
                                         : fileDialog.InitialDirectory;
            fileDialog.FileName = !string.IsNullOrWhiteSpace(_model.DiagnosticPreferences.DefaultBootstrapFile)
                ? _model.DiagnosticPreferences.DefaultBootstrapFile
                : fileDialog.FileName;
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                // Setting the text raises TxtBootstrapFile_TextChanged, which stores the chosen
                // path in the preferences.
                txtBootstrapFile.Text = fileDialog.FileName;
            }
        }

        private void TxtBootstrapFile_TextChanged(object sender, EventArgs e)
        {
            _model.DiagnosticPreferences.DefaultBootstrapFile = txtBootstrapFile.Text;
        }

        private void TxtBootstrapConfigToolDirectory_TextChanged(object sender, EventArgs e)
        {
            _model.DiagnosticPreferences.ConfigToolPath = txtBootstrapConfigToolDirectory.Text;
        }

        private void TxtBootstrapConfigToolDirectory_DoubleClick(object sender, EventArgs e)
        {
            var folderDialog = new FolderBrowserDialog();
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                // As with the bootstrap file, this assignment reaches the preferences through the
                // TextChanged handler.
                txtBootstrapConfigToolDirectory.Text = folderDialog.SelectedPath;
            }
        }

        private void CbAreas_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When nothing is selected (index -1), the as cast yields null, which clears the
            // model's area.
            _model.SelectedArea = cbAreas.SelectedItem as SpotfireArea;
        }

        private void MtbVersion_TextChanged(object sender, EventArgs e)
        {
            _model.Version = mtbVersion.Text;
        }

        private void Diagnostic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string threadName = System.Threading.Thread.CurrentThread.Name;
            // Workers may raise PropertyChanged off the UI thread. Invoke runs the grid update on
            // the UI thread and blocks the caller until it finishes.
            Invoke(() =>
            {
                threadName = System.Threading.Thread.CurrentThread.Name;
                DiagnosticWorker diagnostic = sender as DiagnosticWorker;
                if (diagnostic != null && e.PropertyName == nameof(DiagnosticWorker.CurrentState))
                {
                    DataGridViewRow row = null;

                    // The row is found by comparing each row's bound item with the sender by
                    // reference. If no row matches, nothing is changed.
                    foreach (DataGridViewRow r in dgvDiagnostics.Rows)
                    {
                        if (r.DataBoundItem == diagnostic)
                        {
                            row = r;
                            break;
                        }
                    }

                    if (row != null)
                    {
                        // Running shows the working icon and Run picks an icon from ResultStatus;
                        // any other state shows the question icon.
                        switch (diagnostic.CurrentState)
                        {
                            case DiagnosticState.Running:
                                row.Cells["State"].Value = Properties.Resources.working;
                                break;
                            case DiagnosticState.Run:
                                switch (diagnostic.ResultStatus)
                                {
                                    case ResultStatus.Ok:
                                        row.Cells["state"].Value = Properties.Resources.OK;
                                        break;
                                    case ResultStatus.Warning:
                                        row.Cells["state"].Value = Properties.Resources.Warning;
                                        break;
                                    case ResultStatus.Ko:
                                        row.Cells["state"].Value = Properties.Resources.KO;
                                        break;
                                    default:
                                        row.Cells["state"].Value = Properties.Resources.Question;
                                        break;
                                }

                                break;
                            default:
                                row.Cells["State"].Value = Properties.Resources.Question;
                                break;
                        }
                    }
                }
            });
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            try
            {
                // Both buttons are disabled so that no second check or export can start while this
                // session's workers are still running.
                btnExport.Enabled = false;
                btnRun.Text = "Running";
                btnRun.Enabled = false;
                _runningSession = Guid.NewGuid();

                foreach (DiagnosticWorker d in _model.DiagnosticWorkers)
                {
                    // The handler is subscribed before Run, so a worker that finishes at once
                    // still reaches it.
                    d.WorkFinished += Diagnostic_WorkFinished;
                    d.Run(_runningSession);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while starting workers", ex);
            }
        }

        private void Diagnostic_WorkFinished(object sender, WorkFinishedEventArg e)
        {
            try
            {
                // The handler is removed first, so each click adds exactly one subscription per
                // worker and repeated runs do not stack handlers.
                e.Worker.WorkFinished -= Diagnostic_WorkFinished;
                Invoke(() =>
                {
                    e.Worker.ApplyResult(e.Result);
                    // For example, with three workers the first two finishes leave Run disabled,
                    // and only the third enables it, ends the session and enables Export.
                    btnRun.Enabled = _model.DiagnosticWorkers.All(d => d.CurrentState == DiagnosticState.Run);
                    if (btnRun.Enabled)
                    {
                        btnRun.Text = "Run Check";
                        _model.EndCheck(_runningSession);
                        btnExport.Enabled = true;
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error("Error while displaying results", ex);
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            // ExportResults reports success, a message and the file path; these drive the result
            // dialog below.
            CheckExportResult result = _model.ExportResults();

            var exportResultForm = new LiveDesignExportResultForm();

            if (result.ExportDone)
            {
                exportResultForm.SetImageOk();
            }
            else
            {
                exportResultForm.SetImageKo();
            }

            exportResultForm.SetLabel(result.Message);
            exportResultForm.ShowDialog();

            // This flag is read after the modal dialog has closed, so it holds the user's choice
            // from that dialog.
            if (exportResultForm.OpenExportFolder)
            {
                OpenExportFolder(result.ExportFilePath);
            }
        }

        private void OpenExportFolder(string exportFilePath)
        {
            // Explorer's /select switch opens the folder with the file highlighted. Quote
            // characters are removed from the path so that it stays a single quoted argument.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe",
                $"/select, \"{exportFilePath?.Replace("\"", string.Empty)}\""));
        }
    }
}
