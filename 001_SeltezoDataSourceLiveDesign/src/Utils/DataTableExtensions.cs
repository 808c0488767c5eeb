/*
 * Extension methods on Spotfire DataTable that find a LiveDesign data source among the table's
 * source-view operations and act on it. Most methods generate the table's source view, walk its
 * DataSourceOperation entries and pick the first one whose data flow's source is a
 * LiveDesignDataSource. Refresh and clear copy the credentials from the application preferences
 * onto that source and pass it to ReplaceDataSource. ReplaceDataSource marks the table as
 * refreshing, swaps the data flow or the data, then restores the prompt flags, notification flags
 * and loading behavior. Tag import pulls freeform values from a LiveReport into tags columns keyed
 * by the report's ID column, and stamps a table property that NeedsTagsRefresh reads to throttle
 * repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DataOperations;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Services;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Class that fixes the reference to a live design data source instance
    /// </summary>
    public static class DataTableExtensions
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(DataTableExtensions));

        /// <summary>
        /// Returns the first LiveDesignDataSource in the order GetAllOperations yields the
        /// operations. Operations with no data flow, or with another kind of source, are skipped.
        /// Returns null when the source view is null or holds no LiveDesign source.
        /// </summary>
        public static LiveDesignDataSource GetLiveDesignDataSource(this DataTable dataTable)
        {
            SourceView sourceView = dataTable.GenerateSourceView();

            if (sourceView != null)
            {
                IEnumerable<DataSourceOperation> dataSourceOperations = sourceView.GetAllOperations<DataSourceOperation>();
                foreach (DataSourceOperation dataSourceOperation in dataSourceOperations)
                {
                    DataFlow dataFlow = dataSourceOperation.GetDataFlow();
                    if (dataFlow != null)
                    {
                        LiveDesignDataSource liveDesignSource = dataFlow.DataSource as LiveDesignDataSource;
                        if (liveDesignSource != null)
                            return liveDesignSource;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the same first LiveDesign-backed operation as GetLiveDesignDataSource, but returns
        /// that operation's DataLoadingBehavior. When no such operation exists, the fallback is
        /// AlwaysNew, not Default.
        /// </summary>
        public static DataLoadingBehavior GetLiveDesignDataFlowRefreshMode(this DataTable dataTable)
        {
            SourceView sourceView = dataTable.GenerateSourceView();
            if (sourceView != null)
            {
                IEnumerable<DataSourceOperation> dataSourceOperations =
                    sourceView.GetAllOperations<DataSourceOperation>();
                foreach (DataSourceOperation dataSourceOperation in dataSourceOperations)
                {
                    DataFlow dataFlow = dataSourceOperation.GetDataFlow();
                    if (dataFlow != null)
                    {
                        LiveDesignDataSource liveDesignSource = dataFlow.DataSource as LiveDesignDataSource;
                        if (liveDesignSource != null)
                        {
                            return dataSourceOperation.DataLoadingBehavior;
                        }
                    }
                }
            }

            return DataLoadingBehavior.AlwaysNew;
        }

        /// <summary>
        /// The pattern match on df also drops operations whose GetDataFlow yields null. A null
        /// source view, or one with no LiveDesign source, gives false.
        /// </summary>
        public static bool IsLiveDesignRelatedDataTable(this DataTable dataTable)
        {
            SourceView sourceView = dataTable.GenerateSourceView();

            if (sourceView != null)
            {
                IEnumerable<DataSourceOperation> dataSourceOperations = sourceView.GetAllOperations<DataSourceOperation>();
                if (dataSourceOperations.Any(dso => dso.GetDataFlow() is DataFlow df && df.DataSource is LiveDesignDataSource))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reaches the Refreshing property through reflection, whether it is public or non-public,
        /// and GetSetMethod(true) accepts a non-public setter. If the type has no such property,
        /// nothing happens.
        /// </summary>
        public static void SetRefreshing(this DataTable dataTable, bool value)
        {
            var prop = dataTable.GetType().GetProperty("Refreshing", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            if (prop != null)
            {
                prop.GetSetMethod(true).Invoke(dataTable, new object[] { value });
            }
        }

        /// <summary>
        /// Loads newDataSource into the table. It rebuilds the data flow of the first
        /// LiveDesign-backed operation, or replaces the whole table data when there is none. The
        /// finally block runs even if the replacement throws, so the Refreshing flag is cleared and
        /// the loading behavior captured before the swap is written back.
        /// </summary>
        public static void ReplaceDataSource(this DataTable table, LiveDesignDataSource newDataSource,
            AnalysisApplication application)
        {
            application.GetService<ApplicationThread>();
            // Turns on automatic filter creation before the new data arrives, so any new columns
            // the load adds get filters.
            table.AutoCreateFilters = true;

            // Prompts and notifications stay off while the new source loads. The finally block
            // turns them back on for the LiveDesign sources it finds after the swap.
            newDataSource.DisablePrompt = true;
            newDataSource.IsPromptingAllowed = false;
            newDataSource.DisableNotification = true;

            SourceView sourceView = table.GenerateSourceView();
            // The table is flagged as refreshing before any replacement work so that the flag
            // covers the whole operation.
            table.SetRefreshing(true);

            // Only the first operation with a LiveDesign source is replaced. Any further
            // LiveDesign operations in the view keep their current flows.
            DataSourceOperation dataSourceOperation = sourceView.GetAllOperations<DataSourceOperation>()
                .FirstOrDefault(dso => dso.GetDataFlow()?.DataSource is LiveDesignDataSource);

            // Default stays when no LiveDesign operation exists. In that case the finally loop
            // writes Default onto any LiveDesign operation that the ReplaceData path produced.
            DataLoadingBehavior previousBehavior = DataLoadingBehavior.Default;

            try
            {
                if (dataSourceOperation != null)
                {
                    // Saved before ReplaceDataFlow because the loop in finally applies it again to
                    // the operation after the new flow is installed.
                    previousBehavior = dataSourceOperation.DataLoadingBehavior;

                    //Now try to get the full refresh
                    var dataFlowBuilder = new DataFlowBuilder(newDataSource, application.ImportContext);
                    // The flow is built from newDataSource with the application's import context
                    // and swapped into the existing operation.
                    DataFlow newDataflow = dataFlowBuilder.Build();
                    dataSourceOperation.ReplaceDataFlow(newDataflow);
                }
                else
                {
                    // Without a LiveDesign operation, the table's data is replaced as a whole by
                    // the new source.
                    table.ReplaceData(newDataSource);
                }
            }
            finally
            {
                //Set parameters to default value as replacing datasource does create a new LiveDesignDataSource
                foreach (DataSourceOperation dso in table.GenerateSourceView().GetAllOperations<DataSourceOperation>())
                {
                    // The view is regenerated here because the replacement may have changed its
                    // operations. Every LiveDesign source found gets prompting and notifications
                    // turned back on.
                    LiveDesignDataSource lds = dso.GetDataFlow()?.DataSource as LiveDesignDataSource;
                    if (lds != null)
                    {
                        lds.DisablePrompt = false;
                        lds.IsPromptingAllowed = true;
                        lds.DisableNotification = false;
                        dso.DataLoadingBehavior = previousBehavior;
                    }
                }

                table.SetRefreshing(false);
            }
        }

        /// <summary>
        /// Syncs freeform tag columns from a LiveReport into tags columns of this table. Metadata
        /// and freeform columns are fetched first. If the table's source exports all rows, the
        /// report is changed for a while to show hidden rows and drop its filters. For each
        /// freeform tags column, a matching tags column is found or created, all its rows are reset
        /// to the empty tag, and rows are tagged by matching entity ids against the report's ID
        /// column. A cancel is logged and returns, other errors are logged and notified, and the
        /// finally block stamps the refresh date and restores the report.
        /// </summary>
        public static void ImportLiveDesignTags(this DataTable dataTable, int projectId, int reportId,
            AnalysisApplication app,
            string serverUrl, string username, string password, string jSessionId, string apiToken)
        {
            LiveDesignModel model = new LiveDesignModel("");

            ProgressService.CurrentProgress.ExecuteSubtask("Getting LiveReport Metadata");
            // The metadata is fetched first because its Title labels later progress messages and
            // its HiddenRows and DisableFilters values are saved for restoring.
            var metadata = app.GetValueFromWorkerThread("GetFreeformColumnValuesForLiveReport",
                () =>
                {
                    return model
                        .GetLiveReportMetadata(reportId, serverUrl, username, password, jSessionId, apiToken, 360000,
                            CancellationToken.None).Result;
                });

            ProgressService.CurrentProgress.ExecuteSubtask(
                $"Getting LiveReport {metadata.Title} ({reportId}) Freeform Columns");
            var freeformColumns = app.GetValueFromWorkerThread("GetFreeformColumnsForLiveReport",
                () =>
                {
                    return model.GetFreeformColumnsForLiveReport(projectId, reportId, serverUrl, username, password,
                        jSessionId, apiToken).Result;
                });

            // ds comes from the table's source view, and its ExportAllRows flag decides below
            // whether the report's visibility settings are changed and later restored.
            LiveDesignDataSource ds = dataTable.GetLiveDesignDataSource();

            // The original list reference and flag are kept before the worker-thread call below
            // assigns new values on the metadata object, so the finally block can put them back.
            List<string> previousHiddenRows = metadata.HiddenRows;
            bool previousDisableFilters = metadata.DisableFilters;

            try
            {
                if (ds.ExportAllRows)
                {
                    ProgressService.CurrentProgress.ExecuteSubtask("Show all rows to get all tags values");
                    app.ExecuteOnWorkerThread("GetFreeformColumnValuesForLiveReport", () =>
                    {
                        // With no hidden rows and filters off, the report exposes every row, so
                        // the ID column and values fetched afterwards cover entities that would
                        // otherwise be hidden.
                        metadata.HiddenRows = new List<string>();
                        metadata.DisableFilters = true;
                        model.UpdateLiveReport(reportId, metadata, serverUrl, username, password, jSessionId, apiToken,
                            360000, CancellationToken.None).Wait();
                    });
                }

                // The report's ID column gives the name of the table column that links table rows
                // to the EntityId of each freeform value.
                KeyValuePair<int, LiveDesignColumnMetaData> idColumn = app.GetValueFromWorkerThread(
                    "GetIdColumnForLiveReport",
                    () =>
                    {
                        return model.GetIdColumnForLiveReport(reportId, serverUrl, username, password, jSessionId,
                            apiToken, 360000,
                            CancellationToken.None).Result;
                    });

                // Holds each freeform tags column by id, and a repeated id overwrites the earlier
                // entry. After the loop, the table's tags columns are checked against it to find
                // freeform ids the report no longer lists.
                Dictionary<string, FreeformColumn> columnsByFreeformColumnId =
                    new Dictionary<string, FreeformColumn>();
                foreach (FreeformColumn freeformColumn in freeformColumns)
                {
                    // Columns that are not freeform tags columns are left out of the lookup. A
                    // table tags column that carries such a column's id is therefore reported as
                    // missing later.
                    if (!freeformColumn.IsFreeformTagsColumn())
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask("Ignoring column " + freeformColumn.Name +
                                                                       " because it is not a freeform tags column");
                        continue;
                    }

                    columnsByFreeformColumnId[freeformColumn.Id] = freeformColumn;
                    // An existing table column is reused when it matches this freeform column.
                    // Otherwise a tags column is added under a unique name based on the freeform
                    // name and linked by the freeform id, so the next import finds it.
                    var dataColumn =
                        dataTable.Columns.FirstOrDefault(c => c.IsCorrespondingToFreeformColumnTags(freeformColumn));
                    if (dataColumn == null)
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask("Creating new tags column for freeform column " +
                                                                       freeformColumn.Name);
                        var newColumnName = dataTable.Columns.CreateUniqueName(freeformColumn.Name);
                        dataColumn = dataTable.Columns.AddTagsColumn(newColumnName,
                            freeformColumn.Values.Select(pl => pl.Value).ToList());
                        dataColumn.SetFreeformColumnId(app, freeformColumn.Id);
                    }

                    // Description and tag values are refreshed on reused columns too, so values
                    // added or removed in the report show up in the column.
                    var tagsColumn = dataColumn.As<TagsColumn>();
                    dataColumn.SetDescription(app, freeformColumn.Description);
                    tagsColumn.TagValues = freeformColumn.Values.Select(c => c.Value).ToList();

                    ProgressService.CurrentProgress.ExecuteSubtask("Getting observations for freeform " +
                                                                   freeformColumn.Name + " from LiveReport " +
                                                                   metadata.Title);
                    // int.Parse throws on a non-numeric freeform id. That exception reaches the
                    // general catch and ends the whole import, not just this column.
                    var freeformValues = app.GetValueFromWorkerThread("GetFreeformColumnValuesForLiveReport",
                        () =>
                        {
                            return model.GetFreeformColumnValuesForLiveReport(int.Parse(freeformColumn.Id), projectId,
                                reportId, serverUrl, username, password, jSessionId, apiToken, 360000,
                                CancellationToken.None).Result;
                        });

                    if (dataTable.Columns.TryGetValue(idColumn.Value.Name, out DataColumn idDataColumn))
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask("Updating tags column values for Spotfire column " +
                                                                       dataColumn.Name);
                        dataTable.PrimaryKey = new List<DataColumn>() { idDataColumn };
                        // Every row is first reset to the empty tag through the "true" expression,
                        // so rows with no value in the report end up untagged instead of keeping
                        // an old tag.
                        RowSelection rows = dataTable.Select("true");
                        tagsColumn.Tag(string.Empty, rows);
                        foreach (string tag in
                            freeformColumn.Values.Select(v => v.Value).ToList())
                        {
                            var ids = freeformValues.Where(o => o.Value == tag).Select(o => o.EntityId).ToList();
                            // Ids are applied in batches of 300. Each id adds an OR clause on the
                            // ID column, and when 300 have built up, that batch is selected and
                            // tagged and the expression starts again. For example, 650 ids give
                            // two full batches, plus a final batch of 50 handled after the loop.
                            int slice = 300;
                            int i = 0;
                            string filtering = "";
                            foreach (string id in ids)
                            {
                                // The first clause of a batch has no leading OR. filtering is
                                // empty at the start and after each batch is flushed.
                                if (string.IsNullOrWhiteSpace(filtering))
                                {
                                    filtering = "[" + idColumn.Value.Name + "]=\"" + id + "\" ";
                                }
                                else
                                {
                                    filtering = filtering + " OR [" + idColumn.Value.Name + "]=\"" + id + "\" ";
                                }

                                i++;
                                if (i == slice)
                                {
                                    rows = dataTable.Select(filtering);
                                    tagsColumn.Tag(tag, rows);
                                    filtering = "";
                                    i = 0;
                                }
                            }

                            // Flushes the leftover batch. When the id count is an exact multiple
                            // of 300, i is 0 here and no empty expression is selected.
                            if (i > 0)
                            {
                                rows = dataTable.Select(filtering);
                                tagsColumn.Tag(tag, rows);
                            }
                        }

                        ProgressService.CurrentProgress.ExecuteSubtask("Finish tags import for column " +
                                                                       dataColumn.Name);
                    }
                    else
                    {
                        // Without the ID column in the table, rows cannot be matched. The tag
                        // value list and description are already updated, but no row tags are
                        // reset or set, and the loop moves to the next freeform column.
                        app.Notify(NotificationLevel.Warning,
                            "Importing values not done for " + dataColumn.Name,
                            $"Importing values not done for {dataColumn.Name}. No column with name {idColumn.Value.Name}",
                            $"Importing values not done for {dataColumn.Name}. No column with name {idColumn.Value.Name} and we need it as key column for the tag.");
                    }
                }

                // Every tags column in the table is checked, including ones just created. A column
                // counts as missing only when it carries a freeform id the report no longer lists,
                // and tags columns without a freeform id are ignored.
                var removedFreeformColumns = dataTable.Columns.Where(c => c.IsTagsColumn()).ToList();
                var missingFreeformColumns = new List<DataColumn>();
                foreach (DataColumn dc in removedFreeformColumns)
                {
                    if (dc.TryGetFreeformColumnId(out string freeformColumnId) &&
                        !columnsByFreeformColumnId.ContainsKey(freeformColumnId))
                    {
                        // Freeform ids have changed between LiveReport versions
                        missingFreeformColumns.Add(dc);
                    }
                }

                if (missingFreeformColumns.Any())
                {
                    // Builds one warning that lists each missing column on its own line, instead
                    // of sending one notification per column.
                    string message = String.Format(
                        "Some freeform columns used as tags are missing in the LiveReport \"{0}\" (ID : {1}) : ",
                        metadata.Title, reportId);
                    missingFreeformColumns.ForEach(missingColumn =>
                    {
                        message += "\n- " + missingColumn.Name;
                    });

                    app.Notify(NotificationLevel.Warning, "Importing tags",
                        "Missing freeform columns used as tags",
                        message);
                }
            }
            catch (ProgressCanceledException pcex)
            {
                // A cancel returns without a notification, but the finally block still runs, so
                // the date is stamped and the report is restored.
                string message = "Importing tags has been cancelled.";
                Logger.Warn(message, pcex);
                return;
            }
            catch (Exception ex)
            {
                string title = "Error while importing tags";
                Logger.Error(title, ex);
                app.Notify(NotificationLevel.Error, title, ex.Message, ex.ToString());
            }
            finally
            {
                // Stamping the date in finally means that failed and cancelled imports also count
                // as a refresh for NeedsTagsRefresh.
                try
                {
                    dataTable.SetLastFreeformTagsRefreshDate();
                }
                catch (Exception ex)
                {
                    string title = "Error while setting last freeform tags refresh date";
                    Logger.Error(title, ex);
                    app.Notify(NotificationLevel.Error, title, ex.Message, ex.ToString());
                }

                // The report's hidden rows and filter setting are restored only when they were
                // changed above, using the values saved before the change. A failure here is
                // caught and notified so it does not escape the method.
                if (ds.ExportAllRows)
                {
                    try
                    {
                        app.ExecuteOnWorkerThread("GetFreeformColumnValuesForLiveReport", () =>
                        {
                            metadata.HiddenRows = previousHiddenRows;
                            metadata.DisableFilters = previousDisableFilters;
                            model.UpdateLiveReport(reportId, metadata, serverUrl, username, password, jSessionId, apiToken,
                                360000, CancellationToken.None).Wait();
                        });
                    }
                    catch (Exception ex)
                    {
                        string title = "Error while reset LiveReport filters and hidden rows";
                        Logger.Error(title, ex);
                        app.Notify(NotificationLevel.Error, title, ex.Message, ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Tables without a LiveDesign source just reload all their data. Otherwise the first
        /// LiveDesign source gets the current login, password, session, API token and server URL
        /// from the application preferences and is passed back through ReplaceDataSource. The
        /// return stops the scan, so only that first source is refreshed.
        /// </summary>
        public static void RefreshDataSourceView(this DataTable dataTable, bool disableNotification = false)
        {
            SourceView sourceView = dataTable.GenerateSourceView();
            AnalysisApplication application = dataTable.GetService<AnalysisApplication>();
            LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(application);
            if (!dataTable.IsLiveDesignRelatedDataTable())
            {
                dataTable.ReloadAllData();
                return;
            }

            IEnumerable<DataSourceOperation> dataSourceOperations = sourceView.GetAllOperations<DataSourceOperation>();
            foreach (DataSourceOperation dataSourceOperation in dataSourceOperations)
            {
                LiveDesignDataSource liveDesignSource = dataSourceOperation.GetDataFlow()?.DataSource as LiveDesignDataSource;
                if (liveDesignSource != null)
                {
                    liveDesignSource.LiveDesignLogin = preferences.Login;
                    liveDesignSource.LiveDesignPassword = preferences.Password;
                    liveDesignSource.LiveDesignSession = preferences.SessionId;
                    liveDesignSource.LiveDesignApiToken = preferences.ApiToken;
                    liveDesignSource.LiveDesignServerUrl = preferences.LiveDesignServerUrl;
                    liveDesignSource.DisablePrompt = true;
                    liveDesignSource.DisableNotification = disableNotification;
                    ReplaceDataSource(dataTable, liveDesignSource, application);
                    return;
                }
            }
        }

        /// <summary>
        /// Does nothing for tables that are not tied to LiveDesign. Otherwise it follows the same
        /// preference copy as RefreshDataSourceView, also sets NoRows on the first LiveDesign
        /// source, and reloads it through ReplaceDataSource.
        /// </summary>
        public static void ClearAllLiveDesignRows(this DataTable dataTable)
        {
            if (!dataTable.IsLiveDesignRelatedDataTable())
                return;

            AnalysisApplication application = dataTable.GetService<AnalysisApplication>();
            LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(application);

            IEnumerable<DataSourceOperation> dataSourceOperations =
                dataTable.GenerateSourceView().GetAllOperations<DataSourceOperation>();
            foreach (DataSourceOperation dataSourceOperation in dataSourceOperations)
            {
                LiveDesignDataSource liveDesignSource =
                    dataSourceOperation.GetDataFlow()?.DataSource as LiveDesignDataSource;
                if (liveDesignSource != null)
                {
                    liveDesignSource.LiveDesignLogin = preferences.Login;
                    liveDesignSource.LiveDesignPassword = preferences.Password;
                    liveDesignSource.LiveDesignSession = preferences.SessionId;
                    liveDesignSource.LiveDesignApiToken = preferences.ApiToken;
                    liveDesignSource.LiveDesignServerUrl = preferences.LiveDesignServerUrl;
                    liveDesignSource.DisablePrompt = true;
                    liveDesignSource.NoRows = true;
                    liveDesignSource.DisableNotification = true;
                    ReplaceDataSource(dataTable, liveDesignSource, application);
                    return;
                }
            }
        }

        /// <summary>
        /// Makes sure the document defines LastFreeformTagsRefreshDate as an editable, persistent,
        /// propagated DateTime table property, then stores the current UTC time in it. Nothing is
        /// written when the application has no document, and any exception is logged and swallowed.
        /// </summary>
        public static void SetLastFreeformTagsRefreshDate(this DataTable dataTable)
        {
            try
            {
                AnalysisApplication application = dataTable.GetService<AnalysisApplication>();

                if (application.Document != null)
                {
                    application.Document.GetOrCreateDataProperty("LastFreeformTagsRefreshDate", DataType.DateTime, null,
                        DataPropertyClass.Table,
                        DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPersistent |
                        DataPropertyAttributes.IsPropagated);
                    // UTC is used here to match the DateTime.UtcNow comparison in
                    // NeedsTagsRefresh.
                    dataTable.Properties.SetProperty("LastFreeformTagsRefreshDate", DateTime.UtcNow);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while setting last freeform tags refresh date", ex);
            }
        }

        /// <summary>
        /// With the default 5 seconds, a stamp 3 seconds old gives false, and a stamp 8 seconds old
        /// gives true if the table has rows. An empty table gives false once a DateTime stamp
        /// exists. A missing property, a value that is not a DateTime, or any exception falls
        /// through to true.
        /// </summary>
        public static bool NeedsTagsRefresh(this DataTable dataTable, int minimumRefreshIntervalInSeconds = 5)
        {
            try
            {
                if (dataTable.Properties.HasPropertyValue("LastFreeformTagsRefreshDate"))
                {
                    object lastFreeformRefreshTime = dataTable.Properties.GetProperty("LastFreeformTagsRefreshDate");

                    if (lastFreeformRefreshTime is DateTime)
                    {
                        DateTime lastRefresh = (DateTime)lastFreeformRefreshTime;
                        return lastRefresh.Add(TimeSpan.FromSeconds(minimumRefreshIntervalInSeconds)) < DateTime.UtcNow &&
                               dataTable.RowCount>0;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while checking the refresh flag for Tags", ex);
            }

            return true;
        }

        /// <summary>
        /// Registers onNameChanged with the event manager, fired by a property trigger on this
        /// table instance's Name.
        /// </summary>
        public static void SubscribeToNameChanged(this DataTable dataTable, ExternalEventManager eventManager,
            ExternalEventHandler onNameChanged)
        {
            Trigger onAnyValueTrigger = Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.Name);
            eventManager.AddEventHandler(onNameChanged, onAnyValueTrigger);
        }
    }
}
