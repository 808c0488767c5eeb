/*
 * Extension methods on the Spotfire AnalysisApplication that import a remote report into a
 * document data table, read export metadata back from such a table, and save the current document
 * as a library template. Work that touches the document is sent to the application thread through
 * ApplicationThread, while report-server calls run on a dedicated background thread through
 * GetValueFromWorkerThread, which blocks its caller until the call ends or times out.
 * ImportLiveDesignReport builds the data source, opens, adds or replaces the table, then writes
 * table properties through AddDataTableProperties and posts messages through Notify.
 * SaveTemplateForGadget runs two application-thread passes: one that prepares the document and one
 * that saves it and restores the document.
 */
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.DataSource.LiveDesign.DataTables;
using Seltezo.DataSource.LiveDesign.Exceptions;
using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.LiveDesign.Client;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DataOperations;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DataTable = Spotfire.Dxp.Data.DataTable;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    public static class AnalysisApplicationExtension
    {
        /// <summary>
        /// Shared logger for every method here; lookup helpers log their failures and return an
        /// empty or null result instead of throwing.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(typeof(AnalysisApplicationExtension));

        /// <summary>
        /// Returns true only when, after the work, the document holds a table named
        /// importModel.DestinationDataTable, using the possibly renamed value. When
        /// notToInvokeOnApplicationThread is true the work runs inline on the calling thread;
        /// otherwise it goes through applicationThread.Invoke, and the result is read from the
        /// captured flag once that call returns.
        /// </summary>
        public static bool ImportLiveDesignReport(this AnalysisApplication analysisApplication, ImportLiveDesignReportModel importModel,
            EventHandler<MoleculeConverter.Common.ProgressEventArg> notificationHandler = null, bool notToInvokeOnApplicationThread = false)
        {
            // Captured by the closure below and set only when the destination table is found after
            // the import.
            bool isSuccess = false;

            var applicationThread = LiveDesignDataSourceContext.GetService<ApplicationThread>(analysisApplication);
            // All the import work sits in one closure so that the same steps can run either
            // through the application thread or directly on the caller's thread.
            Action executingDataSource = new Action(() =>
            {
                // Times only the open, add or replace step; it is stopped in the finally block, so
                // the success message reports the load time and not the time spent on
                // notifications.
                Stopwatch stopwatch = Stopwatch.StartNew();
                // The constructor receives false for the export and generation flags, and the
                // object initializer then overwrites them with the model's values; FirstCreation
                // is always false on this path.
                var ds = new LiveDesignDataSource(importModel.LiveDesignServerUrl, importModel.ReportId,
                    importModel.Login, importModel.Password, importModel.JSessionId, importModel.ApiToken,
                    exportAllColumns: false, exportAllRows: false,
                    generateMolFile: false, generateInChi: false, generateSmiles: false)
                {
                    GenerateMolFile = importModel.GenerateMolFile,
                    GenerateInChi = importModel.GenerateInChi,
                    GenerateLiveReportImage = importModel.GenerateLiveReportImage,
                    GeneratePNG = importModel.GeneratePNG,
                    GenerateSmiles = importModel.GenerateSmiles,
                    ConvertFreeformToTags = importModel.ConvertFreeformToTags,
                    ExportAllColumns = importModel.ExportAllColumns,
                    ExportAllRows = importModel.ExportAllRows,
                    FirstCreation = false
                };
                // The progress handler is subscribed only for the duration of the import and is
                // removed again in the finally block, even when the import throws.
                ds.DisableNotification = true;
                ds.SubscribeToOnProgress(notificationHandler);

                try
                {
                    DataTable table;
                    // Without an open document, opening the data source creates a new document;
                    // its first table is then renamed to the requested destination name so the
                    // lookup after the import finds it.
                    if (analysisApplication.Document == null)
                    {
                        analysisApplication.Open(ds, new DocumentOpenSettings { AutoCreateFilters = true });
                        if (analysisApplication.Document != null)
                        {
                            table = analysisApplication.Document.Data.Tables.First();
                            table.Name = importModel.DestinationDataTable;
                        }
                    }
                    else
                    {
                        var doc = analysisApplication.Document;
                        // An existing table with the destination name is reused: its data source
                        // is replaced, so no second table is added.
                        if (doc.Data.Tables.TryGetValue(importModel.DestinationDataTable, out table))
                        {
                            table.ReplaceDataSource(ds, analysisApplication);
                        }
                        else
                        {
                            // A name that is not valid, for example one that already exists with
                            // different casing, is replaced by a unique name from Spotfire. The
                            // model is updated so the success check and the properties below use
                            // the new name, and the user gets a warning naming both values.
                            if (!doc.Data.Tables.IsValidName(importModel.DestinationDataTable))
                            {
                                string wrongName = importModel.DestinationDataTable;
                                importModel.DestinationDataTable = doc.Data.Tables.CreateUniqueName(importModel.DestinationDataTable);
                                analysisApplication.Notify(NotificationLevel.Warning,
                                    "LiveDesign Import Warning",
                                    "Wrong destination data table name",
                                    $"As \"{wrongName}\" is not a valid data table name (it already exists, maybe with a different case), a new unique name has been created by Spotfire: \"{importModel.DestinationDataTable}\"");
                            }
                            // Adds the new table together with a default visualization for it.
                            table = doc.Data.Tables.Add(importModel.DestinationDataTable, ds, addDataTableVisualization: true);
                        }

                        // The extra table plot is only added when the document already existed; a
                        // document created by Open in the branch above never gets one.
                        if(doc != null && importModel.CreateTablePlot)
                        {
                            // Uses the active page, falling back to the first page of the
                            // document.
                            var page = doc.ActivePageReference ?? doc.Pages[0];
                            var tablePlot = page.Visuals.AddNew(VisualTypeIdentifiers.Table).As<TablePlot>();
                            tablePlot.Data.DataTableReference = table;
                            tablePlot.AutoConfigure();
                            // A row height of 6 and AutoAddNewColumns, so columns that appear on a
                            // later refresh show up in the plot without configuring it again.
                            tablePlot.RowHeight = 6;
                            tablePlot.AutoAddNewColumns = true;
                        }
                    }
                }
                finally
                {
                    // Runs even when open, add or replace throws; the exception then leaves the
                    // closure and the success check below never runs, so the method cannot return
                    // true. The one-second pause occurs on whichever thread runs the closure, the
                    // application thread included.
                    stopwatch.Stop();
                    System.Threading.Thread.Sleep(1000);
                    ds.UnsubscribeToOnProgress(notificationHandler);
                }

                // Success is decided by looking the destination table up by name, not by the
                // outcome of the calls above; if Open left no document, the flag stays false.
                if (analysisApplication.Document != null && analysisApplication.Document.Data.Tables.TryGetValue(importModel.DestinationDataTable, out DataTable createdDataTable))
                {
                    // The document is auto-configured before the properties are written and before
                    // the user is told the result.
                    analysisApplication.Document.AutoConfigure();
                    isSuccess = true;
                    // Each registered table property is written from the import model, including
                    // the report and project details shown in the messages below.
                    AddDataTableProperties(analysisApplication, createdDataTable, importModel);
                    string shortTitle = "\"" + importModel.DestinationDataTable + "\" data table";
                    string longTitle = "The \"" + importModel.DestinationDataTable + "\" data table for the \"" + importModel.ReportName + "\" LiveReport (id: " + importModel.ReportId + ")";
                    string longTitleWithDetails = "The \"" + importModel.DestinationDataTable + "\" data table for the \"" + importModel.ReportName
                        + "\" LiveReport (id: " + importModel.ReportId + "), from the \"" + importModel.ProjectName + "\" project (id: " + importModel.ProjectId + ")";
                    // A table with no rows still counts as a success but produces a warning that
                    // lists the likely causes, instead of the info message.
                    if (createdDataTable.RowCount <= 0)
                    {
                        string noData = shortTitle + " created but has no data";
                        string noDataLongTitle = longTitle + " has been created but no data was loaded from it.";
                        string noDataLongTitleWithDetails = longTitleWithDetails + " has been created but no data was loaded from it. This can happen if:"
                            + "\n    - The LiveReport is empty"
                            + "\n    - A filter in the LiveReport hides all the data"
                            + "\n    - The LiveReport has not been loaded into LiveDesign for some time. If this is the case, refresh the newly created LiveDesign data source to get the data";
                        analysisApplication.Notify(NotificationLevel.Warning, noData, noDataLongTitle, noDataLongTitleWithDetails);
                    }
                    else
                    {
                        string dataLoaded = shortTitle + " loaded";
                        string dataLoadedLongTitle = longTitle + " has been loaded";
                        // Milliseconds are divided as a double, so 2350 ms is reported as "2.35
                        // second(s)".
                        string dataLoadedLongTitleWithDetails = longTitleWithDetails + $" has been loaded in {(double)stopwatch.ElapsedMilliseconds / 1000} second(s).";
                        analysisApplication.Notify(NotificationLevel.Info, dataLoaded, dataLoadedLongTitle, dataLoadedLongTitleWithDetails);
                    }
                }
            });

            // The default false sends the closure through the application thread; true runs it
            // directly on the current thread.
            if (!notToInvokeOnApplicationThread)
            {
                applicationThread.Invoke(new ApplicationInvocation(() =>
                {
                    executingDataSource();
                }));
            }
            else
            {
                executingDataSource();
            }

            return isSuccess;
        }

        /// <summary>
        /// Does nothing when no document is open; otherwise every property descriptor in
        /// LiveDesignDataTablePropertiesHelper.Properties writes its own value onto the table from
        /// the model.
        /// </summary>
        public static void AddDataTableProperties(this AnalysisApplication analysisApplication, DataTable table,
            ImportLiveDesignReportModel importModel)
        {
            var doc = analysisApplication.Document;
            if (doc != null)
            {
                foreach (var property in LiveDesignDataTablePropertiesHelper.Properties)
                {
                    property.SetDataTableProperty(doc, table, importModel);
                }
            }
        }

        /// <summary>
        /// Adapts a data source model into an import model so the same property writers can be
        /// reused. Only the table name and the five generation flags are copied; every other field
        /// keeps whatever the ImportLiveDesignReportModel constructor assigns.
        /// </summary>
        public static void AddDataTableProperties(this AnalysisApplication analysisApplication, DataTable existingTable,
            LiveDesignDataSourceModel importModel)
        {
            analysisApplication.AddDataTableProperties(existingTable, new ImportLiveDesignReportModel(analysisApplication)
            {
                DestinationDataTable = existingTable.Name,
                GenerateInChi = importModel.GenerateInChi,
                GenerateLiveReportImage = importModel.GenerateLiveReportImage,
                GenerateSmiles = importModel.GenerateSmiles,
                GenerateMolFile = importModel.GenerateMolFile,
                GeneratePNG = importModel.GeneratePNG
            });
        }

        /// <summary>
        /// Posts the notification with InvokeAsynchronously, so it returns before the notification
        /// is added and does not wait on the application thread. The service is resolved before
        /// posting; Info and any level not listed go to the information notification.
        /// </summary>
        public static void Notify(this AnalysisApplication analysisApplication, NotificationLevel notificationLevel, string title, string summary, string details)
        {
            var notifier = LiveDesignDataSourceContext.GetService<NotificationService>(analysisApplication);
            LiveDesignDataSourceContext.GetService<ApplicationThread>(analysisApplication).InvokeAsynchronously(new ApplicationInvocation(() =>
            {
                switch (notificationLevel)
                {
                    case NotificationLevel.Warning:
                        notifier.AddWarningNotification(title, summary, details);
                        break;
                    case NotificationLevel.Error:
                        notifier.AddErrorNotification(title, summary, details);
                        break;
                    case NotificationLevel.Info:
                    default:
                        notifier.AddInformationNotification(title, summary, details);
                        break;
                }
            }));
        }

        /// <summary>
        /// Gets the LiveDesign related data tables' names
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public static List<string> GetLiveDesignRelatedDataTables(this AnalysisApplication application)
        {
            // Collects the names of tables that IsLiveDesignRelatedDataTable accepts. An exception
            // is logged and the names gathered up to that point are still returned, so callers get
            // a partial or empty list, never an exception.
            var    tables = new List<string>();
            try
            {
                if (application.Document != null)
                {
                    foreach (var table in application.Document.Data.Tables)
                    {
                        if (table.IsLiveDesignRelatedDataTable())
                        {
                            tables.Add(table.Name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while getting LiveDesign related data tables list", e);
            }
            return tables;
        }

        /// <summary>
        /// Checks the Spotfire Document loaded has a valid LiveDesign DataTable as Template and if 'Save As Gadget Template' can be enabled in the ribbon
        /// </summary>
        /// <param name="analysisApplication"></param>
        public static bool CheckGadgetReady(this AnalysisApplication analysisApplication)
        {
            // Signals when the application-thread check has finished. The check passes when some
            // table whose name is one of GetPossibleDataTables has a LiveDesignDataSource among
            // its source view operations.
            System.Threading.ManualResetEvent
                signal = new System.Threading.ManualResetEvent(false);

            bool isReadyForSaveAsGadgetTemplate = false;
            try
            {
                analysisApplication.GetService<ApplicationThread>()?.Invoke(new ApplicationInvocation(() =>
                {
                    try
                    {
                        // The candidate names come from the preferences and the two context
                        // defaults; a matching name alone is not enough, the table must also have
                        // the data source below.
                        var possibleDataTables = analysisApplication.GetPossibleDataTables();

                        if (analysisApplication.Document != null)
                        {
                            isReadyForSaveAsGadgetTemplate = analysisApplication.Document.Data.Tables.Any(t =>
                                possibleDataTables.Contains(t.Name) && t.GenerateSourceView().GetAllOperations<DataOperation>()
                                    .Any(dataOperation =>
                                    {
                                        // Only data source operations with a data flow are
                                        // inspected; every other operation type counts as not
                                        // matching.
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
                            // Leaves only the lambda; the finally block still sets the signal.
                            return;
                        }
                    }
                    finally
                    {
                        // Set in finally so the waiting caller is released even when the check
                        // throws.
                        signal.Set();
                    }
                }));
                // Waits at most one second. If GetService returns no ApplicationThread, the ?.
                // skips Invoke entirely and this wait simply times out, leaving the result false.
                signal.WaitOne(1000);
            }
            catch (Exception e)
            {
                Logger.Error("Error while checking if the current spotfire document is Gadget ready", e);
            }

            return isReadyForSaveAsGadgetTemplate;
        }

        /// <summary>
        /// Candidate names in this order: the preference's export table name, the current default
        /// and the legacy default. Equal names are not removed, which does not affect the Contains
        /// check used on this list.
        /// </summary>
        public static List<string> GetPossibleDataTables(this AnalysisApplication analysisApplication)
        {
            var ldPreferences = LiveDesignDataSourceContext.GetPreferences(analysisApplication);
            return new List<string>
                {                    
                    ldPreferences.DefaultExportDataTableName,
                    LiveDesignDataSourceContext.DefaultDestinationTable,
                    LiveDesignDataSourceContext.LegacyDefaultDestinationTable
                };
        }

        /// <summary>
        /// Starts from "LiveReport {id}", for example "LiveReport 42" for report id 42, and
        /// replaces it with the title of the library item the document was last saved to, unless
        /// that item is the configured default document.
        /// </summary>
        public static string GetGadgetTemplateName(this AnalysisApplication analysisApplication,
            ILiveDesignDataSourceModelForView model)
        {
            var fileName = $"LiveReport {model.ReportId}";

            var applicationThread = analysisApplication.GetService<ApplicationThread>();
            var ldPreferences = LiveDesignDataSourceContext.GetPreferences(analysisApplication);
            var libraryManager = analysisApplication.GetService<LibraryManager>();

            System.Threading.ManualResetEvent signal = new System.Threading.ManualResetEvent(false);

            // Posted asynchronously and then awaited for at most one second; if the application
            // thread does not finish in time, the default name is returned.
            applicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
            {
                try
                {
                    var defaultDocument = analysisApplication.GetDefaultDocument();
                    if (analysisApplication.Document != null && analysisApplication.DocumentMetadata.LibraryItemUsedBySave != null)
                    {
                        // When no default document is configured, any item the document was saved
                        // to supplies the title.
                        if (defaultDocument == null || analysisApplication.DocumentMetadata.LibraryItemUsedBySave.Id != defaultDocument.Id)
                        {
                            fileName = analysisApplication.DocumentMetadata.LibraryItemUsedBySave.Title;
                        }
                    }
                }
                finally
                {
                    signal.Set();
                }
            }));

            signal.WaitOne(1000);

            return fileName;
        }

        /// <summary>
        /// Resolves the default document named in the preferences. A value that parses as a GUID is
        /// looked up by id; any other value is treated as a library path to an analysis item. The
        /// result is null for a blank preference, a missing LibraryManager, a failed lookup or an
        /// item that is not found, and each case except the blank one is logged as a warning.
        /// </summary>
        public static LibraryItem GetDefaultDocument(this AnalysisApplication app)
        {
            LibraryItem defaultDocument = null;

            var ldPreferences = LiveDesignDataSourceContext.GetPreferences(app);
            var libraryManager = app.GetService<LibraryManager>();

            var defaultDocumentPathOrId = ldPreferences.DefaultDocumentPathOrId;

            if (string.IsNullOrWhiteSpace(defaultDocumentPathOrId))
            {
                return null;
            }

            if (libraryManager == null)
            {
                Logger.Warn(
                    $"No library manager available: the default document cannot be resolved.");
                return null;
            }

            try
            {
                if (Guid.TryParse(defaultDocumentPathOrId, out var parsedGuid))
                {
                    // The boolean from TryGetItem is not checked here; the null test on the out
                    // value below covers both lookups.
                    libraryManager.TryGetItem(parsedGuid, out defaultDocument);
                }
                else
                {
                    libraryManager.TryGetItem(
                        defaultDocumentPathOrId,
                        LibraryItemType.Analysis,
                        out defaultDocument,
                        LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(
                    $"Default document lookup failed for path or id {defaultDocumentPathOrId} defined in preferences.",
                    ex);
                return null;
            }

            if (defaultDocument == null)
            {
                Logger.Warn(
                    $"Default document missing or not accessible with path or id {defaultDocumentPathOrId} defined in preferences.");
            }
            return defaultDocument;
        }

        /// <summary>
        /// Find the LiveDesign data source from a exported dataTable
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static LiveDesignDataSource GetLiveDesignDataSource(DataTable table)
        {
            // Scans every operation in the table's source view and returns the first data source
            // whose data flow is a LiveDesignDataSource, or null when none is found.
            foreach (var op in table.GenerateSourceView().GetAllOperations<DataOperation>())
            {
                if (op is DataSourceOperation dso)
                {
                    if (dso.GetDataFlow()?.DataSource is LiveDesignDataSource ds)
                    {
                        return ds;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs on the application thread and returns null when no document is open. An explicit
        /// name must exist or an ApplicationException is thrown; without a name, the first table
        /// found among the legacy default, the current default and the preference name is used.
        /// </summary>
        public static ExportMetadata GetCurrentExportedLiveReport(this AnalysisApplication app, LiveDesignLoginInput loginInfo,
            string requestDataTableName = null)
        {
            ExportMetadata toReturn = null;

            var applicationThread = LiveDesignDataSourceContext.GetService<ApplicationThread>(app);
            applicationThread?.Invoke(new ApplicationInvocation(() =>
            {
                if (app.Document != null)
                {
                    DataTable exportedDataTable = null;
                    var ldPreferences = LiveDesignDataSourceContext.GetPreferences(app);

                    // Decrypts the password before GetExportMetadataFromTable reads it through
                    // GetPassword.
                    loginInfo.DecryptPassword();

                    if(!string.IsNullOrWhiteSpace(requestDataTableName))
                    {
                        if(!app.Document.Data.Tables.Contains(requestDataTableName))
                        {
                            throw new ApplicationException($"Current document doesn't have DataTable named {requestDataTableName}");
                        }
                        app.Document.Data.Tables.TryGetValue(requestDataTableName, out exportedDataTable);
                    }
                    else
                    {
                        // The lookup order here starts with the legacy name, unlike
                        // GetPossibleDataTables, so the legacy table wins when both are present.
                        foreach(var potentialDataTableName in new []
                        {
                            LiveDesignDataSourceContext.LegacyDefaultDestinationTable,
                            LiveDesignDataSourceContext.DefaultDestinationTable,
                            ldPreferences.DefaultExportDataTableName
                        })
                        {
                            if (app.Document.Data.Tables.TryGetValue(potentialDataTableName, out exportedDataTable))
                            {
                                break;
                            }
                        }
                    }

                    // Raised when neither the requested table nor any candidate table exists.
                    if(exportedDataTable == null)
                    {
                        throw new ApplicationException($"No LiveDesign related data table found in current document");
                    }

                    toReturn = app.GetExportMetadataFromTable(loginInfo, exportedDataTable);                  
                }
            }));

            return toReturn;
        }

        /// <summary>
        /// Builds ExportMetadata from the table's properties and, when possible, from the report
        /// server. With a LiveReportId property, ids and names come from the properties, and
        /// unparsable ids are rewritten. Without it but with a server report, the project is
        /// fetched and all four properties are written, so the next call takes the property path.
        /// Columns are filled only when the server lookup succeeded.
        /// </summary>
        private static ExportMetadata GetExportMetadataFromTable(this AnalysisApplication app, LiveDesignLoginInput loginInfo, DataTable exportedDataTable)
        {
            string workerName = "GetCurrentExportedLiveReport Worker";

            ExportMetadata toReturn = null;

            if (exportedDataTable != null)
            {
                // Credentials are read once and captured by both worker calls below.
                string password = loginInfo.GetPassword();
                string apiToken = loginInfo.GetApiToken();
                // Get informations from Spotfire document and LiveDesign project
                toReturn = new ExportMetadata();

                //Get information from exported datatable
                var ds = GetLiveDesignDataSource(exportedDataTable);
                toReturn.GeneratedBy = LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(
                    app.Document, exportedDataTable, "GeneratedBy");
                // The stored format list is split on commas, so a value such as "A,B" becomes two
                // entries.
                toReturn.ChemicalImportFormat = LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(
                    app.Document, exportedDataTable, "ChemicalImportFormat")
                    .Split(',')
                    .ToList();

                // Get reportID from exported datatable
                var liveDesignModel = new LiveDesignModel("");

                Seltezo.LiveDesign.Client.Directory.LiveReport currentLiveReport = null;
                // The server is only queried when the table has a valid data source and valid
                // login. The call runs on a worker thread, where a non-numeric report id makes
                // Int32.Parse throw; that exception is rethrown here. The API call and the worker
                // wait both use 360000 ms, that is six minutes.
                if (ds != null && ds.IsValid(app) && loginInfo.IsValid())
                {
                    currentLiveReport = app.GetValueFromWorkerThread(workerName, () =>
                    {
                        return liveDesignModel.GetLiveReportMetadata(
                            Int32.Parse(ds.LiveDesignReport),
                            loginInfo.ServerUrl,
                            loginInfo.Username,
                            password,
                            string.Empty,
                            apiToken,
                            360000).Result;
                    });
                }

                // We try to use IDs and name passed to spotfire document property if there is some
                if (exportedDataTable.Properties.HasPropertyValue("LiveReportId"))
                {
                    // Try to get report ID from DataTable property
                    if (Int32.TryParse(LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(
                        app.Document, exportedDataTable, "LiveReportId"), out var reportID))
                    {
                        // ReportId is set only when the stored value parses as an integer.
                        toReturn.ReportId = reportID;
                    }
                    else if (ds != null) // If we can't parse the property value as an int, we fix it.
                    {
                        // An unparsable stored id is overwritten with the data source's report id;
                        // the returned metadata keeps its default ReportId for this call.
                        LiveDesignDataTablePropertiesHelper.SetPropertyValue(app.Document, exportedDataTable, "LiveReportId", ds.LiveDesignReport);
                    }

                    toReturn.ReportName = LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(
                        app.Document, exportedDataTable, "LiveReportName");

                    // Try to get project ID from DataTable property
                    if (Int32.TryParse(LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(
                        app.Document, exportedDataTable, "ProjectId"), out var projectID))
                    {
                        // Same rule for the project id, except that the replacement value comes
                        // from the server report, so nothing is rewritten when the server was not
                        // queried.
                        toReturn.ProjectId = projectID;
                    }
                    else if(currentLiveReport != null)
                    {
                        LiveDesignDataTablePropertiesHelper.SetPropertyValue(app.Document, exportedDataTable, "ProjectId", currentLiveReport.ProjectId.ToString());
                    }

                    toReturn.ProjectName = LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(
                        app.Document, exportedDataTable, "ProjectName");
                }
                else if (currentLiveReport != null)
                {
                    // No id properties yet but the server returned the report: its project is
                    // fetched on a worker thread with the same six-minute limit, so the project
                    // name and id can be stored.
                    var currentProject = app.GetValueFromWorkerThread(workerName, () =>
                    {
                        return liveDesignModel.GetProjectMetadata(
                            currentLiveReport.ProjectId,
                            loginInfo.ServerUrl,
                            loginInfo.Username,
                            password,
                            string.Empty,
                            apiToken,
                            360000).Result;
                    });

                    // All four identity properties are written before the metadata fields are
                    // filled, so later calls read them from the table.
                    LiveDesignDataTablePropertiesHelper.SetPropertyValue(
                        app.Document, exportedDataTable, "LiveReportId", currentLiveReport.Id.ToString());
                    LiveDesignDataTablePropertiesHelper.SetPropertyValue(
                        app.Document, exportedDataTable, "LiveReportName", currentLiveReport.Title);
                    LiveDesignDataTablePropertiesHelper.SetPropertyValue(
                        app.Document, exportedDataTable, "ProjectId", currentProject.Id.ToString());
                    LiveDesignDataTablePropertiesHelper.SetPropertyValue(
                        app.Document, exportedDataTable, "ProjectName", currentProject.Name);

                    toReturn.ReportId = currentLiveReport.Id;
                    toReturn.ReportName = currentLiveReport.Title;
                    toReturn.ProjectId = currentProject.Id;
                    toReturn.ProjectName = currentProject.Name;
                }
                // Columns come only from the server response; with the property path and no server
                // call they stay at their default.
                if(currentLiveReport != null)
                {
                    toReturn.Columns = currentLiveReport.Metadata.Columns;
                }
            }
            else
            {
                // Thrown for a null table; both public callers already throw their own message
                // before reaching this.
                throw new ApplicationException($"No LiveDesign related data table found in current document");
            }
            return toReturn;
        }

        /// <summary>
        /// Finds the table by id on the application thread and requires
        /// IsLiveDesignRelatedDataTable to accept it; otherwise an ApplicationException is thrown.
        /// Returns null when no document is open.
        /// </summary>
        public static ExportMetadata GetCurrentExportedLiveReport(this AnalysisApplication app, LiveDesignLoginInput requestLoginInfo,
            Guid requestDataTableId)
        {
            ExportMetadata toReturn = null;

            var applicationThread = LiveDesignDataSourceContext.GetService<ApplicationThread>(app);
            applicationThread.Invoke(new ApplicationInvocation(() =>
            {
                if (app.Document != null)
                {
                    requestLoginInfo.DecryptPassword();

                    if (app.Document.Data.Tables.TryGetValue(requestDataTableId, out DataTable exportedDataTable)
                        && exportedDataTable.IsLiveDesignRelatedDataTable())
                    {
                        toReturn = app.GetExportMetadataFromTable(requestLoginInfo, exportedDataTable);
                    }
                    else
                    {
                        throw new ApplicationException($"No LiveDesign related data table with Id {requestDataTableId} found in current document");
                    }
                }
            }));

            return toReturn;
        }

        /// <summary>
        /// Hides the connector custom panel on each page that has one and returns each panel with
        /// its previous visibility, so SaveTemplateForGadget can restore exactly what was shown.
        /// Returns an empty map when no document is open.
        /// </summary>
        public static Dictionary<Panel, bool> HideLiveDesignConnectorForCurrentDocument(
            this AnalysisApplication analysisApplication)
        {
            ProgressService.CurrentProgress.ExecuteSubtask("Hiding all LiveDesign Connector panels");
            var panelVisibleByPages = new Dictionary<Panel, bool>();
            var applicationThread = analysisApplication.GetService<ApplicationThread>();
            if (analysisApplication.Document != null)
            {
                applicationThread.Invoke(new ApplicationInvocation(() =>
                {
                    foreach (var page in analysisApplication.Document.Pages)
                    {
                        if (page.Panels.TryGetPanel(
                            LiveDesignDataSourceTypeIdentifier.LiveDesignConnectorCustomPanel, out Panel panel))
                        {
                            // The old visibility is stored before the panel is hidden; restoring
                            // from this map puts each panel back as it was.
                            panelVisibleByPages.Add(panel, panel.Visible);
                            panel.Visible = false;
                        }
                    }
                }));
            }
            return panelVisibleByPages;
        }

        /// <summary>
        /// Runs two application-thread passes separated by a one-second pause: the first hides
        /// panels, optionally clears rows and switches sources to stored data; the second saves to
        /// the library and then restores panels and data. onSuccess runs once on a saved document;
        /// onError can run more than once, for example on a failed preparation and again on the
        /// failed save. Returns the flag set by the second pass.
        /// </summary>
        public static bool SaveTemplateForGadget(
            this AnalysisApplication analysisApplication, SaveAsTemplateModel model, Action onSuccess,
            Action onError, string errorTitle = "LiveDesign Connector Error")
        {
            bool saveAsGadgetTemplate = false;
            // Filled by the first pass and read by the restore step of the second, which is why it
            // is declared outside both.
            Dictionary<Panel, bool> panelVisibleByPages = new Dictionary<Panel, bool>();

            var applicationThread = analysisApplication.GetService<ApplicationThread>();
            var ps = analysisApplication.GetService<ProgressService>();

            applicationThread.Invoke(new ApplicationInvocation(() =>
            {
                ps.ExecuteWithProgress("Saving Seltezo LiveDesign Gadget template " + model.TemplatePath,
                    "Saving Seltezo LiveDesign Gadget template " + model.TemplatePath,
                    () =>
                    {
                        try
                        {
                            ProgressService.CurrentProgress.ExecuteSubtask("Preparing Document for Save");
                            panelVisibleByPages = HideLiveDesignConnectorForCurrentDocument(analysisApplication);

                            // Clear data
                            if (model.ClearData)
                            {
                                ProgressService.CurrentProgress.ExecuteSubtask(
                                    "Clearing data from LiveDesign related data tables");
                                // Rows are cleared only from tables that
                                // GetLiveDesignRelatedDataTables names; the restore step refreshes
                                // the same set.
                                foreach(var tableName in analysisApplication.GetLiveDesignRelatedDataTables())
                                {
                                    analysisApplication.Document.Data.Tables[tableName].ClearAllLiveDesignRows();
                                }
                            }

                            // Every related table's operations that accept StoredData are switched
                            // to it before the save.
                            analysisApplication.SetStoredDataModeForDataSources();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Error before saving template for gadget", ex);
                            onError?.Invoke();
                        }
                    });
            }));

            System.Threading.Thread.Sleep(1000);

            applicationThread.Invoke(new ApplicationInvocation(() =>
            {
                ps.ExecuteWithProgress("Saving Seltezo LiveDesign Gadget template " + model.TemplatePath,
                    "Saving Seltezo LiveDesign Gadget template " + model.TemplatePath,
                    () =>
                    {
                        try
                        {
                            // Kept outside the inner try so the permission message in the catch
                            // below can include the path.
                            string fullPath = "";
                            try
                            {
                                var preferences = LiveDesignDataSourceContext.GetPreferences(analysisApplication);
                                var lm = analysisApplication.GetService<LibraryManager>();

                                // Slashes around the preference are trimmed before joining, so
                                // "/Shared/" with a template path "Gadgets/T" gives
                                // "/Shared/Gadgets/T".
                                var defaultLibraryPath = preferences.DefaultLibraryPath.Trim('/');
                                fullPath = "/" + defaultLibraryPath + "/" + model.TemplatePath;

                                if (analysisApplication.Document != null)
                                {
                                    LibraryItem existingItem;

                                    try
                                    {
                                        ProgressService.CurrentProgress.ExecuteSubtask("Checking Library folders and creating them if needed");
                                        // A LibraryException from folder creation is wrapped so
                                        // the generic catch below can use the wrapper's own
                                        // message when the fault is about access.
                                        analysisApplication.GetOrCreateFolders(fullPath);
                                    }
                                    catch (LibraryException le)
                                    {
                                        throw new GetOrCreateFoldersException(fullPath, le);
                                    }

                                    // The folder is looked up again after creation; only when it
                                    // is found is the document saved into it under TemplateName
                                    // with TemplateDescription.
                                    if (lm.TryGetItem(fullPath, LibraryItemType.Folder,
                                        out existingItem,
                                        LibraryItemRetrievalOption.IncludePath))
                                    {
                                        ProgressService.CurrentProgress.ExecuteSubtask("Saving Spotfire document");
                                        analysisApplication.SaveAs(existingItem, model.TemplateName, new LibraryItemMetadataSettings { Description = model.TemplateDescription },
                                            new DocumentSaveSettings());
                                        saveAsGadgetTemplate = true;
                                    }
                                    else
                                    {
                                        // Reached when the folder still cannot be found after
                                        // GetOrCreateFolders; the generic catch reports it.
                                        throw new ApplicationException($"Parent folder(s) : {fullPath} doesn't exist and was not created.");
                                    }
                                }
                            }
                            catch (LibraryException le)
                            {
                                // Catches library errors raised directly, such as from TryGetItem
                                // or SaveAs; a wrapped folder error is a different type and goes
                                // to the next catch.
                                string statusBarMessage = "An error occured when accessing Spotfire library. See details and contact library administrators for action.";
                                Logger.Error(le);
                                analysisApplication.Notify(NotificationLevel.Error, errorTitle, statusBarMessage, le.ToString());
                            }
                            catch (Exception ex)
                            {
                                string statusBarMessage = "An error occured during " + model.TemplateName + " save.";
                                // The message becomes an access message only for NoAccess or
                                // NoParentAccess inner faults: the wrapper's message for folder
                                // creation, or a permission message naming the full path
                                // otherwise.
                                if (ex.InnerException is LibraryException dataLibraryException)
                                {
                                    if (dataLibraryException.FaultCode == LibraryExceptionFaultCode.NoAccess ||
                                        dataLibraryException.FaultCode == LibraryExceptionFaultCode.NoParentAccess)
                                    {
                                        statusBarMessage = ex is GetOrCreateFoldersException ? ex.Message : "Current user has not sufficient permissions on " + fullPath
                                        + " to save document in the Spotfire library. "
                                        + "Please contact your Spotfire library administrator(s).";
                                    }
                                }
                                Logger.Error(ex);
                                analysisApplication.Notify(NotificationLevel.Error, errorTitle, statusBarMessage, ex.ToString());
                            }

                            // Both library catches leave the flag false, so a failed save always
                            // reaches onError here.
                            if (saveAsGadgetTemplate)
                            {
                                onSuccess?.Invoke();
                            }
                            else
                            {
                                onError?.Invoke();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Error while saving template for gadget", ex);
                            onError?.Invoke();
                        }
                        finally
                        {
                            // Restoration runs whether the save succeeded or not; its own failures
                            // are logged and reported through onError.
                            try
                            {
                                ProgressService.CurrentProgress.ExecuteSubtask("Restoring Document after Save");
                                foreach (var entry in panelVisibleByPages)
                                {
                                    // Puts every hidden panel back to the visibility recorded by
                                    // HideLiveDesignConnectorForCurrentDocument.
                                    entry.Key.Visible = entry.Value;
                                }

                                if (model.ClearData)
                                {
                                    //Restore Data
                                    ProgressService.CurrentProgress.ExecuteSubtask("Restoring Data in LiveDesign related data tables");
                                    foreach (var tableName in analysisApplication.GetLiveDesignRelatedDataTables())
                                    {
                                        var table = analysisApplication.Document.Data.Tables[tableName];
                                        if(table != null)
                                        {
                                             // Refreshing the source view reloads the rows that
                                             // were cleared before the save.
                                             table.RefreshDataSourceView(true);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Error after saving template for gadget", ex);
                                onError?.Invoke();
                            }
                        }
                    });
            }));

            return saveAsGadgetTemplate;
        }

        /// <summary>
        /// Walks the path one segment at a time from the library root, for example "/A/B" visits
        /// "/A" and then "/A/B", creating each missing folder under the previous one unless
        /// noCreation is set. Empty segments are skipped, so leading, trailing or doubled slashes
        /// are ignored. Returns the last folder, or null when the root is not found or, with
        /// noCreation, a folder is missing.
        /// </summary>
        public static LibraryItem GetOrCreateFolders(this AnalysisApplication analysisApplication, string path, bool noCreation = false)
        {
            LibraryManager libraryManager = analysisApplication.GetService<LibraryManager>();
            LibraryItem containerItem;
            if(libraryManager.TryGetItem("/", LibraryItemType.Folder, out containerItem))
            {
                string currentPath = containerItem.Path;
                string[] libraryDirectories = path.Split('/');
                foreach (string subFolder in libraryDirectories)
                {
                    if (!string.IsNullOrWhiteSpace(subFolder))
                    {
                        // The root path is "/", so the first segment is appended without a second
                        // slash.
                        if (currentPath != "/")
                        {
                            currentPath = currentPath + "/" + subFolder;
                        }
                        else
                        {
                            currentPath += subFolder;
                        }

                        LibraryItem existingItem;
                        if (!libraryManager.TryGetItem(currentPath, LibraryItemType.Folder, out existingItem, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties)
                            && !noCreation)
                        {
                            // The new folder becomes the container for the next segment.
                            containerItem = libraryManager.CreateFolder(containerItem, subFolder, new LibraryItemMetadataSettings());
                        }
                        else
                        {
                            // With noCreation and a missing folder, existingItem is null here, so
                            // every later segment also yields null.
                            containerItem = existingItem;
                        }
                    }
                }
            }
            return containerItem;
        }

        /// <summary>
        /// For each table accepted by IsLiveDesignRelatedDataTable, every source view operation
        /// that allows StoredData is switched to it; operations that do not allow it keep their
        /// current behavior.
        /// </summary>
        public static void SetStoredDataModeForDataSources(this AnalysisApplication analysisApplication)
        {
            analysisApplication.GetService<ApplicationThread>().Invoke(new ApplicationInvocation(() =>
            {
                foreach (var table in analysisApplication.Document.Data.Tables)
                {
                    if (table.IsLiveDesignRelatedDataTable())
                    {
                        foreach (var dataSource in table.GenerateSourceView().GetAllOperations<DataOperation>())
                        {
                            if (dataSource.CanSetDataLoadingBehavior(DataLoadingBehavior.StoredData))
                            {
                                dataSource.DataLoadingBehavior = DataLoadingBehavior.StoredData;
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Runs the action on a new background thread named workerName and blocks the caller until
        /// it ends, for at most timeOutInMs (six minutes by default). On timeout a TimeoutException
        /// is thrown while the thread keeps running; an exception from the action is rethrown on
        /// the caller's thread.
        /// </summary>
        public static void ExecuteOnWorkerThread(this AnalysisApplication app, string workerName, Action worker, int timeOutInMs = 360000)
        {
            System.Threading.ManualResetEvent workerFinished = new System.Threading.ManualResetEvent(false);

            Exception workerException = null;
            System.Threading.Thread worker_thread = new System.Threading.Thread(
                () =>
                {
                    try
                    {
                        worker();
                    }
                    catch (Exception ex)
                    {
                        workerException = ex;
                    }
                    finally
                    {
                        // Set in finally so the caller is released on failure as well as on
                        // success.
                        workerFinished.Set();
                    }
                })
            {
                Name = workerName,
                IsBackground = true
            };

            worker_thread.Start();

            // WaitOne returns false only when the timeout elapses before the worker signals.
            if (!workerFinished.WaitOne(timeOutInMs))
            {
                throw new TimeoutException($"Worker {workerName} has exceeded the timeout of {timeOutInMs} ms.");
            }

            if (workerException != null)
            {
                throw workerException;
            }
        }

        /// <summary>
        /// Same as ExecuteOnWorkerThread but returns the action's value; on timeout or failure an
        /// exception is thrown and no value is returned.
        /// </summary>
        public static T GetValueFromWorkerThread<T>(this AnalysisApplication app, string workerName, Func<T> worker, int timeOutInMs = 360000)
        {
            T toReturn = default;
            System.Threading.ManualResetEvent workerFinished = new System.Threading.ManualResetEvent(false);

            Exception workerException = null;
            System.Threading.Thread worker_thread = new System.Threading.Thread(
                () =>
                {
                    try
                    {
                        toReturn = worker();
                    }
                    catch (Exception ex)
                    {
                        workerException = ex;
                    }
                    finally
                    {
                        // Signals completion after toReturn has been assigned, so the caller reads
                        // the final value once the wait succeeds.
                        workerFinished.Set();
                    }
                })
            {
                Name = workerName,
                IsBackground = true
            };

            worker_thread.Start();

            // A timed-out worker may still assign toReturn later, but by then this method has
            // already thrown.
            if (!workerFinished.WaitOne(timeOutInMs))
            {
                throw new TimeoutException($"Worker {workerName} has exceeded the timeout of {timeOutInMs} ms.");
            }

            if (workerException != null)
            {
                throw workerException;
            }

            return toReturn;
        }
    }
}
