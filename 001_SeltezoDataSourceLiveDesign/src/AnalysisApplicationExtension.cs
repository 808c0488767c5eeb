/*
 * Loads LiveReport data into the open Spotfire analysis through a LiveDesign data source, and
 * saves the analysis as a Gadget template or in place. An import either opens a new document,
 * replaces the source of an existing table or adds a new table, then writes LiveDesign table
 * properties and sends a notification. Later calls use those stored properties and data sources to
 * read back which LiveReport a table came from, optionally fetching fresh metadata from the
 * server. Most steps that touch the document run on the Spotfire ApplicationThread, and callers
 * block on a ManualResetEvent with a timeout until they finish. Saving hides the connector panels
 * first, then saves, then restores the panels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Seltezo.DataSource.LiveDesign.Assistant;
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.DataSource.LiveDesign.DataTables;
using Seltezo.DataSource.LiveDesign.Exceptions;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.LiveDesign.Client;
using Seltezo.MoleculeConverter.Common;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DataOperations;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Library;

namespace Seltezo.DataSource.LiveDesign
{
    public static class AnalysisApplicationExtension
    {
        /// <summary>
        /// log4net logger shared by every method here; errors that are caught and swallowed are
        /// recorded through it.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AnalysisApplicationExtension));

        /// <summary>
        /// Returns true only when, after loading, the document holds a table named by
        /// importModel.DestinationDataTable. That name may have been replaced by a unique one
        /// during the call. With notToInvokeOnApplicationThread left false, the work runs through
        /// ApplicationThread.Invoke. Set it to true only when the caller is already on the
        /// application thread.
        /// </summary>
        public static bool ImportLiveDesignReport(this AnalysisApplication analysisApplication,
            ImportLiveDesignReportModel importModel,
            EventHandler<ProgressEventArg> notificationHandler = null,
            bool notToInvokeOnApplicationThread = false)
        {
            // Captured and set inside the lambda below, then read after the lambda has run.
            var isSuccess = false;
            var applicationThread = LiveDesignDataSourceContext.GetService<ApplicationThread>(analysisApplication);
            var executingDataSource = new Action(() =>
            {
                // Measures only the loading step. It is stopped in the finally block before the
                // one-second pause, so that pause is not counted in the reported duration.
                var liveDesignDataSourceLoadingDuration = Stopwatch.StartNew();
                var dataSource = new LiveDesignDataSource(importModel.LiveDesignServerUrl,
                    importModel.ReportId, 
                    importModel.Login,
                    importModel.Password,
                    "", false, false, false, false, true)
                {
                    GenerateMolFile = importModel.GenerateMolFile,
                    GenerateInChi = importModel.GenerateInChi,
                    GenerateLiveReportImage = importModel.GenerateLiveReportImage,
                    GeneratePNG = importModel.GeneratePNG,
                    GenerateSmiles = importModel.GenerateSmiles
                };

                // Progress is reported through the caller's notificationHandler, which is attached
                // here and detached in the finally block below.
                dataSource.DisableNotification = true;
                dataSource.SubscribeToOnProgress(notificationHandler);

                Spotfire.Dxp.Data.DataTable newDataTable;
                try
                {
                    // If document is null then this is normal insertion data source case
                    if (analysisApplication.Document == null)
                    {
                        // With no document open, Open creates one from this data source. The first
                        // table of the new document is then renamed to the requested destination
                        // name.
                        analysisApplication.Open(dataSource, new DocumentOpenSettings { AutoCreateFilters = true });
                        if (analysisApplication.Document != null)
                        {
                            newDataTable = analysisApplication.Document.Data.Tables.First();
                            newDataTable.Name = importModel.DestinationDataTable;
                        }
                    }
                    else //This is an insertion or replacement in an existing document
                    {
                        var document = analysisApplication.Document;
                        // An existing table with the destination name keeps its identity and only
                        // gets the new data source. This is the refresh or replacement case.
                        if (document.Data.Tables.TryGetValue(importModel.DestinationDataTable, out newDataTable))
                        {
                            newDataTable.ReplaceDataSource(dataSource, analysisApplication);
                        }
                        else
                        {
                            // A name that fails IsValidName, for example one differing only in
                            // letter case from an existing table, is swapped for a unique one
                            // generated by Spotfire. importModel is updated, so the lookup after
                            // loading uses the new name and the user is warned of the change.
                            if (!document.Data.Tables.IsValidName(importModel.DestinationDataTable))
                            {
                                var wrongDataTableName = importModel.DestinationDataTable;
                                importModel.DestinationDataTable =
                                    document.Data.Tables.CreateUniqueName(importModel.DestinationDataTable);
                                analysisApplication.Notify(NotificationLevel.Warning,
                                    "LiveDesign Import Warning",
                                    "Wrong destination table name",
                                    $"As \"{wrongDataTableName}\" is not a valid data table name (already exists, maybe with different letter case), new unique name has been created by Spotfire \"{importModel.DestinationDataTable}\"");
                            }

                            document.Data.Tables.Add(importModel.DestinationDataTable, dataSource, true);
                        }
                    }
                }
                finally
                {
                    // Runs even when loading throws, so the progress handler is always
                    // unsubscribed. The handler is detached only after a one-second pause.
                    liveDesignDataSourceLoadingDuration.Stop();
                    Thread.Sleep(1000);
                    dataSource.UnsubscribeToOnProgress(notificationHandler);
                }

                if (analysisApplication.Document != null)
                {
                    // The table is looked up again by name because the no-document branch may have
                    // produced no document or table. Success, properties and notifications all
                    // depend on this lookup.
                    if (analysisApplication.Document.Data.Tables.TryGetValue(importModel.DestinationDataTable, out newDataTable))
                    {
                        analysisApplication.Document.AutoConfigure();

                        isSuccess = true;

                        AddDataTableProperties(analysisApplication, newDataTable, importModel);

                        // A zero row count still counts as success, but the user gets a warning
                        // listing likely causes instead of the duration message.
                        if (newDataTable.RowCount > 0)
                        {
                            var summary = $"Data Table {importModel.DestinationDataTable} for LiveReport \"{importModel.ReportName}\" (Id :{importModel.ReportId}) has been loaded";
                            // Duration is in seconds with fractions, for example 2500 ms becomes
                            // "2.5 second(s)".
                            var message = $"Data Table {importModel.DestinationDataTable} from LiveReport \"{importModel.ReportName}\" (Id :{importModel.ReportId}), from project \"{importModel.ProjectName}\" (Id : {importModel.ProjectId}) has been loaded in {liveDesignDataSourceLoadingDuration.ElapsedMilliseconds / 1000.0} second(s).";
                            analysisApplication.Notify(NotificationLevel.Info,
                                "Data Table " + importModel.DestinationDataTable + " loaded",
                                summary,
                                message);
                        }
                        else
                        {
                            analysisApplication.Notify(NotificationLevel.Warning,
                                "Data Table " + importModel.DestinationDataTable + " created but with warnings",
                                "Data Table " + importModel.DestinationDataTable + " from LiveReport (id  : " +
                                importModel.ReportId + ") has been created but no data was loaded from it.",
                                "Data Table " + importModel.DestinationDataTable + " from LiveReport (id : " +
                                importModel.ReportId + ") has been created but no data was loaded from it. This can happen if :\r\n\r\n\t- A filter in the LiveReport hides all data. If so, please reset or remove the filter\r\n\t- The Report has not been loaded in LiveReport since a long time. If so, just refresh the just created LiveDesign datasource to get the data");
                        }
                    }

                    // Any table whose name appears in WorkaroundToDeleteTables is removed after
                    // every import that leaves a document open, whether or not the destination
                    // table was found.
                    foreach (var tmpTableName in LiveDesignDataSourceContext.WorkaroundToDeleteTables)
                    {
                        if (analysisApplication.Document.Data.Tables.TryGetValue(tmpTableName,out var tmpTable))
                        {
                            analysisApplication.Document.Data.Tables.Remove(tmpTable);
                        }
                    }
                }
            });


            if (!notToInvokeOnApplicationThread)
            {
                applicationThread.Invoke(new ApplicationInvocation(() => { executingDataSource(); }));
            }
            else
            {
                executingDataSource();
            }

            return isSuccess;
        }


        /// <summary>
        /// Applies every entry of LiveDesignDataTablePropertiesHelper.Properties to the table in
        /// sequence. It does nothing when no document is open.
        /// </summary>
        public static void AddDataTableProperties(this AnalysisApplication analysisApplication,
            Spotfire.Dxp.Data.DataTable table,
            ImportLiveDesignReportModel importModel)
        {
            var document = analysisApplication.Document;

            if (document != null)
            {
                foreach (var liveDesignDataTableProperty in LiveDesignDataTablePropertiesHelper.Properties)
                {
                    liveDesignDataTableProperty.SetDataTableProperty(document, table, importModel);
                }
            }
        }

       
        /// <summary>
        /// Adapts a LiveDesignDataSourceModel to the import model. Only the table name and the
        /// InChI and LiveReport image flags are carried over; the other fields keep the defaults of
        /// ImportLiveDesignReportModel.
        /// </summary>
        public static void AddDataTableProperties(this AnalysisApplication analysisapplication, Spotfire.Dxp.Data.DataTable existingTable, LiveDesignDataSourceModel importModel)
        {
            analysisapplication.AddDataTableProperties(existingTable, new ImportLiveDesignReportModel(analysisapplication)
            {
                DestinationDataTable = existingTable.Name,
                GenerateInChi = importModel.GenerateInChi,
                GenerateLiveReportImage = importModel.GenerateLiveReportImage
            });
        }

        

        /// <summary>
        /// Queues the notification with InvokeAsynchronously, so it returns before the notification
        /// is added. Callers may therefore use it from inside code already running on the
        /// application thread.
        /// </summary>
        public static void Notify(this AnalysisApplication analysisApplication,
            NotificationLevel notificationLevel,
            string title,
            string summary,
            string details)
        {
            var notifier = LiveDesignDataSourceContext.GetService<NotificationService>(analysisApplication);
            var applicationThread = LiveDesignDataSourceContext.GetService<ApplicationThread>(analysisApplication);
            applicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
            {
                switch (notificationLevel)
                {
                    case NotificationLevel.Warning:
                        notifier.AddWarningNotification(title, summary, details);
                        break;
                    case NotificationLevel.Error:
                        notifier.AddErrorNotification(title, summary, details);
                        break;
                    // Info and any unlisted level both fall through to an information
                    // notification.
                    case NotificationLevel.Info:
                    default:
                        notifier.AddInformationNotification(title, summary, details);
                        break;
                }
            }));
        }

    /// <summary>
    /// Returns the names of the tables that IsLiveDesignRelatedDataTable accepts. It returns an
    /// empty list when no document is open. An exception is logged, and the names gathered before
    /// it are still returned.
    /// </summary>
    public static List<string> GetLiveDesignRelatedDataTables(this AnalysisApplication application)
    {
        var liveDesignRelatedDataTables = new List<string>();

        try
        {
            if (application.Document != null)
            {
                foreach (var document in application.Document.Data.Tables)
                {
                    if (document.IsLiveDesignRelatedDataTable(application.Document))
                    {
                        liveDesignRelatedDataTables.Add(document.Name);
                    }
                }
            }
        }
        catch(Exception e)
        {
            Logger.Error("Error while getting LiveDesign related data tables list",e);
        }

        return liveDesignRelatedDataTables;
    }

    /// <summary>
    /// Test if Spotfire document is Gadget ready or not (ie : has a data table named after one of the default
    /// destination tables and fed by a LiveDesign data source)
    /// </summary>
    /// <param name="analysisApplication"></param>
    /// <returns></returns>
    public static bool CheckGadgetReady(this AnalysisApplication analysisApplication)
        {
            // Set in the finally block of the invoked work, so the wait below ends as soon as the
            // check finishes, even if it throws.
            var signal = new ManualResetEvent(false);
            var isReadyForSaveAsGadgetTemplate = false;

            try
            {
                // If GetService returns null, nothing is invoked. The wait below then times out
                // after 1000 ms and the method returns false.
                analysisApplication.GetService<ApplicationThread>()?.Invoke(new ApplicationInvocation(() =>
                {
                    try
                    {
                        var preferences = LiveDesignDataSourceContext.GetPreferences(analysisApplication);

                        // Order does not matter here because Any checks every table against all
                        // three names.
                        var possibleDataTables = new List<string>
                        {
                            preferences.DefaultExportDataTableName,
                            LiveDesignDataSourceContext.DefaultDestinationTable,
                            LiveDesignDataSourceContext.LegacyDefaultDestinationTable
                        };


                        if (analysisApplication.Document != null)
                        {
                            // A table qualifies only if its name is one of the candidates and its
                            // source view contains a DataSourceOperation whose data flow is fed by
                            // a LiveDesignDataSource.
                            isReadyForSaveAsGadgetTemplate = analysisApplication.Document.Data.Tables.Any(t => possibleDataTables.Contains(t.Name) && t.GenerateSourceView().GetAllOperations<DataOperation>().Any(dataOperation =>
                                {
                                    if (dataOperation is DataSourceOperation dso)
                                    {
                                        var dataFlow = dso.GetDataFlow();
                                        if (dataFlow != null)
                                        {
                                            return dataFlow.DataSource is LiveDesignDataSource;
                                        }
                                    }

                                    return false;
                                }));
                        }
                        
                    }
                    finally
                    {
                        signal.Set();
                    }
                }));
                // The wait is bounded at one second; the result is whatever the flag holds when it
                // returns.
                signal.WaitOne(1000);
            }
            catch (Exception e)
            {
                Logger.Error("Error while checking if the current spotfire document is Gadget ready", e);
            }

            return isReadyForSaveAsGadgetTemplate;
        }

        /// <summary>
        /// From an open document with LiveReport data, get a template name. Either the current document library item title, or a default LiveReport name
        /// </summary>
        /// <param name="analysisApplication"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string GetGadgetTemplateName(this AnalysisApplication analysisApplication,
            ILiveDesignDataSourceModelForView model)
        {
            // Fallback name built from the report id, for example ReportId 42 gives "LiveReport
            // 42".
            var defaultDocumentName = "LiveReport " + model.ReportId;

            var applicationThread = analysisApplication.GetService<ApplicationThread>();
            var preferences = LiveDesignDataSourceContext.GetPreferences(analysisApplication);

            var spotfireLibrary = analysisApplication.GetService<LibraryManager>();
            var signal = new ManualResetEvent(false);
            applicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
            {
                try
                {
                    var defaultEmptyDocument = analysisApplication.GetEmptyDocument();

                    // The library title is used only when the document was saved to a library item
                    // other than the configured empty document. A document still opened from the
                    // empty template keeps the "LiveReport" fallback.
                    if (analysisApplication.Document != null &&
                        analysisApplication.DocumentMetadata.LibraryItemUsedBySave != null &&
                        analysisApplication.DocumentMetadata.LibraryItemUsedBySave.Id != defaultEmptyDocument.Id)
                    {
                        defaultDocumentName = analysisApplication.DocumentMetadata.LibraryItemUsedBySave.Title;
                    }
                }
                finally
                {
                    signal.Set();
                }
            }));
            // Returns the fallback name if the invoked work has not finished within 1000 ms.
            signal.WaitOne(1000);
            return defaultDocumentName;
        }

        public static LibraryItem GetEmptyDocument(this AnalysisApplication app)
        {
            LibraryItem libraryItem;
            var preferences = LiveDesignDataSourceContext.GetPreferences(app);
            var spotfireLibrary = app.GetService<LibraryManager>();


            // A preference value that parses as a Guid is looked up by id. Otherwise the lookup
            // goes by DefaultDocumentPathOrId as an analysis item path.
            if (Guid.TryParse(preferences.DefaultDocumentPathOrId,out var id))
            {
                spotfireLibrary.TryGetItem(id, out libraryItem);
            }
            else
            {
                spotfireLibrary.TryGetItem(preferences.DefaultDocumentPathOrId, LibraryItemType.Analysis, out libraryItem,LibraryItemRetrievalOption.IncludePath,LibraryItemRetrievalOption.IncludeProperties);

            }
            // Both lookups leave libraryItem null on failure, and the method then throws with the
            // preference value in the message, rather than returning null.
            if (libraryItem == null)
                throw new ApplicationException($"Empty document missing or not accessible with path or id {preferences.DefaultDocumentPathOrId} defined in preferences.");

            return libraryItem;

        }

        /// <summary>
        /// Returns the first LiveDesignDataSource found among the table's source operations, or
        /// null when none feeds the table.
        /// </summary>
        public static LiveDesignDataSource GetLiveDesignDataSource(Spotfire.Dxp.Data.DataTable table)
        {
            foreach (var dataOperation in table.GenerateSourceView().GetAllOperations<DataOperation>())
            {
                if (dataOperation is DataSourceOperation dso &&
                    dso.GetDataFlow()?.DataSource is LiveDesignDataSource lds2)
                {
                    return lds2;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null only when no document is open. Otherwise it throws when the requested or
        /// default table is missing, when the metadata call times out, or when that call fails.
        /// loginInfo's password is decrypted in place first, using the preferences.
        /// </summary>
        public static ExportMetadata GetCurrentExportedLiveReport(this AnalysisApplication app, LiveDesignLoginInput loginInfo, string requestDataTableName = null)
        {
            ExportMetadata toReturn = null;
            LiveDesignDataSourceContext.GetService<ApplicationThread>(app).Invoke(new ApplicationInvocation(() =>
            {
                if (app.Document != null)
                {
                    var preferences = LiveDesignDataSourceContext.GetPreferences(app);
                    var validationPref = LiveDesignDataSourceContext.GetPreferences<AdvancedConfigurationPreferences>(app);
                    loginInfo.DecryptPassword(preferences);

                    Spotfire.Dxp.Data.DataTable exportDataTable = null;

                    if (!string.IsNullOrWhiteSpace(requestDataTableName))
                    {
                        if (!app.Document.Data.Tables.Contains(requestDataTableName))
                        {
                            throw new ApplicationException($"Current document doesn't have DataTable named {requestDataTableName}");
                        }
                        app.Document.Data.Tables.TryGetValue(requestDataTableName, out exportDataTable);
                    }
                    else
                    {
                        // Without a requested name, the first existing table in this order is
                        // used: the legacy default, then the current default, then the preference
                        // name.
                        var possibleDataTables = new[]
                        {
                            LiveDesignDataSourceContext.LegacyDefaultDestinationTable,
                            LiveDesignDataSourceContext.DefaultDestinationTable,
                            preferences.DefaultExportDataTableName
                        };

                        foreach (var possibleDataTable in possibleDataTables)
                        {
                            if (app.Document.Data.Tables.TryGetValue(possibleDataTable, out exportDataTable))
                            {
                                break;
                            }
                        }
                    }

                    if (exportDataTable != null)
                    {
                        toReturn = new ExportMetadata();
                        var ds = GetLiveDesignDataSource(exportDataTable);

                        toReturn.GeneratedBy =
                            LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(app.Document, exportDataTable, "GeneratedBy");
                        // The stored property is a comma-separated list, for example "SMILES,MOL"
                        // becomes ["SMILES", "MOL"].
                        toReturn.ChemicalImportFormat = LiveDesignDataTablePropertiesHelper
                            .GetLiveDesignDataTablePropertyValue(app.Document, exportDataTable, "ChemicalImportFormat")
                            .Split(',').ToList();

                        var liveDesignClient = new LiveDesignModel("3.9", "", false);

                        LiveReport reportMetadata = null;

                        // Server metadata is fetched only when the table has a valid LiveDesign
                        // data source and the login is valid. Otherwise reportMetadata stays null
                        // and only the stored table properties can fill the result.
                        if (ds != null && ds.IsValid() && loginInfo.IsValid())
                        {
                            Exception workerException = null;
                            var manualResetEvent = new ManualResetEvent(false);
                            // The client call and its .Result wait run on a separate background
                            // thread, so the wait below can be cut off by a timeout. Exceptions
                            // are captured in workerException, and manualResetEvent is always set
                            // in the finally block.
                            var worker = new Thread(() =>
                            {
                                try
                                {
                                    reportMetadata = liveDesignClient.GetLiveReportMetadata(int.Parse(ds.LiveDesignReport), loginInfo.ServerUrl, loginInfo.Username, loginInfo.Password, "").Result;
                                }
                                catch (Exception e)
                                {
                                    workerException = e;
                                }
                                finally
                                {
                                    manualResetEvent.Set();
                                }
                            }) {Name = "GetLiveReportMetadataThread", IsBackground = true};

                            worker.Start();
                            // The preference is in seconds and WaitOne takes milliseconds, for
                            // example 30 becomes 30000 ms.
                            if (!manualResetEvent.WaitOne(validationPref.GetLiveReportMetadataTimeoutInSeconds * 1000))
                            {
                                throw new TimeoutException($"The GetLiveReportMetadata operation timed out (> {validationPref.GetLiveReportMetadataTimeoutInSeconds} second(s)). Contact your LiveDesign administrator and/or Spotfire administrator.");
                            }

                            if (workerException != null)
                            {
                                var message = "An error occurred during GetLiveReportMetadata operation.";
                                Logger.Error(message, workerException);
                                throw new ApplicationException(message, workerException);
                            }
                        }

                        // Stored table properties take precedence over the server. The server's
                        // report and project values are used, and written back as table
                        // properties, only when the LiveReportId property is absent.
                        if (exportDataTable.Properties.HasPropertyValue("LiveReportId"))
                        {
                            toReturn.ReportId = int.Parse(LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(app.Document, exportDataTable, "LiveReportId"));
                            toReturn.ReportName =
                                LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(app.Document, exportDataTable, "LiveReportName");
                            toReturn.ProjectId = int.Parse(LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(app.Document, exportDataTable, "ProjectId"));
                            toReturn.ProjectName =
                                LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(app.Document, exportDataTable, "ProjectName");
                        }
                        else if (reportMetadata != null)
                        {
                            // A second server call resolves the project named by the report.
                            // Writing the four properties means later calls read them from the
                            // table instead of the server.
                            var project = liveDesignClient.GetProjectMetadata(reportMetadata.ProjectId, loginInfo.ServerUrl, loginInfo.Username, loginInfo.Password, "").Result;

                            LiveDesignDataTablePropertiesHelper.SetPropertyValue(app.Document, exportDataTable, "LiveReportId", reportMetadata.Id.ToString());
                            LiveDesignDataTablePropertiesHelper.SetPropertyValue(app.Document, exportDataTable, "LiveReportName", reportMetadata.Title);

                            LiveDesignDataTablePropertiesHelper.SetPropertyValue(app.Document, exportDataTable, "ProjectId", project.Id.ToString());
                            LiveDesignDataTablePropertiesHelper.SetPropertyValue(app.Document, exportDataTable, "ProjectName", project.Name);

                            toReturn.ReportId = reportMetadata.Id;
                            toReturn.ReportName = reportMetadata.Title;
                            toReturn.ProjectId = project.Id;
                            toReturn.ProjectName = project.Name;
                        }

                        if (reportMetadata != null)
                        {
                            // Columns come only from server metadata, so the Columns value is
                            // never set when no metadata was fetched.
                            toReturn.Columns = reportMetadata.Metadata.Columns;
                        }
                    }
                    else
                    {
                        throw new ApplicationException("No LiveDesign related data table found in current document");
                    }
                }
            }));


            return toReturn;
        }
        /// <summary>
        /// Hides the LiveDesign connector custom panel on every page that has one. It returns each
        /// panel's previous visibility so SaveTemplateForGadget can restore it after saving. Pages
        /// without the panel are skipped.
        /// </summary>
        public static Dictionary<Panel, bool> HideLiveDesignConnectorForCurrentDocument(this AnalysisApplication analysisApplication)
        {
            var toReturn = new Dictionary<Panel, bool>();
            //For each page of document
            if (analysisApplication.Document != null)
            {
                foreach (var page in analysisApplication.Document.Pages)
                {
                    if (page.Panels.TryGetPanel(LiveDesignDataSourceTypeIdentifier.LiveDesignConnectorCustomPanel,
                        out var panel))
                    {
                        toReturn.Add(panel, panel.Visible);
                        panel.Visible = false;
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Save current spotfire document
        /// </summary>
        /// <param name="analysisApplication"></param>
        /// <param name="model">If model is a SaveAsTemplateModel instance then SaveAs is used</param>
        /// <param name="isInApplicationThread"></param>
        /// <returns></returns>
        public static bool SaveTemplateForGadget(this AnalysisApplication analysisApplication,
            ILiveDesignDataSourceModelForView model = null,
            bool isInApplicationThread = false,
            string errorTitle = "LiveDesign Connector Error")
        {
            // Returns true only if the save call completed within the 60-second wait. Failures are
            // logged and shown as error notifications instead of being thrown.
            var isSaved = false;
            var ps = analysisApplication.GetService<ProgressService>();

            Action saveAction = null;

            var signal = new ManualResetEvent(false);
            var panelVisibleByPages = new Dictionary<Panel, bool>();
            // The returned dictionary replaces the empty one, so showPanelAction restores exactly
            // the panels that were hidden.
            Action hidePanelAction = () => { panelVisibleByPages = analysisApplication.HideLiveDesignConnectorForCurrentDocument(); };
            Action showPanelAction = () =>
            {
                foreach (var keyValuePair in panelVisibleByPages)
                {
                    keyValuePair.Key.Visible = keyValuePair.Value;
                }
            };

            // A SaveAsTemplateModel triggers a SaveAs into the library. Any other model, including
            // null, saves the current document in place.
            if (model is SaveAsTemplateModel saveModel)
            {
                saveAction = () =>
                {
                    var path = "";
                    try
                    {
                        var preferences = LiveDesignDataSourceContext.GetPreferences(analysisApplication);
                        var libraryManager = analysisApplication.GetService<LibraryManager>();


                        // Slashes are trimmed so the join never doubles them. For example
                        // "/Templates/" with TemplatePath "LR/Mine" gives "/Templates/LR/Mine".
                        var defaultLibraryPath = preferences.DefaultLibraryPath.Trim('/');

                        path = "/" + defaultLibraryPath + "/" + saveModel.TemplatePath;

                        if (analysisApplication.Document != null)
                        {
                            try
                            {
                                // A library error while creating folders is wrapped in
                                // GetOrCreateFoldersException. That exception then reaches the
                                // general catch below with the LibraryException as its inner
                                // exception.
                                analysisApplication.GetOrCreateFolders(path);
                            }
                            catch(LibraryException e)
                            {
                                throw new GetOrCreateFoldersException(path,e);
                            }
                            if (libraryManager.TryGetItem(path, LibraryItemType.Folder, out var targetFolder,
                                LibraryItemRetrievalOption.IncludePath))
                            {
                                ps.ExecuteWithProgress("Saving Seltezo LiveDesign Gadget template " + path,
                                    "Saving Seltezo LiveDesign Gadget template " + path,
                                    () =>
                                    {
                                        ProgressService.CurrentProgress.ExecuteSubtask(
                                            "Setting store mode to StoredData");
                                        // Every LiveDesign-related table is switched to stored
                                        // data before SaveAs.
                                        analysisApplication.SetStoredDataModeForDataSources();
                                        ProgressService.CurrentProgress.ExecuteSubtask("Saving Spotfire document");
                                        analysisApplication.SaveAs(targetFolder, saveModel.TemplateName,
                                            new LibraryItemMetadataSettings() {Description = saveModel.TemplateDescription},
                                            new DocumentSaveSettings());
                                    });
                                isSaved = true;
                            }
                            else
                            {
                                throw new ApplicationException("Parent folder(s) : " + path +
                                                               " doesn't exist and was not created.");
                            }
                        }
                    }
                    catch (LibraryException e)
                    {
                        var title = $"An error occured when accessing Spotfire library. See details and contact library administrators for action.";

                        Logger.Error(e);
                        
                        analysisApplication.Notify(NotificationLevel.Error, errorTitle, title, e.ToString());
                    }
                    catch (Exception e)
                    {
                        var title = $"An error occured during {saveModel.TemplateName} save.";
                        if (e.InnerException is LibraryException le)
                        {
                            // For a missing parent-folder or write permission, the message names
                            // the path. A folder-creation failure keeps its own message instead.
                            if (le.FaultCode == LibraryExceptionFaultCode.LacksParentFolderPermission ||
                                le.FaultCode == LibraryExceptionFaultCode.LacksWritePermission )
                            {
                                title = e is GetOrCreateFoldersException ? e.Message : $"Current user has not sufficient permissions on {path} to save document in the Spotfire library. Please contact your Spotfire library administrator(s).";
                            }
                        }

                        Logger.Error(e);
                        analysisApplication.Notify(NotificationLevel.Error, errorTitle, title, e.ToString());
                    }

                    finally
                    {
                        // Set on every outcome, so the caller's wait never runs for the full 60
                        // seconds after a failure.
                        signal.Set();
                    }
                };
            }
            else
            {
                saveAction = () =>
                {
                    try
                    {
                        ps.ExecuteWithProgress("Saving " + analysisApplication.DocumentMetadata.LibraryItemUsedBySave?.Title,
                            "Saving " + analysisApplication.DocumentMetadata.LibraryItemUsedBySave?.Title,
                            () => { analysisApplication.Save(); });
                        isSaved = true;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                        analysisApplication.Notify(NotificationLevel.Error, errorTitle,
                            "An error occured during " + analysisApplication.DocumentMetadata.LibraryItemUsedBySave?.Title +
                            " save.", e.ToString());
                    }
                    finally
                    {
                        signal.Set();
                    }
                };
            }

            
            var applicationThread = analysisApplication.GetService<ApplicationThread>();


            // Whichever thread runs it, the panels are hidden before saving and restored
            // afterwards, so the saved file does not contain the connector panel as visible.
            if (!isInApplicationThread)
            {
                applicationThread.Invoke(new ApplicationInvocation(() =>
                {
                    hidePanelAction();
                    saveAction();
                    showPanelAction();
                }));
            }
            else
            {
                hidePanelAction();
                saveAction();
                showPanelAction();
            }

            // Bounded at 60 seconds; isSaved is read as it stands when the wait returns.
            signal.WaitOne(60000);
            return isSaved;
        }

        /// <summary>
        /// Create folder given by library path
        /// </summary>
        public static LibraryItem GetOrCreateFolders(this AnalysisApplication analysisApplication,string path, bool noCreation = false)
        {
            var lm = analysisApplication.GetService<LibraryManager>();
            if (lm.TryGetItem("/", LibraryItemType.Folder, out var targetFolder))
            {
                var currentPath = targetFolder.Path;

                foreach (var splitPath in path.Split('/'))
                {
                    if (!string.IsNullOrWhiteSpace(splitPath))
                    {
                        // The root path is "/", so the first segment is appended without an extra
                        // slash and later segments get one.
                        if (currentPath!="/")
                        {
                            currentPath = currentPath + "/" + splitPath;
                        }
                        else
                        {
                            currentPath += splitPath;
                        }
                        if (!lm.TryGetItem(currentPath, LibraryItemType.Folder, out var newTargetFolder,LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties) && !noCreation)
                        {
                            targetFolder = lm.CreateFolder(targetFolder, splitPath, new LibraryItemMetadataSettings());
                        }
                        else
                        {
                            // With noCreation set, a missing segment does not create a folder;
                            // targetFolder takes the lookup's result instead.
                            targetFolder = newTargetFolder;
                        }
                    }
                }
            }

            return targetFolder;
        }

        /// <summary>
        /// Set all LiveDesign related source to stored Data
        /// </summary>
        /// <param name="analysisApplication"></param>
        public static void SetStoredDataModeForDataSources(this AnalysisApplication analysisApplication)
        {
            foreach (var table in analysisApplication.Document.Data.Tables)
            {
                if (table.IsLiveDesignRelatedDataTable(analysisApplication.Document))
                {
                    foreach (var operation in table.GenerateSourceView().GetAllOperations<DataOperation>())
                    {
                        if (operation.CanSetDataLoadingBehavior(DataLoadingBehavior.StoredData))
                        {
                            operation.DataLoadingBehavior = DataLoadingBehavior.StoredData;
                        }
                    }
                }
            }
        }
    }
}
