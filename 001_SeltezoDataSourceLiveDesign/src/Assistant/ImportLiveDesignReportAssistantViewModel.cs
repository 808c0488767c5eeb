/*
 * Drives a login-then-import assistant: the user logs in to a LiveDesign server, browses projects
 * and folders of LiveReports, picks one and imports it into a Spotfire data table. Commands start
 * work on thread-pool tasks, so connecting, catalog loading and import update the bound properties
 * from background threads. Document and preference changes are marshalled onto the application
 * thread. Most user-entered values live in the shared prompt model. The view model listens to its
 * own PropertyChanged to keep ReportId, CanImport and status visibility in step with them. Tree
 * item Selected events refill LiveReports, and a successful import raises Close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Seltezo.DataSource.LiveDesign;
using Seltezo.LiveDesign.Client;
using Seltezo.MoleculeConverter.Common;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    public class ImportLiveDesignReportAssistantViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Client that performs the connection check and the catalog export; only the two-argument
        /// constructor creates it, and both ConnectOrDisconnect and LoadLiveReports call it.
        /// </summary>
        private readonly LiveDesignModel _liveDesignModel;
        /// <summary>
        /// Shared with whoever built this view model; login, password, URL, report id, destination
        /// table and the Generate flags are read and written through it rather than copied into
        /// fields.
        /// </summary>
        private readonly LiveDesignDataSourcePromptModelForAssistant _model;

        private string _connectLabel;
        private bool _isConnected;
        private bool _isLiveReportsLoaded;
        private Visibility _statusDisplayed;
        private string _status;
        private string _statusFAIcon;
        private bool _isStatusSpinning;
        private ObservableCollection<LiveDesignProjectViewModel> _liveDesignProjects;
        private ObservableCollection<LiveReport> _liveReports;
        private bool _canImport;
        private LiveReport _activeReport;

        public ImportLiveDesignReportAssistantViewModel()
        {
            // Gives bound properties a backing object; the two-argument constructor replaces it
            // after this constructor has run.
            _model = new LiveDesignDataSourcePromptModelForAssistant();

            _connectLabel = "Login";
            _status = "Login before Displaying Reports";
            _statusDisplayed = Visibility.Visible;
            _liveDesignProjects = new ObservableCollection<LiveDesignProjectViewModel>();
            _liveReports = new ObservableCollection<LiveReport>();

            // Default of 360 s, passed to the catalog export as 360 * 1000 = 360000 ms; a
            // successful login overwrites it with the ExportTimeoutInSecond preference.
            ExportTimeoutInSeconds = 360;

            // Runs on a thread-pool task so the caller is not blocked; the catalog loads only when
            // the connect attempt leaves IsConnected true, so a logout click or a rejected login
            // loads nothing.
            ConnectCommand = new ActionCommand(
                () =>
                {
                    Task.Run(async () =>
                    {
                        await ConnectOrDisconnect();
                        if (IsConnected)
                        {
                           await LoadLiveReports();
                        }
                    });
                }, false);

            ImportCommand = new ActionCommand(
                () =>
                {
                    // The command itself does not disable the button; ImportLiveReport sets
                    // CanImport to false as its first step and restores it three seconds after
                    // finishing.
                    Task.Run(async () => { await ImportLiveReport(); });
                }, false);

            // Self-subscription that derives status visibility, the model's report id and
            // CanImport from other property changes; Dispose removes it along with external
            // handlers.
            PropertyChanged += OnPropertyChanged;
        }

        public ImportLiveDesignReportAssistantViewModel(LiveDesignDataSourcePromptModelForAssistant model, AnalysisApplication currentApplication) : this()
        {
            // Replaces the model created by the chained constructor, so every later read goes to
            // the caller's model.
            _model = model;
            _model.Application = currentApplication;
            _liveDesignModel = new LiveDesignModel(model.PythonVersion, LiveDesignDataSourceContext.TempFolder, LiveDesignDataSourceContext.UsePython);
            // The value equals what the model already holds, so the Password setter's equality
            // check raises no event here.
            Password = _model.Password;
            PasswordToSave = _model.SavePassword;
        }

        /// <summary>
        /// Example: picking a report with Id 42 stores "42" as the model's ReportId first, and
        /// then, because ActiveReport is also in the validation list, recomputes CanImport from
        /// Validate with that id in place.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLiveReportsLoaded")
            {
                // The status panel is shown while no catalog is loaded and hidden once loading
                // finishes.
                StatusDisplayed = !IsLiveReportsLoaded ? Visibility.Visible : Visibility.Hidden;
            }

            // Clearing the selection leaves the previous ReportId in the model.
            if (e.PropertyName == nameof(ActiveReport) && ActiveReport != null)
            {
                _model.ReportId = ActiveReport.Id.ToString();
            }

            // URL changes and Generate flag changes do not trigger revalidation.
            if (e.PropertyName == nameof(Password) || e.PropertyName == nameof(Login) || e.PropertyName == nameof(ActiveReport) || e.PropertyName == nameof(DataTableName))
            {
                CanImport = _model.Validate();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Login
        {
            get { return _model.Login; }
            set
            {
                _model.Login = value;
                RaisePropertyChanged();
            }
        }

        public string Password
        {
            get { return _model.Password; }
            set
            {
                // Unchanged values raise nothing, so assigning the same password does not rerun
                // validation.
                if (_model.Password != value)
                {
                    _model.Password = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string LiveDesignServerUrl
        {
            get { return _model.LiveDesignServerUrl; }
            set
            {
                _model.LiveDesignServerUrl = value;
                RaisePropertyChanged();
            }
        }

        public string ConnectLabel
        {
            get { return _connectLabel; }
            set
            {
                _connectLabel = value;
                RaisePropertyChanged();
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLiveReportsLoaded
        {
            get { return _isLiveReportsLoaded; }
            set
            {
                _isLiveReportsLoaded = value;
                RaisePropertyChanged();
            }
        }

        public Visibility StatusDisplayed
        {
            get { return _statusDisplayed; }
            set
            {
                _statusDisplayed = value;
                RaisePropertyChanged();
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged();
            }
        }

        public string StatusFAIcon
        {
            get { return _statusFAIcon; }
            set
            {
                _statusFAIcon = value;
                RaisePropertyChanged();
            }
        }

        public bool IsStatusSpinning
        {
            get { return _isStatusSpinning; }
            set
            {
                _isStatusSpinning = value;
                RaisePropertyChanged();
            }
        }

        public string DataTableName
        {
            get { return _model.DestinationDataTable; }
            set
            {
                _model.DestinationDataTable = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<LiveDesignProjectViewModel> LiveDesignReportsByProject
        {
            get { return _liveDesignProjects; }
            set
            {
                _liveDesignProjects = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Blank names are skipped. An exception from a subscriber is logged and swallowed, so the
        /// setter that called this still completes, although subscribers after the failing one in
        /// the invocation list are not reached.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!string.IsNullOrWhiteSpace(propertyName))
            {
                try
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception e)
                {
                    Logger.Error($"Error while raising property changed", e);
                }
            }
        }

        public ICommand ConnectCommand { get; set; }

        public ICommand ImportCommand { get; set; }

        /// <summary>
        /// Toggles on IsConnected: when disconnected it checks the credentials against the server,
        /// and when connected it logs out locally without contacting the server.
        /// </summary>
        public async Task ConnectOrDisconnect()
        {
            // Both services are fetched before the try block, so a failure here propagates to the
            // caller instead of reaching the error status path.
            var analysisApplicationThread = LiveDesignDataSourceContext.GetService<ApplicationThread>(_model.Application);
            var notifier = LiveDesignDataSourceContext.GetService<NotificationService>(_model.Application);
            try
            {
                if (!IsConnected)
                {
                    Status = "Trying to login to LiveDesign ...";

                    // A false result is not treated as an error: the status stays on the trying
                    // message and IsConnected remains false, so the command does not go on to load
                    // reports.
                    var connectionOk = await _liveDesignModel.CheckConnection(_model.LiveDesignServerUrl, _model.Login, _model.Password, "", _model.LiveDesignVersion, _model.PythonVersion);

                    if (connectionOk)
                    {
                        // Invoke blocks this task until the preferences are written on the
                        // application thread, so ExportTimeoutInSeconds holds the preference value
                        // before LoadLiveReports reads it.
                        analysisApplicationThread.Invoke(() =>
                        {
                            var preferences = LiveDesignDataSourceContext.GetPreferences(_model.Application);
                            ExportTimeoutInSeconds = preferences.ExportTimeoutInSecond;
                            preferences.Login = _model.Login;
                            preferences.SavePassword = PasswordToSave;
                            preferences.Password = _model.Password;
                            preferences.Save();
                        });
                        // IsConnected becomes true only after the preferences step has finished.
                        ConnectLabel = "Logout";
                        IsConnected = true;
                    }
                }
                else
                {
                    ConnectLabel = "Login";
                    // Clearing the password reruns validation through OnPropertyChanged, which
                    // recomputes CanImport.
                    Password = string.Empty;
                    IsConnected = false;

                    Status = "Login before Displaying Reports";
                    StatusFAIcon = "Lock";
                    StatusDisplayed = Visibility.Visible;
                    IsStatusSpinning = false;
                }
            }
            catch (Exception e)
            {
                // IsConnected is not changed here, only the label and status.
                Logger.Error($"Error while login to LiveDesign", e);
                ConnectLabel = "Login";

                Status = "Error occured during connection to LiveDesign. Login before Displaying Reports";
                notifier.AddErrorNotification("Error during LiveDesign Login", Status, e.Message);
                StatusFAIcon = "Lock";
                StatusDisplayed = Visibility.Visible;
                IsStatusSpinning = false;
            }
        }

        public int ExportTimeoutInSeconds { get; private set; }

        /// <summary>
        /// Rebuilds the project tree from a fresh catalog export. Several steps set Status and then
        /// sleep two seconds on the calling thread, so each message stays visible before the next
        /// one replaces it.
        /// </summary>
        public async Task LoadLiveReports()
        {
            var notifier = LiveDesignDataSourceContext.GetService<NotificationService>(_model.Application);
            try
            {
                //Reset Controls
                foreach (LiveDesignProjectViewModel projectViewModel in _liveDesignProjects)
                {
                    // Detaches the old tree items, so selecting one of them can no longer replace
                    // LiveReports once the new tree is bound.
                    projectViewModel.Selected -= ProjectViewModel_Selected;
                }

                LiveDesignReportsByProject = new ObservableCollection<LiveDesignProjectViewModel>();
                // Setting this flag to false makes OnPropertyChanged show the status panel during
                // loading.
                IsLiveReportsLoaded = false;

                //Update Status
                Status = "Loading LiveReports Catalog ...";
                StatusFAIcon = "Spinner";
                IsStatusSpinning = true;

                Thread.Sleep(2000);
                Status = $"Exporting LiveReports Catalog with {ExportTimeoutInSeconds} s timeout.";

                // Export LiveReports
                Dictionary<int, LiveDesignProject> projectLiveReports = await _liveDesignModel.GetLiveReports(_model.LiveDesignServerUrl, _model.Login, _model.Password, "", _model.LiveDesignVersion, _model.PythonVersion,
                    timeOutInMs: ExportTimeoutInSeconds*1000);

                // Compute counters
                int nbProjects = projectLiveReports?.Count ?? 0;
                int nbReports = 0;
                // A null export counts as zero projects and zero reports in the status text.
                if (projectLiveReports != null)
                {
                    foreach (var kvp in projectLiveReports)
                    {
                        nbReports += kvp.Value.ReportsCount();
                    }
                }

                //Update Status
                Status = $"Getting {nbProjects} Project(s) and {nbReports} Report(s)";
                Thread.Sleep(2000);

                //Order Projects by id
                var bindingListProjects = projectLiveReports.Select(kvp => kvp.Value).ToList();
                // Sorts by Id in ascending order: for ids 7 and 3 the comparer returns 1 for (7,
                // 3), so project 3 is placed first.
                bindingListProjects.Sort((a, b) => a.Id > b.Id ? 1 : a.Id < b.Id ? -1 : 0);

                //Umpdate Status
                var bindingList = new ObservableCollection<LiveDesignProjectViewModel>();
                // The displayed count grows as projects are added; with 20 reports in total and a
                // first project holding 5, the status reads "Report(s) displayed : 5/20".
                int nbDisplayedReports = 0;
                Status = $"Report(s) displayed : {nbDisplayedReports}/{nbReports}";

                //Fill Binding List
                bindingListProjects.ForEach(ldp =>
                {
                    LiveDesignProjectViewModel projectToLoad = new LiveDesignProjectViewModel(ldp);
                    projectToLoad.Selected += ProjectViewModel_Selected;

                    // Only folders and their direct subfolders are wired to Folder_Selected; a
                    // folder nested deeper raises Selected with no handler from this view model,
                    // and LiveReports stays as it was.
                    foreach (LiveDesignFolderViewModel currentFolder in projectToLoad.Folders)
                    {
                        currentFolder.Selected += Folder_Selected;
                        foreach (LiveDesignFolderViewModel currentSubFolder in currentFolder.Folders)
                        {
                            currentSubFolder.Selected += Folder_Selected;
                        }
                    }

                    bindingList.Add(projectToLoad);
                    // The project wrapper's ReportsCount returns the same count that was summed
                    // into nbReports, so the running total ends at nbReports.
                    nbDisplayedReports += projectToLoad.ReportsCount();
                    Status = $"Report(s) displayed : {nbDisplayedReports}/{nbReports}";
                });
                // The tree is published once, after every project is built, so the view never
                // receives a partly filled collection.
                LiveDesignReportsByProject = bindingList;

                //Update status
                Status = "LiveReports Loaded and Displayed";
                Thread.Sleep(2000);

                // Hides the status panel through OnPropertyChanged.
                IsLiveReportsLoaded = true;
            }
            catch (Exception e)
            {
                Logger.Error($"Error while loading LiveReports catalog", e);
                // The label goes back to Login but IsConnected stays true, so the next click on
                // the connect command takes the logout path.
                ConnectLabel = "Login";

                Status = "Error occured during LiveReports loading.";
                notifier.AddErrorNotification("Error during LiveDesign Login", Status, e.Message);
                StatusFAIcon = "Lock";
                StatusDisplayed = Visibility.Visible;
                IsStatusSpinning = false;
            }
        }

        /// <summary>
        /// Imports the report chosen in the model (ReportId, DestinationDataTable, Generate flags)
        /// on the application thread and reports the outcome through notifications and status text.
        /// After a three-second pause it raises Close on success or hides the status on failure.
        /// </summary>
        public async Task ImportLiveReport()
        {
            bool isSuccess = false;
            // Keeps the import button disabled for the whole run, including the closing pause.
            CanImport = false;
            var analysisApplication = LiveDesignDataSourceContext.GetService<AnalysisApplication>(_model.Application);
            var analysisApplicationThread = LiveDesignDataSourceContext.GetService<ApplicationThread>(_model.Application);
            var notifier = LiveDesignDataSourceContext.GetService<NotificationService>(_model.Application);
            try
            {
                IsLiveReportsLoaded = false;
                Status = "Importing LiveReport " + _model.ReportId + " to " + _model.DestinationDataTable + " ...";
                StatusFAIcon = "Spinner";
                IsStatusSpinning = true;
                StatusDisplayed = Visibility.Visible;

                // Invoke blocks until the document work is done, so the final status line runs
                // only after loading, and exceptions thrown inside reach the catch below.
                analysisApplicationThread.Invoke(() =>
                {
                    var dataSource = new LiveDesignDataSource(_model.LiveDesignServerUrl, _model.ReportId, _model.Login, _model.Password,
                                                              "", false, false, false, false, true)
                                     {
                                         GenerateMolFile = _model.GenerateMolFile,
                                         GenerateInChi = _model.GenerateInChi,
                                         GenerateLiveReportImage = _model.GenerateLiveReportImage,
                                         GeneratePNG = _model.GeneratePNG,
                                         GenerateSmiles = _model.GenerateSmiles
                                     };

                    // Progress becomes status text built from StepLabel, Done and Total; for
                    // example StepLabel "Rows", Done 3 and Total 10 give "Rows : 3/10".
                    EventHandler<ProgressEventArg> progressHandler = (sender, progressArg) => { Status = $"{progressArg.StepLabel} : {progressArg.Done}/{progressArg.Total}"; };
                    dataSource.SubscribeToOnProgress(progressHandler);

                    try
                    {
                        //If no document was found then create a new document 
                        if (analysisApplication.Document == null)
                        {
                            // With no open document, a new one is opened from the data source and
                            // its first table is renamed to the destination name.
                            var documentOpenSettings = new DocumentOpenSettings { AutoCreateFilters = true };
                            analysisApplication.Open(dataSource, documentOpenSettings);
                            analysisApplication.Document.Data.Tables.First().Name = _model.DestinationDataTable;
                        }
                        else
                        {
                            var doc = analysisApplication.Document;
                            //Update existing table if it already exists
                            if (doc.Data.Tables.TryGetValue(_model.DestinationDataTable, out var table))
                            {
                                // An existing table with the same name has its data replaced
                                // rather than a second table being added; the data source prompt
                                // is disabled first.
                                table.AutoCreateFilters = true;
                                dataSource.DisablePrompt = true;
                                table.ReplaceData(dataSource);
                            }
                            else
                            {
                                // Otherwise the data source is added to the open document as a new
                                // table under the destination name.
                                doc.Data.Tables.Add(_model.DestinationDataTable, dataSource, true);
                            }
                        }
                    }
                    finally
                    {
                        // Waits a second before detaching the progress handler, and detaches it
                        // even when loading throws.
                        Thread.Sleep(1000);
                        dataSource.UnsubscribeToOnProgress(progressHandler);
                    }

                    // Success means a table with the destination name exists afterwards; an empty
                    // table still counts as success, but it triggers a warning instead of the
                    // information notice.
                    if (analysisApplication.Document != null)
                    {
                        if (analysisApplication.Document.Data.Tables.TryGetValue(_model.DestinationDataTable, out DataTable dataTable))
                        {
                            analysisApplication.Document.AutoConfigure();
                            isSuccess = true;
                            if (dataTable.RowCount <= 0)
                            {
                                // Notifications are queued asynchronously on the application
                                // thread, because this code is already running inside its Invoke.
                                analysisApplicationThread.InvokeAsynchronously(() =>
                                {
                                    notifier.AddWarningNotification($"Data Table {_model.DestinationDataTable} created but with errors",
                                                                    $"Data Table {_model.DestinationDataTable} from LiveReport with id {_model.ReportId} has been created but no data was loaded from it",
                                                                    $"Data Table {_model.DestinationDataTable} from LiveReport with id {_model.ReportId} has been created but no data was loaded from it");
                                });
                            }
                            else
                            {
                                analysisApplicationThread.InvokeAsynchronously(() =>
                                {
                                    notifier.AddInformationNotification($"Data Table {_model.DestinationDataTable} loaded",
                                                                        $"Data Table {_model.DestinationDataTable} from LiveReport with id {_model.ReportId} has been loaded",
                                                                        $"Data Table {_model.DestinationDataTable} from LiveReport with id {_model.ReportId} has been loaded");
                                });
                            }
                        }

                        //Workaround for closing window
                        if (analysisApplication.Document.Data.Tables.TryGetValue(LiveDesignDataSourceContext.WorkaroundToDeleteTable, out DataTable table2))
                        {
                            // Removes the table named by WorkaroundToDeleteTable whenever the
                            // document contains it, whether or not the destination table was
                            // found.
                            analysisApplication.Document.Data.Tables.Remove(table2);
                        }
                    }

                });
                Status = "LiveReport " + _model.ReportId + " to " + _model.DestinationDataTable + " imported";

            }
            catch (Exception e)
            {
                Logger.Error($"Error during load of LiveReport {_model.ReportId}", e);
                Status = "Error during import of LiveReport " + _model.ReportId;
                // Posted asynchronously; the full exception text goes into the notification
                // details.
                analysisApplicationThread.InvokeAsynchronously(() =>
                {
                    notifier.AddErrorNotification($"Error while importing {_model.ReportId}", $"An error occured during import of the LiveReport {_model.ReportId}.", e.ToString());
                });

            }
            finally
            {
                // Each branch sleeps three seconds on another task and blocks this one with Wait
                // until it ends, so the result message stays visible. CanImport is restored in
                // both cases, and Close is raised only after a successful import.
                if (isSuccess)
                {
                    Task.Run(() =>
                    {
                        Thread.Sleep(3000);
                        CanImport = true;
                        RaiseCloseEvent();
                    }).Wait();
                }
                else
                {
                    Task.Run(() =>
                    {
                        Thread.Sleep(3000);
                        StatusDisplayed = Visibility.Hidden;
                        CanImport = true;
                    }).Wait();
                }


            }
        }

        /// <summary>
        /// Raised after a successful import; Dispose removes all of its subscribers.
        /// </summary>
        public event EventHandler Close;

        private void RaiseCloseEvent()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies the selected folder's reports into a new collection; a sender that is not a
        /// folder yields an empty list, which still replaces LiveReports.
        /// </summary>
        private void Folder_Selected(object sender, EventArgs e)
        {
            ObservableCollection<LiveReport> bindingList = new ObservableCollection<LiveReport>();
            LiveDesignFolderViewModel selectedFolder = sender as LiveDesignFolderViewModel;
            if (selectedFolder != null)
                foreach (LiveReport currentReport in selectedFolder.LiveReports)
                {
                    bindingList.Add(currentReport);
                }
            LiveReports = bindingList;
        }

        public ObservableCollection<LiveReport> LiveReports
        {
            get { return _liveReports; }
            set
            {
                _liveReports = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Setting this triggers OnPropertyChanged, which copies the report id into the model and
        /// revalidates.
        /// </summary>
        public LiveReport ActiveReport
        {
            get { return _activeReport; }
            set
            {
                _activeReport = value;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Bound to the import button state; OnPropertyChanged sets it from Validate, and
        /// ImportLiveReport turns it off and back on.
        /// </summary>
        public bool CanImport
        {
            get { return _canImport; }
            set
            {
                _canImport = value;

                RaisePropertyChanged();
            }
        }

        


        //Data Table Information to be imported

        public bool GenerateMolFile
        {
            get { return _model.GenerateMolFile; }
            set
            {
                _model.GenerateMolFile = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Like the other Generate flags, this is stored on the model and read when
        /// ImportLiveReport builds the data source; changing it does not rerun validation.
        /// </summary>
        public bool GeneratePNG
        {
            get { return _model.GeneratePNG; }
            set
            {
                _model.GeneratePNG = value;
                RaisePropertyChanged();
            }
        }

        public bool GenerateSmiles
        {
            get { return _model.GenerateSmiles; }
            set
            {
                _model.GenerateSmiles = value;
                RaisePropertyChanged();
            }
        }

        public bool GenerateInChi
        {
            get { return _model.GenerateInChi; }
            set
            {
                _model.GenerateInChi = value;
                RaisePropertyChanged();
            }
        }

        public bool GenerateLiveReportImage
        {
            get { return _model.GenerateLiveReportImage; }
            set
            {
                _model.GenerateLiveReportImage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Held only in this view model; a successful login copies it into the SavePassword
        /// preference.
        /// </summary>
        public bool PasswordToSave 
        { 
            get
            {
                return _passwordToSave;
            }
            set
            {
                _passwordToSave = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Works like Folder_Selected but for a project node, copying the project's LiveReports
        /// list.
        /// </summary>
        private void ProjectViewModel_Selected(object sender, EventArgs e)
        {
            ObservableCollection<LiveReport> bindingList = new ObservableCollection<LiveReport>();
            LiveDesignProjectViewModel selectedFolder = sender as LiveDesignProjectViewModel;
            if (selectedFolder != null)
                foreach (LiveReport currentReport in selectedFolder.LiveReports)
                {
                    bindingList.Add(currentReport);
                }
            LiveReports = bindingList;
        }

        /// <summary>
        /// The first call sets _disposed, and handlers are detached only when that call passes
        /// true. The view model's own OnPropertyChanged is detached as well, so derived state stops
        /// updating afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                if (this.PropertyChanged != null)
                {
                    foreach (Delegate delegateMethod in this.PropertyChanged.GetInvocationList())
                    {
                        PropertyChangedEventHandler handler = delegateMethod as PropertyChangedEventHandler;
                        if (handler != null)
                        {
                            this.PropertyChanged -= handler;
                        }
                    }
                }

                if (this.Close != null)
                {
                    foreach (Delegate delegateMethod in this.Close.GetInvocationList())
                    {
                        EventHandler handler = delegateMethod as EventHandler;
                        if (handler != null)
                        {
                            this.Close -= handler;
                        }
                    }
                }
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ImportLiveDesignReportAssistantViewModel));

        private bool _passwordToSave;
        private bool _disposed;
    }

}
