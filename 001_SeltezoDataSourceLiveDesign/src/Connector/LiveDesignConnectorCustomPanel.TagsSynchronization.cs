/*
 * Manages the LiveDesign side of a Spotfire custom panel: it clears saved credentials, fetches
 * project and LiveReport metadata on a worker thread with a time limit, works out a plan for tag
 * columns, carries that plan out against LiveDesign, and deletes Spotfire library items.
 * GetTagsForDataTable reads a data table's tags columns and gives each resulting TagsCollection an
 * ActionBeforeSynchronization value. SynchronizeTags acts on those same action values from an
 * ExportTagsRequest. It first sorts the collections into index-aligned lists of collections and
 * ColumnFolderNodes. It then sends one batched add request and one batched remove request, and
 * maps any per-node server errors back onto the collections. Every LiveDesign call reuses the
 * password and API token resolved from the request's login input, and each call receives an empty
 * string in the same argument position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;
using Seltezo.LiveDesign.Client.LiveReportDetails;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.LiveDesign.Client.Utils;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Services;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    public partial class LiveDesignConnectorCustomPanel : CustomPanel
    {
        # region logout

        /// <summary>
        /// Clears every stored LiveDesign credential: password, API token, session id, and both
        /// "save" flags. It then persists the preferences, so later calls to GetPassword and
        /// GetApiToken start from empty stored values. A failure is logged and shown as a
        /// notification, never rethrown.
        /// </summary>
        public void LogoutFromLiveDesign()
        {
            LiveDesignDataSourcePreferences preferences = this.GetPreferences();
            // The preferences object is fetched before the thread hop. The delegate below captures
            // it and mutates it on the application thread.
            ApplicationThread thread = this.GetService<ApplicationThread>();
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            try
            {
                // The preferences are changed on the application thread through Invoke. The catch
                // below only sees exceptions that Invoke passes back to this caller.
                thread.Invoke(delegate
                {
                    preferences.Password = string.Empty;
                    preferences.SavePassword = false;
                    preferences.ApiToken = string.Empty;
                    preferences.SaveApiToken = false;
                    preferences.SessionId = string.Empty;
                    // Save runs after all five fields are set, so the persisted preferences hold
                    // them together as one cleared set.
                    preferences.Save();
                });
            }
            catch (Exception exception)
            {
                // The exception's full ToString goes into the notification details, so the user
                // can see the stack trace.
                string message = "Error while resetting LiveDesign authentication information";
                Logger.Error(message, exception);
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, message, exception.ToString());
            }
        }
        
        #endregion
        
        #region Requests

        /// <summary>
        /// Fetches a project's metadata on a worker thread and blocks the caller until the worker
        /// finishes or the configured timeout passes. Any failure, including a non-numeric
        /// ProjectId or a timeout, is logged, optionally notified, and turned into a null return.
        /// Callers must therefore treat null as "not available" rather than catch exceptions.
        /// </summary>
        public LiveDesignProject GetProjectMetadata(GetProjectMetadataRequest request, bool notify = true)
        {
            LiveDesignProject project;
            int projectId = 0;
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            ApplicationThread thread = this.GetService<ApplicationThread>();
            AdvancedConfigurationPreferences advancedPreferences = this.GetAdvancedPreferences();
            // Credentials are resolved once, before the worker starts, and the worker lambda
            // captures these local copies.
            string password = GetPassword(request.LoginInput);
            string apiToken = GetApiToken(request.LoginInput);
            // A new model is built per call with an empty string argument; no model state is
            // shared between calls.
            LiveDesignModel liveDesignModel = new LiveDesignModel(string.Empty);

            try
            {
                project = null;
                // The request carries the id as a string. A value such as "abc" makes int.Parse
                // throw a FormatException, which the outer catch turns into a logged error and a
                // null return.
                projectId = int.Parse(request.ProjectId);
                // The event starts unsignalled. The worker's finally block signals it whether the
                // fetch succeeds or fails, and that is what lets WaitOne below return before the
                // limit.
                var evt = new System.Threading.ManualResetEvent(false);
                Exception exception = null;
                // The worker blocks on the async task, so only the worker thread waits on the
                // network. The calling thread waits on the event instead.
                thread.ExecuteOnWorkerThread($"GetProjectMetadata", () =>
                {
                    try
                    {
                        var task = liveDesignModel.GetProjectMetadata(
                            projectId, 
                            request.LoginInput.ServerUrl, 
                            request.LoginInput.Username, 
                            password, 
                            "", 
                            apiToken);
                        // Task.Wait surfaces a failed task as an AggregateException, and that
                        // wrapper is what the catch stores in exception.
                        task.Wait();
                        project = task.Result;
                    }
                    catch (Exception ex) { exception = ex; }
                    finally { evt.Set(); }
                });
                
                // The timeout preference is in seconds and WaitOne takes milliseconds; a setting
                // of 30, for example, waits at most 30000 ms. WaitOne returns false if the event
                // is still unsignalled when the limit passes. Nothing cancels the worker, which
                // keeps running in the background.
                bool completedInTime = evt.WaitOne((advancedPreferences.GetLiveReportMetadataTimeoutInSeconds * 1000));
                
                // A stored worker failure is rethrown unless it is a TimeoutException. The check
                // runs before the elapsed-wait check, so a worker failure wins over the timeout
                // message.
                if (exception != null && !(exception is TimeoutException)) { throw exception; }
                // Raised when the wait ran out. The timeout reuses the LiveReport metadata
                // setting, and the same value appears in the message.
                if (!completedInTime) { throw new TimeoutException($"Getting LiveDesign project metadata took more than {advancedPreferences.GetLiveReportMetadataTimeoutInSeconds} s."); }

                // After a successful wait this is whatever the worker assigned, and it can be null
                // if the model returned null.
                return project;
            }
            catch (Exception exception)
            {
                // The request's raw ProjectId string goes into the message, so an id that failed
                // to parse is still shown as the user entered it.
                string message = "Error while getting project metadata for project with id " + request.ProjectId;
                Logger.Error(message, exception);
                if (notify) { app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, message, exception.ToString()); }
                // Failures end in null rather than an exception, unlike the int overload of
                // GetLiveReportMetadata below, which rethrows.
                return null;
            }
        }

        /// <summary>
        /// Convenience overload that wraps an int id and login input into a
        /// GetProjectMetadataRequest. It has the same null-on-failure behaviour, and notifyError
        /// decides whether the user sees a notification.
        /// </summary>
        public LiveDesignProject GetProjectMetadataByParameters(int projectId, LiveDesignLoginInput loginInput, bool notifyError = true)
        {
            GetProjectMetadataRequest request = new GetProjectMetadataRequest()
            {
                ProjectId = projectId.ToString(),
                LoginInput = loginInput
            };

            // The int is formatted with ToString and parsed back inside GetProjectMetadata, so the
            // parse there always succeeds for this entry point.
            return GetProjectMetadata(request, notifyError);
        }

        /// <summary>
        /// Returns Metadata for a LiveDesign LiveReport
        /// </summary>
        /// <param name="liveReportId">Id of the LiveReport</param>
        /// <param name="loginInput">Login params</param>
        /// <param name="notifyError">Whether notify
        /// error or not, if it were
        /// the case</param>
        public LiveReport GetLiveReportMetadata(int liveReportId, LiveDesignLoginInput loginInput, bool notifyError = true)
        {
            // Uses the same worker and event pattern as GetProjectMetadata. This overload rethrows
            // the caught exception after logging and the optional notification, so callers must be
            // ready to handle errors themselves.
            int reportId = 0;
            LiveReport liveReportMetadata;
            // A request object is built only so that the shared credential helpers and the error
            // message can read it as the request-based overload does.
            GetLiveReportMetadataRequest request = new GetLiveReportMetadataRequest
            {
                LiveReportId = liveReportId.ToString(),
                LoginInput = loginInput
            };

            AnalysisApplication app = this.GetService<AnalysisApplication>();
            ApplicationThread thread = this.GetService<ApplicationThread>();
            AdvancedConfigurationPreferences advancedPreferences = this.GetAdvancedPreferences();
            string password = GetPassword(request.LoginInput);
            string apiToken = GetApiToken(request.LoginInput);
            LiveDesignModel liveDesignModel = new LiveDesignModel(string.Empty);

            try
            {
                liveReportMetadata = null;
                // Parsing the string made just above from an int always succeeds here.
                reportId = int.Parse(request.LiveReportId);
                var evt = new System.Threading.ManualResetEvent(false);
                Exception exception = null;
                thread.ExecuteOnWorkerThread($"GetLiveReportMetadata", () =>
                {
                    try
                    {
                        var task = liveDesignModel.GetLiveReportMetadata(
                            reportId,
                            request.LoginInput.ServerUrl,
                            request.LoginInput.Username,
                            password,
                            "",
                            apiToken);
                        task.Wait();
                        liveReportMetadata = task.Result;
                    }
                    catch (Exception ex) { exception = ex; }
                    finally { evt.Set(); }
                });
                
                // Waits at most the configured seconds times 1000 milliseconds for the worker's
                // finally block to signal the event.
                bool completedInTime = evt.WaitOne((advancedPreferences.GetLiveReportMetadataTimeoutInSeconds * 1000));
                
                // A stored non-timeout failure is rethrown first. If the worker instead stored a
                // TimeoutException and finished in time, this check does not rethrow it.
                if (exception != null && !(exception is TimeoutException)) { throw exception; }
                if (!completedInTime) { throw new TimeoutException($"Getting LiveDesign LiveReport metadata took more than {advancedPreferences.GetLiveReportMetadataTimeoutInSeconds} s."); }

                return liveReportMetadata;
            }
            catch (Exception exception)
            {
                string message = "Error while getting LiveReport metadata for LiveReport with id " + request.LiveReportId;
                Logger.Error(message, exception);
                if (notifyError) 
                { 
                    app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, message, exception.ToString()); 
                }
                // The exception reaches the caller even when notifyError is false; only the
                // notification is suppressed, never the logging.
                throw exception;
            }
        }

        /// <summary>
        /// Request-based variant that always notifies and returns null on any failure. It checks
        /// the elapsed wait before the stored worker exception, so a late worker failure is
        /// reported as a timeout.
        /// </summary>
        public LiveReport GetLiveReportMetadata(GetLiveReportMetadataRequest request)
        {
            int reportId = 0;
            LiveReport liveReportMetadata;
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            ApplicationThread thread = this.GetService<ApplicationThread>();
            AdvancedConfigurationPreferences advancedPreferences = this.GetAdvancedPreferences();
            // Credentials are resolved before the try block, so an exception from GetPassword or
            // GetApiToken is not handled by the catch below.
            string password = GetPassword(request.LoginInput);
            string apiToken = GetApiToken(request.LoginInput);
            LiveDesignModel liveDesignModel = new LiveDesignModel(string.Empty);

            try
            {
                liveReportMetadata = null;
                // The LiveReportId string must hold an integer. Otherwise int.Parse throws and the
                // catch returns null after notifying.
                reportId = int.Parse(request.LiveReportId);
                var evt = new System.Threading.ManualResetEvent(false);
                // The worker stores its failure here, and the finally block still sets the event.
                // The failure is then rethrown on this thread so that it is reported below.
                Exception exception = null;
                // The worker writes liveReportMetadata and exception. The calling thread reads
                // them only after WaitOne has returned.
                thread.ExecuteOnWorkerThread($"GetLiveReportMetadata", () =>
                {
                    try
                    {
                        var task = liveDesignModel.GetLiveReportMetadata(
                            reportId,
                            request.LoginInput.ServerUrl,
                            request.LoginInput.Username,
                            password,
                            "",
                            apiToken);
                        task.Wait();
                        // Result is read after Wait, so it never blocks again. Any task failure
                        // has already been thrown by Wait.
                        liveReportMetadata = task.Result;
                    }
                    catch (Exception ex) { exception = ex; }
                    finally { evt.Set(); }
                });

                // A timeout or a failure stored by the worker reaches the catch below.
                if (!evt.WaitOne((advancedPreferences.GetLiveReportMetadataTimeoutInSeconds * 1000)))
                {
                    throw new TimeoutException($"Getting LiveDesign LiveReport metadata took more than {advancedPreferences.GetLiveReportMetadataTimeoutInSeconds} s.");
                }
                // Any stored worker exception is rethrown, a TimeoutException included, because
                // this overload has no type filter.
                if (exception != null) { throw exception; }

                return liveReportMetadata;
            }
            catch (Exception exception)
            {
                string message = "Error while getting LiveReport metadata for LiveReport with id " + request.LiveReportId;
                Logger.Error(message, exception);
                // This overload has no notify flag, so every failure produces an error
                // notification.
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, message, exception.ToString());
                return null;
            }
        }

        # endregion
        
        # region Tags

        /// <summary>
        /// Builds one TagsCollection for each tags column of the named data table and decides what
        /// LiveDesign must do before syncing it. An unknown table, or one not linked to LiveDesign,
        /// yields an empty list. Any error clears the list, notifies, and also returns empty, so
        /// callers never get a partial result.
        /// </summary>
        public List<TagsCollection> GetTagsForDataTable(GetTagsRequest request)
        {
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            ApplicationThread thread = this.GetService<ApplicationThread>();
            List<TagsCollection> toReturn = new List<TagsCollection>();
            LiveDesignModel model = new LiveDesignModel(string.Empty);
            string password = GetPassword(request.LoginInput);
            string apiToken = GetApiToken(request.LoginInput);

            // The whole body runs through Invoke so the document's data tables are read on the
            // application thread. The network fetches inside are handed to a worker with
            // GetValueFromWorkerThread.
            thread.Invoke(delegate
            {
                try
                {
                    // Three guards are checked in order: the document has tables, the name
                    // resolves, and the table is LiveDesign-related. Each one short-circuits the
                    // next, and failing any of them leaves toReturn empty without an error.
                    if (app.Document?.Data?.Tables != null && app.Document.Data.Tables.TryGetValue(request.DataTableName, out DataTable dataTable) && dataTable.IsLiveDesignRelatedDataTable())
                    {
                        // The table's LiveDesign data source supplies the report id as a string.
                        // The int.Parse just below throws on a non-numeric id, and that lands in
                        // the catch.
                        LiveDesignDataSource liveDesignDataSource = dataTable.GetLiveDesignDataSource();
                        
                        // Get report metadata
                        int reportId = int.Parse(liveDesignDataSource.LiveDesignReport);
                        // The report metadata is needed for its ProjectId, which the freeform
                        // column lookup and the project-scoped folder search below use.
                        LiveReport metadata = app.GetValueFromWorkerThread(
                            WorkerName,
                            () => model.GetLiveReportMetadata(
                                    int.Parse(liveDesignDataSource.LiveDesignReport),
                                    request.LoginInput.ServerUrl,
                                    request.LoginInput.Username,
                                    password,
                                    "",
                                    apiToken).Result);
                
                        // Get ResultProperties columns available in the report, and FreeformColumns
                        List<LiveDesignColumnDescriptor> liveDesignColumnDescriptors = app.GetValueFromWorkerThread(
                            WorkerName,
                            () => model.GetLiveReportColumnDescriptors(
                                reportId,
                                request.LoginInput.ServerUrl,
                                request.LoginInput.Username,
                                password,
                                "",
                                apiToken).Result);
                        // These are the freeform columns attached to the report. A tags column
                        // whose stored id matches one of them counts as already being in the
                        // report.
                        List<FreeformColumn> freeformColumns = app.GetValueFromWorkerThread(
                            WorkerName,
                            () => model.GetFreeformColumnsForLiveReport(
                                metadata.ProjectId,
                                reportId,
                                request.LoginInput.ServerUrl,
                                request.LoginInput.Username,
                                password,
                                "",
                                apiToken).Result);
                        
                        // Get column folders (including Project-specific ones)
                        List<ColumnFolderNode> myColumnFolders = app.GetValueFromWorkerThread(
                            WorkerName,
                            () => model.GetColumnFolderNodes(
                                    new ColumnFolderNodeSearchRequest()
                                    {
                                        AddableColumnTypes = { AddableColumnType.Freeform },
                                        DisplayColumnTypes = { DisplayColumnType.Freeform },
                                        ExcludeAddAll = true,
                                        ExcludeCreate = true,
                                        ExcludeParameterizableModels = true,
                                        ExcludeClusteringModels = true,
                                        ValueTypes = { LiveDesignValueType.String }
                                    },
                                    request.LoginInput.ServerUrl,
                                    0,
                                    request.LoginInput.Username,
                                    password,
                                    "",
                                    apiToken).Result.Results);
                        // This is the second folder search. The first one above passes project id
                        // 0, while this one passes the report's ProjectId, and both use the same
                        // freeform and string-value filters. The matching loop later searches this
                        // project-scoped list first.
                        List<ColumnFolderNode> myProjectColumnFolders = app.GetValueFromWorkerThread(
                            WorkerName,
                            () => model.GetColumnFolderNodes(
                                new ColumnFolderNodeSearchRequest()
                                {
                                    AddableColumnTypes = { AddableColumnType.Freeform },
                                    DisplayColumnTypes = { DisplayColumnType.Freeform },
                                    ExcludeAddAll = true,
                                    ExcludeCreate = true,
                                    ExcludeParameterizableModels = true,
                                    ExcludeClusteringModels = true,
                                    ValueTypes = { LiveDesignValueType.String }
                                },
                                request.LoginInput.ServerUrl,
                                metadata.ProjectId,
                                request.LoginInput.Username,
                                password,
                                "",
                                apiToken).Result.Results);
                        
                        // For each tags column in the data table...
                        foreach (var dataTableColumn in dataTable.Columns)
                        {
                            // Only columns marked as tags columns become collections. Other
                            // columns of the table are skipped, so the result can be empty even
                            // for a LiveDesign table.
                            if (dataTableColumn.IsTagsColumn())
                            {
                                // Create tags collection
                                TagsCollection tagsCollection = new TagsCollection()
                                {
                                    Name = dataTableColumn.Name,
                                    TagValues = new List<string>(),
                                };
                                
                                // If it has Freeform Column ID, it already exists in LiveDesign; set ReadOnly and ActionBeforeSynchronization accordingly
                                if (dataTableColumn.TryGetFreeformColumnId(out string freeFormColumnId))
                                {
                                    // The stored id is copied onto the collection whichever branch
                                    // follows. SynchronizeTags uses it to find the column's folder
                                    // nodes.
                                    tagsCollection.FreeformColumnId = freeFormColumnId;
                                    // RO
                                    FreeformColumn correspondingFreeFormColumn = freeformColumns.FirstOrDefault(f => f.Id == freeFormColumnId);
                                    // A match means the freeform column is already in this report.
                                    // A miss means it exists in LiveDesign but not in the report,
                                    // and the folder search in the else branch decides what to do.
                                    if (correspondingFreeFormColumn != null)
                                    {
                                        // Read-only status comes straight from the report's own
                                        // freeform column.
                                        tagsCollection.ReadOnly = correspondingFreeFormColumn.ReadOnly;
                                        
                                        // The descriptor is matched by AddableColumnId against the
                                        // freeform column id, and it tells whether the column is
                                        // currently hidden in the report.
                                        LiveDesignColumnDescriptor correspondingColumnDescriptor = liveDesignColumnDescriptors.FirstOrDefault(c => c.AddableColumnId == correspondingFreeFormColumn.Id);
                                        if (correspondingColumnDescriptor != null)
                                        {
                                            // A hidden column needs to be added back to the
                                            // display list, and a visible one needs nothing. If no
                                            // descriptor matched, the action keeps the
                                            // TagsCollection default.
                                            tagsCollection.ActionBeforeSynchronization = correspondingColumnDescriptor.Hidden ? ActionBeforeSynchronization.AddAddToDisplayList : ActionBeforeSynchronization.AlreadySynchronized;
                                        }
                                    }
                                    else
                                    {
                                        // Find action before synchronization, which will be either remove from display list (RemoveFromDisplayList) or create (Create)
                                        ColumnFolderNode correspondingColumnFolderNode = null;
                                        // 1. Search for an existing column folder node
                                        foreach (ColumnFolderNode columnFolder in myProjectColumnFolders)
                                        {
                                            // A folder node matches when its first addable column
                                            // id equals the stored freeform id. Nodes with no
                                            // addable ids are skipped by the Any check, and the
                                            // first matching folder ends the loop.
                                            correspondingColumnFolderNode = columnFolder.SearchColumnFolderNode(
                                                cfn => 
                                                    cfn.AddableColumnsIds.Any() 
                                                    && cfn.AddableColumnsIds.First() == freeFormColumnId);
                                            if (correspondingColumnFolderNode != null) { break; }
                                        }
                                        // The project-id-0 folder list is searched only when the
                                        // project-scoped list has no match.
                                        if (correspondingColumnFolderNode == null)
                                        {
                                            foreach (ColumnFolderNode columnFolder in myColumnFolders)
                                            {
                                                correspondingColumnFolderNode = columnFolder.SearchColumnFolderNode(
                                                    cfn => 
                                                        cfn.AddableColumnsIds.Any() 
                                                        && cfn.AddableColumnsIds.First() == freeFormColumnId);
                                                if (correspondingColumnFolderNode != null) { break; }
                                            }
                                        }
                                        // Example: a stored id found in either folder list gives
                                        // RemoveFromDisplayList; an id found nowhere gives Create,
                                        // so a new freeform column will be made.
                                        tagsCollection.ActionBeforeSynchronization = (correspondingColumnFolderNode != null) ? ActionBeforeSynchronization.RemoveFromDisplayList : ActionBeforeSynchronization.Create;
                                        
                                        // Find project id of column, if found
                                        if (correspondingColumnFolderNode != null && int.TryParse(correspondingColumnFolderNode.ProjectId, out int columnProjectId))
                                        {
                                            // The column is looked up by the folder node's Name
                                            // within the node's own project, which may differ from
                                            // the report's project. This call runs only when that
                                            // ProjectId parses as an int; otherwise ReadOnly is
                                            // left unset.
                                            FreeformColumn correspondingColumn = app.GetValueFromWorkerThread(
                                                WorkerName,
                                                () => model.GetFreeformColumn(
                                                    correspondingColumnFolderNode.Name,
                                                    columnProjectId,
                                                    request.LoginInput.ServerUrl,
                                                    request.LoginInput.Username,
                                                    password,
                                                    "",
                                                    apiToken).Result);
                                            // A lookup that returns null counts as writable.
                                            tagsCollection.ReadOnly = correspondingColumn != null && correspondingColumn.ReadOnly;
                                        }
                                    }
                                }
                                // Else, it doesn't; set ActionBeforeSynchronization as Create
                                else
                                {
                                    // A tags column with no stored freeform id has never been
                                    // linked to LiveDesign, so it always needs a new column.
                                    tagsCollection.ActionBeforeSynchronization = ActionBeforeSynchronization.Create;
                                }
                                
                                // Each tags column adds exactly one collection, in the data
                                // table's column order.
                                toReturn.Add(tagsCollection);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Clearing discards collections built before the failure, so callers never act
                    // on a partial plan.
                    toReturn.Clear();
                    string message = "Error while getting tags for DataTable " + request.DataTableName;
                    Logger.Error(message, exception);
                    app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, message, exception.ToString());
                }
            });

            // This is read after Invoke returns, so it holds either the full result or an empty
            // list.
            return toReturn;
        }

        /// <summary>
        ///  Synchronizes tags with LiveDesign (creates new ones if needs be), provided the index of the corresponding tags column in the DataTable.
        /// </summary>
        public bool SynchronizeTags(ExportTagsRequest request)
        {
            // Carries out the plan stored in each collection's ActionBeforeSynchronization, all
            // under one progress dialog. Returns true only when both batched server calls that
            // were needed report success. Per-collection outcomes are written to
            // SynchronizationResult on the request's own TagsCollection objects, so callers read
            // individual results from there.
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            ProgressService progress = this.GetService<ProgressService>();
            
            string password = GetPassword(request.LoginInput);
            string apiToken = GetApiToken(request.LoginInput);
            LiveDesignModel model = new LiveDesignModel(string.Empty);

            // Stays false unless the server phase runs and sets it. An early failure, or an
            // exception before that phase, therefore returns false.
            bool result = false;

            // Batch all tagging actions together to yield one synchronization notification
            // These three next lists are all indexed by TagCollection, or rather, the three next lists are all equally long and thus indexable by the same index
            // As the names indicate, TagCollections can either be 1/ added to display, 2/ removed from display, or 3/ removed and created anew
            List<TagsCollection> collectionsToBeAddedToDisplay = new List<TagsCollection>();
            // Collections here must stay index-aligned with columnFolderNodesForTagRemoving,
            // because the error mapping further down looks up a collection by the node's index.
            List<TagsCollection> collectionsToBeRemovedFromDisplay = new List<TagsCollection>();
            // Collections that need their freeform column recreated. Each index pairs with the
            // same index in newColumnFolderNodes and in the descriptor list the batch call
            // returns.
            List<TagsCollection> collectionsToBeRemovedAndCreated = new List<TagsCollection>();
            
            // These three on the other hand are all lists of ColumnFolderNodes that guide the tagging operations (particularly, folder the Freeform Columns are to be added in/removed from)
            // The index at which each ColumnFolderNode object is kept is the index of the TagsCollection that operation the ColumnFolderNode in question is for
            List<ColumnFolderNode> newColumnFolderNodes = new List<ColumnFolderNode>();
            // Nodes to add, paired by index with collectionsToBeAddedToDisplay. Reordering later
            // replaces this list and remaps the collections so the pairing still holds.
            List<ColumnFolderNode> columnFolderNodesForTagAdding = new List<ColumnFolderNode>();
            // Nodes to remove, paired by index with collectionsToBeRemovedFromDisplay.
            List<ColumnFolderNode> columnFolderNodesForTagRemoving = new List<ColumnFolderNode>();

            try
            {
                // The document is read once, outside the progress delegate, and the delegate tests
                // this captured reference for null.
                Document document = app.Document;
                string projectDirectory = string.Empty;
                
                // Progress counts one step per actionable tag plus one for the server phase.
                // Example: three tags, one of them AlreadySynchronized, give 1 + 2 = 3 steps.
                int maxNumberOfTasks = 1;
                int currentTaskIndex = 0;
                int numberOfActionableTags = request.TagsToExport.Count(t => t.ActionBeforeSynchronization != ActionBeforeSynchronization.AlreadySynchronized);
                maxNumberOfTasks += numberOfActionableTags;
                // Everything below runs inside this delegate. The caption lists every tag name
                // joined with commas, including tags that need no action.
                progress.ExecuteWithProgress(
                        "Importing tags",
                        $"Exporting tags {string.Join(", ", request.TagsToExport.Select(t => t.Name))} for datatable {request.DataTableName}",
                        delegate
                {
                    // The report metadata supplies the ProjectId used by the folder searches and
                    // by both final server requests. If this fetch fails, the delegate ends before
                    // the server phase.
                    int reportId = int.Parse(request.LiveReportId);
                    LiveReport metadata = app.GetValueFromWorkerThread(
                        WorkerName,
                        () => model.GetLiveReportMetadata(
                            reportId,
                            request.LoginInput.ServerUrl,
                            request.LoginInput.Username,
                            password,
                            "",
                            apiToken).Result);

                    // With no open document the planning loop is skipped. Every list then stays
                    // empty and the server phase sends nothing.
                    if (document != null)
                    {
                        // Create Freeform Columns and add them to their respective folders, remove them from folders, remove and create them anew
                        foreach (TagsCollection tagsCollection in request.TagsToExport)
                        {
                            // Progress is updated before each tag is handled, so the shown index
                            // is the number of tags already processed.
                            progress.Update($"Considering tags {tagsCollection.Name}", currentTaskIndex, maxNumberOfTasks, false);
                            
                            // Create needed Freeform Column
                            if (tagsCollection.ActionBeforeSynchronization == ActionBeforeSynchronization.Create)
                            {
                                // Create corresponding Freeform Column
                                CreateNewResultPropertiesFreeformColumnRequest createRequest = new CreateNewResultPropertiesFreeformColumnRequest()
                                {
                                    Console = "freeformColumnCreationCustomExecutable",
                                    LiveReportId = request.LiveReportId,
                                    ColumnName = tagsCollection.Name,
                                    SkipCheckColumn = true,
                                    LoginInput = request.LoginInput,
                                    ColumnTitlePerIndex = new ColumnTitlePerIndex() { ColumnTitlePerIndexDictionary = { { "0", tagsCollection.Name } } }
                                };
                                // Only the first descriptor returned is used. A null means
                                // creation failed; the loop then breaks, and tags after this one
                                // are never planned, although earlier ones still go to the server
                                // phase.
                                LiveDesignColumnDescriptor freeformColumn = CreateNewResultProperties(createRequest).FirstOrDefault();

                                if (freeformColumn != null)
                                {
                                    // Register ColumnFolderNodes for addition or removal
                                    collectionsToBeAddedToDisplay.Add(tagsCollection);
                                    // The new node carries the new column's ids. Its parent is the
                                    // folder found by searching for ColumnFolderName; when the
                                    // name is empty or the search finds nothing, the parent is an
                                    // empty string.
                                    columnFolderNodesForTagAdding.Add(new ColumnFolderNode()
                                    {
                                        Id = freeformColumn.ColumnId,
                                        AddableColumnsIds = new List<string>() { freeformColumn.AddableColumnId },
                                        DisplayColumnId = freeformColumn.Id,
                                        ParentId = string.IsNullOrEmpty(request.ColumnFolderName) ? string.Empty : GetColumnFolder(new SearchColumnFolderRequest()
                                        {
                                            Console = "jsonExecutableDefault",
                                            Type = null,
                                            SearchString = request.ColumnFolderName,
                                            ProjectId = null,
                                            LoginInput = request.LoginInput
                                        }, false).Results.FirstOrDefault()?.Id ?? string.Empty
                                    });
                                }
                                else
                                {
                                    // UI feedback for error happens in the callee's end
                                    break;
                                }
                            }
                            // Add Freeform Columns to folders...
                            else if (tagsCollection.ActionBeforeSynchronization == ActionBeforeSynchronization.AddAddToDisplayList)
                            {
                                // ...either to previously existing column folders (for column folders that already host the needed columns, re-add)
                                ColumnFolderNode parentColumnFolderNode = app.GetValueFromWorkerThread(
                                    WorkerName,
                                    () => model.GetColumnFolderNodes(
                                        new ColumnFolderNodeSearchRequest()
                                        {
                                            AddableColumnTypes = { AddableColumnType.Freeform },
                                            DisplayColumnTypes = { DisplayColumnType.Freeform },
                                            ExcludeAddAll = true,
                                            ExcludeCreate = true,
                                            ExcludeParameterizableModels = true,
                                            ExcludeClusteringModels = true,
                                            FullTextSearch = tagsCollection.FreeformColumnId
                                        },
                                        request.LoginInput.ServerUrl,
                                        metadata.ProjectId,
                                        request.LoginInput.Username,
                                        password,
                                        "",
                                        apiToken).Result.Results.FirstOrDefault(c =>
                                        c.AddableColumnsIds.Any()
                                        && c.AddableColumnsIds.First() == tagsCollection.FreeformColumnId));

                                // A project-scoped folder node whose first addable id matches the
                                // stored freeform id gives the parent for re-adding the column.
                                // The parent is that node's own Id.
                                if (parentColumnFolderNode != null)
                                {
                                    // Register ColumnFolderNodes for addition
                                    collectionsToBeAddedToDisplay.Add(tagsCollection);
                                    // Only the addable id and parent are set, because the freeform
                                    // column already exists and needs no new ids.
                                    columnFolderNodesForTagAdding.Add(new ColumnFolderNode()
                                    {
                                        AddableColumnsIds = new List<string>() { tagsCollection.FreeformColumnId },
                                        ParentId = parentColumnFolderNode.Id
                                    });
                                }
                                else
                                {
                                    // ...or whitespace
                                    ColumnFolderNode columnFolder = GetColumnFolder(new SearchColumnFolderRequest()
                                    {
                                        Console = "jsonExecutableDefault",
                                        Type = null,
                                        SearchString = request.ColumnFolderName,
                                        ProjectId = null,
                                        LoginInput = request.LoginInput
                                    }, false).Results.FirstOrDefault();
                                    
                                    // Register ColumnFolderNodes for addition
                                    collectionsToBeAddedToDisplay.Add(tagsCollection);
                                    // Unlike the Create branch, this fallback runs the folder
                                    // search even when ColumnFolderName is empty. When no folder
                                    // is found, the parent becomes an empty string.
                                    columnFolderNodesForTagAdding.Add(new ColumnFolderNode()
                                    {
                                        AddableColumnsIds = new List<string>() { tagsCollection.FreeformColumnId },
                                        ParentId = columnFolder?.Id ?? string.Empty
                                    });
                                }
                            }
                            // Remove Freeform Columns from folders...
                            else if (tagsCollection.ActionBeforeSynchronization == ActionBeforeSynchronization.RemoveFromDisplayList)
                            {
                                // ...either from the column folders hosting the previously existing freeform columns
                                ColumnFolderNode parentColumnFolderNode = app.GetValueFromWorkerThread(
                                    WorkerName,
                                    () => model.GetColumnFolderNodes(
                                        new ColumnFolderNodeSearchRequest()
                                        {
                                            AddableColumnTypes = { AddableColumnType.Freeform },
                                            DisplayColumnTypes = { DisplayColumnType.Freeform },
                                            ExcludeAddAll = true,
                                            ExcludeCreate = true,
                                            ExcludeParameterizableModels = true,
                                            ExcludeClusteringModels = true,
                                            FullTextSearch = tagsCollection.FreeformColumnId
                                        },
                                        request.LoginInput.ServerUrl,
                                        0,
                                        request.LoginInput.Username,
                                        password,
                                        "",
                                        apiToken).Result.Results.FirstOrDefault(c =>
                                        c.AddableColumnsIds.Any()
                                        && c.AddableColumnsIds.First() == tagsCollection.FreeformColumnId));
                                // The removal lookup tries project id 0 first and then the
                                // report's project, which is the reverse of the add branch, where
                                // only the project search is made.
                                if (parentColumnFolderNode == null)
                                {
                                    parentColumnFolderNode = app.GetValueFromWorkerThread(
                                        WorkerName,
                                        () => model.GetColumnFolderNodes(
                                            new ColumnFolderNodeSearchRequest()
                                            {
                                                AddableColumnTypes = { AddableColumnType.Freeform },
                                                DisplayColumnTypes = { DisplayColumnType.Freeform },
                                                ExcludeAddAll = true,
                                                ExcludeCreate = true,
                                                ExcludeParameterizableModels = true,
                                                ExcludeClusteringModels = true,
                                                FullTextSearch = tagsCollection.FreeformColumnId
                                            },
                                            request.LoginInput.ServerUrl,
                                            metadata.ProjectId,
                                            request.LoginInput.Username,
                                            password,
                                            "",
                                            apiToken).Result.Results.FirstOrDefault(c =>
                                            c.AddableColumnsIds.Any()
                                            && c.AddableColumnsIds.First() == tagsCollection.FreeformColumnId));
                                }
                                // A found node means the column can simply be taken off its
                                // folder, using that node's Id as parent.
                                if (parentColumnFolderNode != null)
                                {
                                    // Register ColumnFolderNodes for removal
                                    collectionsToBeRemovedFromDisplay.Add(tagsCollection);
                                    // Registered with the old freeform id. The
                                    // RemoveColumnFolderNode call later uses the first addable id
                                    // both to remove the column and to trace any failure back to
                                    // this collection.
                                    columnFolderNodesForTagRemoving.Add(new ColumnFolderNode()
                                    {
                                        AddableColumnsIds = new List<string>() { tagsCollection.FreeformColumnId },
                                        ParentId = parentColumnFolderNode.Id
                                    });
                                }
                                else
                                {
                                    // ...or remove and create anew whitespace-containing freeform columns (i.e. remove and add corresponding result properties as custom -> refreshes freeform columns to values adequate to the current LiveDesign report

                                    // Register ColumnFolderNodes for removal and creation
                                    collectionsToBeRemovedAndCreated.Add(tagsCollection);
                                    // No need to register back a specific column folder node for removal; we need to create a new Freeform Column which will go to a fresh column folder node
                                    newColumnFolderNodes.Add(new ColumnFolderNode()
                                    {
                                        ParentId = string.IsNullOrEmpty(request.ColumnFolderName) ? string.Empty : GetColumnFolder(new SearchColumnFolderRequest()
                                        {
                                            Console = "jsonExecutableDefault",
                                            Type = null,
                                            SearchString = request.ColumnFolderName,
                                            ProjectId = null,
                                            LoginInput = request.LoginInput
                                        }, false).Results.FirstOrDefault()?.Id ?? string.Empty
                                    });
                                }
                            }
                            // This runs for every tag, including AlreadySynchronized ones, which
                            // match no branch. A break skips it for the failing tag.
                            currentTaskIndex++;
                        }
                        // All recreations are sent as one request, built only when at least one
                        // tag fell into the remove-and-create case.
                        if (collectionsToBeRemovedAndCreated.Any())
                        {
                            // Names, searched names and freeform ids are each joined with commas
                            // in list order. Example: tags A and B give ColumnName "A,B" and a
                            // title map {"0":"A","1":"B"}, built from each tag's position through
                            // IndexOf.
                            RemoveAndCreateResultPropertiesFreeformColumnRequest rncRequest = new RemoveAndCreateResultPropertiesFreeformColumnRequest()
                            {
                                Console = "jsonExecutableDefault",
                                LiveReportId = request.LiveReportId,
                                ColumnName = string.Join(",", collectionsToBeRemovedAndCreated.Select(t => t.Name)),
                                ColumnTitlePerIndex = new ColumnTitlePerIndex()
                                {
                                    ColumnTitlePerIndexDictionary = collectionsToBeRemovedAndCreated.ToDictionary((t => collectionsToBeRemovedAndCreated.IndexOf(t).ToString()), (t => t.Name))
                                },
                                SkipCheckColumn = true,
                                NameSearched = string.Join(",", collectionsToBeRemovedAndCreated.Select(t => t.NameSearched)),
                                LoginInput = request.LoginInput,
                                FreeformColumnIds = string.Join(",", collectionsToBeRemovedAndCreated.Select(t => t.FreeformColumnId)),
                            };

                            // This request returns a list of LiveDesignColumnDescriptors whose order correspond to the order in which tags to be removed and created are passed to this request's ColumnTitlePerIndex field
                            List<LiveDesignColumnDescriptor> columnDescriptors = CreateNewResultPropertiesFreeformColumnMassive(rncRequest);

                            // Register corresponding column folder nodes for removal to the other filled-in ones
                            for (int i = 0; i < collectionsToBeRemovedAndCreated.Count; i++)
                            {
                                // Index i lines up three lists: the collection, the descriptor the
                                // batch call returned at position i, and newColumnFolderNodes[i],
                                // which was appended alongside the collection in the planning
                                // loop.
                                TagsCollection currentTagsCollection = collectionsToBeRemovedAndCreated[i];
                                LiveDesignColumnDescriptor correspondingColumnDescriptor = columnDescriptors[i];
                                
                                // Each recreated tag goes into both batches. Its old column is
                                // removed with no parent given, and its new column is added with
                                // the new descriptor's ids.
                                collectionsToBeRemovedFromDisplay.Add(currentTagsCollection);
                                columnFolderNodesForTagRemoving.Add(new ColumnFolderNode()
                                {
                                    AddableColumnsIds = new List<string>() { currentTagsCollection.FreeformColumnId }
                                });
                                collectionsToBeAddedToDisplay.Add(currentTagsCollection);
                                // Only the ParentId is taken from the placeholder node. The ids
                                // come from the descriptor, because the new column did not exist
                                // during planning.
                                ColumnFolderNode correspondingColumnFolderNode = newColumnFolderNodes[i];
                                columnFolderNodesForTagAdding.Add(new ColumnFolderNode()
                                {
                                    Id = correspondingColumnDescriptor.ColumnId,
                                    AddableColumnsIds = new List<string>() { correspondingColumnDescriptor.AddableColumnId },
                                    DisplayColumnId = correspondingColumnDescriptor.Id,
                                    ParentId = correspondingColumnFolderNode.ParentId
                                });
                            }
                        }

                        // Expendably re-order the columns to constrain column folders to their expected order
                        if (collectionsToBeAddedToDisplay.Any())
                        {
                            // collectionsToBeAddedToDisplay is reordered to follow the node list.
                            // The failure mapping below relies on the two lists still lining up by
                            // index.
                            List<ColumnFolderNode> nodesBeforeReorder = columnFolderNodesForTagAdding;
                            // The server's order replaces the local node list. This call is made
                            // directly on the model, not through GetValueFromWorkerThread.
                            columnFolderNodesForTagAdding = model.ReorderColumnFolderNodes(columnFolderNodesForTagAdding, request.LoginInput.ServerUrl,
                                request.LoginInput.Username, password, "", apiToken).Result.ToList();
                            // Each reordered node is matched back to its pre-reorder index by
                            // first addable id, and the collection at that index moves with it.
                            // Example: nodes [x, y] returned as [y, x] turn collections [cx, cy]
                            // into [cy, cx].
                            collectionsToBeAddedToDisplay = columnFolderNodesForTagAdding.Select(n => collectionsToBeAddedToDisplay[nodesBeforeReorder.FindIndex(o =>
                                o.AddableColumnsIds.First() == n.AddableColumnsIds.First())]).ToList();
                        }
                    }

                    // The server phase starts here. Its failures are caught inside the delegate,
                    // so they set result to false rather than escaping.
                    progress.Update("Communicating with LiveDesign", currentTaskIndex, maxNumberOfTasks, false);
                    try
                    {
                        // result starts optimistic and is ANDed with each batch's Success flag
                        // below. With both lists empty it stays true.
                        result = true;
                        if (collectionsToBeAddedToDisplay.Any())
                        {
                            // Do the call to AddColumnFolderNode, passing in all the data collected
                            collectionsToBeAddedToDisplay.ForEach(c => c.SynchronizationResult = FreeformColumnSynchronizationResult.Success);

                            // The metadata-bearing request is built first and its node count
                            // decides which endpoint is used. Both request types carry the same
                            // field values.
                            AddColumnFolderNodeWithMetadataRequest columnFolderRequest = new AddColumnFolderNodeWithMetadataRequest()
                            {
                                Console = "jsonExecutableDefault",
                                LiveReportId = request.LiveReportId,
                                ProjectId = metadata.ProjectId,
                                AddToReportMainFolder = string.IsNullOrEmpty(request.ColumnFolderName),
                                ColumnFolderNodes = columnFolderNodesForTagAdding,
                                LoginInput = request.LoginInput
                            };
                            AddColumnFolderNodeResponse response = null;
                            // Exactly one node goes to the plain AddColumnFolderNode call; two or
                            // more go to the metadata variant.
                            if (columnFolderRequest.ColumnFolderNodes.Count == 1)
                            {
                                AddColumnFolderNodeRequest nonMetadatedRequest = new AddColumnFolderNodeRequest()
                                {
                                    Console = "jsonExecutableDefault",
                                    LiveReportId = request.LiveReportId,
                                    ProjectId = metadata.ProjectId,
                                    AddToReportMainFolder = string.IsNullOrEmpty(request.ColumnFolderName),
                                    ColumnFolderNodes = columnFolderNodesForTagAdding,
                                    LoginInput = request.LoginInput
                                };
                                response = AddColumnFolderNode(nonMetadatedRequest);
                            }
                            else
                            {
                                response = AddColumnFolderNodeWithMetadata(columnFolderRequest);
                            }
                            // Every collection was already marked Success above, so only those
                            // named in the failure list are changed afterwards.
                            result = result && response.Success;
                            if (!response.Success)
                            {
                                // Each rejected node is traced back to its collection through the
                                // shared index of the node list and the collection list.
                                foreach (ColumnFolderNodeAndAddableColumn columnFolderNodeAndAddableColumn in response
                                             .AddableColumnsNotTakenIntoAccount)
                                {
                                    // First throws if no local node shares the rejected node's
                                    // first addable id, and that exception is caught below as a
                                    // generic synchronization error.
                                    ColumnFolderNode columnFolderNodeForTagAddition = columnFolderNodesForTagAdding.First(c =>
                                        c.AddableColumnsIds.Any() && c.AddableColumnsIds.First() ==
                                        columnFolderNodeAndAddableColumn.ColumnFolderNode.AddableColumnsIds.First());
                                    int collectionForTagAdditionIndex = columnFolderNodesForTagAdding.IndexOf(columnFolderNodeForTagAddition);
                                    TagsCollection tagsCollection = collectionsToBeAddedToDisplay[collectionForTagAdditionIndex];

                                    // Server error codes become per-collection results; codes not
                                    // listed below become a plain Error.
                                    switch (columnFolderNodeAndAddableColumn.Error)
                                    {
                                        // A missing addable column is reported as
                                        // FreeformColumnsExist.
                                        case ErrorSpecificToColumnFolderNode.AddableColumnDoesNotExist:
                                            tagsCollection.SynchronizationResult = FreeformColumnSynchronizationResult.FreeformColumnsExist;
                                            break;
                                        // The stop signal keeps its own result value, so callers
                                        // can tell it apart from an ordinary error.
                                        case ErrorSpecificToColumnFolderNode.StopAddingFurtherColumns:
                                            tagsCollection.SynchronizationResult = FreeformColumnSynchronizationResult.StopAddingFurtherColumns;
                                            break;
                                        default:
                                            tagsCollection.SynchronizationResult = FreeformColumnSynchronizationResult.Error;
                                            break;
                                    }
                                }
                            }
                        }
                        // Removals go to the server after additions, as a single batch that
                        // includes the old columns of recreated tags.
                        if (collectionsToBeRemovedFromDisplay.Any())
                        {
                            // As with additions, every collection starts as Success and is
                            // downgraded only when the response names it.
                            collectionsToBeRemovedFromDisplay.ForEach(c => c.SynchronizationResult = FreeformColumnSynchronizationResult.Success);
                            RemoveColumnFolderNodeRequest columnFolderRequest = new RemoveColumnFolderNodeRequest()
                            {
                                Console = "jsonExecutableDefault",
                                LiveReportId = request.LiveReportId,
                                ProjectId = metadata.ProjectId,
                                ColumnFolderNodes = columnFolderNodesForTagRemoving,
                                LoginInput = request.LoginInput
                            };
                            // result becomes false when either batch fails. An earlier failure of
                            // the add batch is kept.
                            RemoveColumnFolderNodeResponse response = RemoveColumnFolderNode(columnFolderRequest);
                            result = result && response.Success;
                            if (!response.Success)
                            {
                                // The lookup mirrors the add case, but uses the removal node list
                                // and its paired collections.
                                foreach (ColumnFolderNodeAndAddableColumn columnFolderNodeAndAddableColumn in response
                                             .AddableColumnsNotTakenIntoAccount)
                                {
                                    ColumnFolderNode columnFolderNodeForTagAddition = columnFolderNodesForTagRemoving.First(c =>
                                        c.AddableColumnsIds.Any() && c.AddableColumnsIds.First() ==
                                        columnFolderNodeAndAddableColumn.ColumnFolderNode.AddableColumnsIds.First());
                                    int collectionForTagAdditionIndex =
                                        columnFolderNodesForTagRemoving.IndexOf(columnFolderNodeForTagAddition);
                                    // This relies on columnFolderNodesForTagRemoving and
                                    // collectionsToBeRemovedFromDisplay having been appended in
                                    // step, which every branch above keeps.
                                    TagsCollection tagsCollection = collectionsToBeRemovedFromDisplay[collectionForTagAdditionIndex];
                                    switch (columnFolderNodeAndAddableColumn.Error)
                                    {
                                        case ErrorSpecificToColumnFolderNode.AddableColumnDoesNotExist:
                                            tagsCollection.SynchronizationResult = FreeformColumnSynchronizationResult.FreeformColumnsExist;
                                            break;
                                        case ErrorSpecificToColumnFolderNode.StopAddingFurtherColumns:
                                            tagsCollection.SynchronizationResult = FreeformColumnSynchronizationResult.StopAddingFurtherColumns;
                                            break;
                                        default:
                                            tagsCollection.SynchronizationResult = FreeformColumnSynchronizationResult.Error;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    catch (LiveDesignErrorException ex)
                    {
                        // These catches log, notify and mark the synchronization as failed.
                        result = false;
                        // The first argument joins the TagsCollection objects themselves, and that
                        // text goes into the log line and the notification detail.
                        NotifyColumnSyncError(app, string.Join(", ", request.TagsToExport),
                            $"Error during tags synchronization for tags ({string.Join(", ", request.TagsToExport.Select(t => t.Name))}): the server returned an error", ex);
                    }
                    catch (HttpRequestException ex)
                    {
                        // HTTP failures get a message naming the server URL that was called.
                        result = false;
                        NotifyColumnSyncError(app, string.Join(", ", request.TagsToExport),
                            $"Error during tags synchronization for tags ({string.Join(", ", request.TagsToExport.Select(t => t.Name))}): the call to host {request.LoginInput.ServerUrl} failed", ex);
                    }
                    catch (Exception ex)
                    {
                        // The catch-all handles everything else, including lookup failures from
                        // the error mapping.
                        result = false;
                        NotifyColumnSyncError(app, string.Join(", ", request.TagsToExport),
                            $"Error during tags synchronization for tags ({string.Join(", ", request.TagsToExport.Select(t => t.Name))})", ex);
                    }
                    // The counter is pre-incremented so the last update shows the server phase as
                    // done.
                    progress.Update("Communicating with LiveDesign", ++currentTaskIndex, maxNumberOfTasks, false);
                });
            }
            catch (Exception exception)
            {
                // Any exception that reaches here is logged and notified, and the method then
                // returns the current value of result.
                string message = "Error while synchronizing tags for DataTable " + request.DataTableName;
                Logger.Error(message, exception);
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, message, exception.ToString());
            }
            // True only when the server phase ran and no batch reported failure.
            return result;
        }

        /// <summary>
        /// Logs a sync error with LiveDesign error details and notifies the user. The sentence
        /// passed in becomes the notification title, and the detail text depends on whether the
        /// exception is a LiveDesign HTTP error.
        /// </summary>
        private static void NotifyColumnSyncError(AnalysisApplication app, string tagName, string couldNotSentence, Exception ex)
        {
            // The extracted details go into both the log entry and the notification's expandable
            // details.
            string errorDetails = ex.GetLiveDesignErrorDetails();
            Logger.Error($"{couldNotSentence} ({tagName}){Environment.NewLine}{errorDetails}", ex);
            // An HTTP error from LiveDesign is described as a server-side failure; anything else
            // is described as a communication failure.
            string notificationDetail = ex.IsLiveDesignHttpError() ? 
                $"Tag synchronization for \"{tagName}\" failed due to an error from the LiveDesign server." : 
                $"Tag synchronization for \"{tagName}\" failed while communicating with LiveDesign.";
            app.Notify(NotificationLevel.Error, couldNotSentence, notificationDetail, errorDetails);
        }
        
        /// <summary>
        /// Uppercases only the first character and leaves the rest as given. Example: "template"
        /// becomes "Template".
        /// </summary>
        private static string CapitalizeFirstLetter(string input)
        {
            // Null and empty strings are returned as they are, because indexing input[0] would
            // throw on them.
            if (string.IsNullOrEmpty(input)) return input;
            // char.ToUpper uses the current culture's casing rules.
            return char.ToUpper(input[0]) + input.Substring(1);
        }

        /// <summary>
        /// Returns the freeform columns of a report within the metadata's project, fetched on a
        /// worker with the caller's credentials.
        /// </summary>
        private static List<FreeformColumn> GetExistingReportFreeFormColumns(ExportTagsRequest request, AnalysisApplication app, LiveDesignModel model, LiveReport metadata, int reportId, string password, string apiToken)
        {
            return app.GetValueFromWorkerThread(
                WorkerName,
                () => model.GetFreeformColumnsForLiveReport(
                        metadata.ProjectId,
                        reportId,
                        request.LoginInput.ServerUrl,
                        request.LoginInput.Username,
                        password,
                        "",
                        apiToken).Result);
        }

        # endregion
        
        # region SpotfireLibraryItem (delete)
        
        /// <summary>
        /// Deletes a Spotfire library item by id and reports the outcome as a DTO instead of
        /// throwing. typeOfItem only feeds the wording of messages and notifications.
        /// </summary>
        public ModificationResponseStatusDTO DeleteLibraryItem(SpotfireItem spotfireItem, string typeOfItem) 
        {
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            LibraryManager libraryManager = this.GetService<LibraryManager>();
            NotificationService notificationService = app.GetService<NotificationService>();
            ModificationResponseStatusDTO response = new ModificationResponseStatusDTO();
            // spotfireItem.Id must be a GUID string, because the Guid constructor throws on
            // anything else. An id that parses but matches no item takes the not-found branch.
            if (libraryManager.TryGetItem(new Guid(spotfireItem.Id), out LibraryItem item))
            {
                try 
                {
                    // Only LibraryException is handled below. Other exception types from Delete
                    // reach the caller.
                    libraryManager.Delete(item);
                    // The success notice capitalizes the type word; for example, it reads
                    // "Template Q3 deleted correctly." for a template titled Q3.
                    notificationService.AddInformationNotification(LiveDesignConnectorTitle, 
                        CapitalizeFirstLetter(typeOfItem) + " " + item.Title + " deleted correctly.", "");
                    // On success, ObjectId is the deleted item's own Id, formatted as a GUID
                    // string.
                    response.IsOk = true;
                    response.ModificationStatus = ModificationStatus.SUCCESS;
                    response.ObjectId = item.Id.ToString();
                }
                catch (LibraryException exc)
                {
                    // Every LibraryException is logged, including permission failures that are not
                    // shown as notifications.
                    Logger.Error($"An error during the deletion of the {typeOfItem} {item.Title} occured. { exc.Message }");
                    response.IsOk = false;
                    response.ModificationStatus = ModificationStatus.ERROR;
                    response.ErrorMessage = exc.Message;
                    response.ObjectId = item.Id.ToString();
                    // Permission failures are recognized by this exact text in the exception
                    // message. They get NOT_AUTHORIZED and no notification, so the caller must
                    // surface them.
                    if (exc.Message.Contains("You do not have sufficient privileges for this action"))
                    {
                        response.ModificationStatus = ModificationStatus.NOT_AUTHORIZED;
                        response.ErrorMessage = exc.Message;
                    }
                    else
                    {
                        // Other library errors are notified here, with the exception message as
                        // the detail.
                        notificationService.AddErrorNotification(LiveDesignConnectorErrorTitle, 
                            $"An error during the deletion of the {typeOfItem} {item.Title} occured.",
                            exc.Message);
                    }
                }
            }
            else
            {
                // Not found is reported with the caller's Title, because no library item was
                // resolved.
                string message = "Can't find " + typeOfItem + " with name: " + spotfireItem.Title;
                notificationService.AddErrorNotification(LiveDesignConnectorErrorTitle, 
                    $"An error occured while deleting the {typeOfItem}: " + spotfireItem.Title, message);
                response.IsOk = false;
                response.ModificationStatus = ModificationStatus.ERROR;
                response.ErrorMessage = message;
                // ObjectId echoes the caller's id string unchanged, because no library item exists
                // to read it from.
                response.ObjectId = spotfireItem.Id;
            }
            // Every path returns a populated DTO. IsOk is true only after Delete returned without
            // an exception.
            return response;
        }

        /// <summary>
        /// Passes "template" as the type word used in every message.
        /// </summary>
        public ModificationResponseStatusDTO DeleteTemplate(SpotfireItem template)
        {
            return DeleteLibraryItem(template, "template");
        }

        /// <summary>
        /// Passes "folder" as the type word used in every message.
        /// </summary>
        public ModificationResponseStatusDTO DeleteFolder(SpotfireItem spotfireFolder)
        {
            return DeleteLibraryItem(spotfireFolder, "folder");
        }
        # endregion
    }
}
