using Seltezo.DataSource.LiveDesign.Connector.Data;
#if LEGACY_PANEL_STATICS
using Seltezo.DataSource.LiveDesign.Connector.UI;
#endif
using Seltezo.DataSource.LiveDesign.Library;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
#if LEGACY_PANEL_STATICS
using SeltezoCommonUtils.IO;
using SeltezoCommonUtils.IO.DataSource;
#endif
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.Persistence;


namespace Seltezo.DataSource.LiveDesign.Connector
{
    public partial class LiveDesignConnectorCustomPanel : CustomPanel
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignConnectorCustomPanel));
        private static readonly string WorkerName = $"{nameof(LiveDesignConnectorCustomPanel)} Worker";
        public static readonly string LiveDesignConnectorTitle = "LiveDesign Connector";
        public static readonly string LiveDesignConnectorErrorTitle = "LiveDesign Connector Error";
        public static readonly string LiveDesignConnectorWarningTitle = "LiveDesign Connector Warning";
        /// <summary>
        /// Project folder ids accept any digits including leading zeros and 0, while LiveReport ids
        /// must start with 1-9. For example, "LiveReport 07" does not match but "Project 07" does.
        /// </summary>
        private static readonly Regex ProjectFolderRegex = new Regex(@"^Project (?<id>\d+)$", RegexOptions.Compiled);
        private static readonly Regex LiveReportFolderRegex = new Regex(@"^LiveReport (?<id>[1-9]\d*)$", RegexOptions.Compiled);
        private static readonly JsonSerializerSettings CacheJsonSettings = new JsonSerializerSettings { ContractResolver = new CacheContractResolver() };

        private sealed class CacheContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);

                // Only LiveDesignProject.Folders is excluded, and only when declared on that exact
                // type, so cached JSON never carries the project's folder tree. Members of the
                // same name on other types are still serialized.
                if (member.DeclaringType == typeof(LiveDesignProject) && string.Equals(member.Name, nameof(LiveDesignProject.Folders), StringComparison.Ordinal))
                {
                    property.Ignored = true;
                }

                return property;
            }
        }

#if LEGACY_PANEL_STATICS
        // Static helpers of an older panel version (persistent panel data, long-operation dialog, clipboard and
        // workspace push); nothing calls them and the types they use belong to that version: left out of the build.
        private static bool DoLogin(AnalysisApplication app, LiveDesignConnectorCustomPanelPersistentData panelData,
            string password, string apiToken, out LiveDesignLoginResult loginResult)
        {
            bool result;
            var failedLoginResult = LiveDesignLoginResult.Failure();
            var successLoginResult = default(LiveDesignLoginResult);
            var async = LongOperationDialog.Run(app, LiveDesignConnectorTitle + ": Authenticating with LiveDesign...", false,
                delegate ()
                {
                    var task = Task.Run(() => panelData.Model.AccountService.LoginAsync(panelData.LiveDesignUsername,
                        password, apiToken, panelData.AutoLoginToken));
                    task.WaitAndUnwrapException();
                    successLoginResult = task.Result;
                    // The model is persisted right after login so the stored session state is
                    // written before any later step reloads it with LoadJson.
                    SeltezoUtilities.SaveJson(app, panelData.Model);
                },
                delegate (Task task)
                {
                    if (task.IsFaulted && task.Exception != null)
                    {
                        var httpRequestException = task.Exception.InnerExceptions
                            .OfType<HttpRequestException>().FirstOrDefault();

                        if (httpRequestException != null)
                        {
                            var error = $"Error while login to LiveDesign. ";
                            // Unauthorized is detected by a substring of the exception message, so
                            // only that wording adds the credential hint. Other HTTP failures keep
                            // the generic prefix alone.
                            if(httpRequestException.Message.Contains("Unauthorized"))
                            {
                                error += "Username and/or password is incorrect.";
                            }

                            Logger.Error(error, httpRequestException);
                            app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, error,
                                httpRequestException.ToString());
                            // The failure result is filled in inside the completion callback. It
                            // only reaches the caller through the IsFaulted/IsCanceled branch
                            // below.
                            failedLoginResult.IsAuthenticated = false;
                            failedLoginResult.Error = error;
                        }
                        else
                        {
                            app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle,
                                "An error occurred when authenticating", task.Exception.ToString());
                            failedLoginResult.Error = task.Exception.ToString();
                            failedLoginResult.IsAuthenticated = false;
                        }
                    }
                    // The renderers are redrawn whether login succeeded or failed, but only when a
                    // document with an active page is open.
                    if (app.Document != null && app.Document.ActivePageReference != null)
                    {
                        app.Document.ActivePageReference.ForceRedrawOfLiveDesignRenderers(app);
                    }

                }, "Error", "LiveDesign Connector", TaskCreationOptions.None);
            // A failed or cancelled dialog task yields the prepared failure result. Only a task
            // that completed normally yields the result captured from the login call.
            if (async.IsFaulted || async.IsCanceled)
            {
                loginResult = failedLoginResult;
                result = false;
            }
            else
            {
                // The result is the one returned by the login call inside the dialog, not the
                // failedLoginResult built above.
                loginResult = successLoginResult;
                result = true;
            }
            return result;
        }

        public static bool Login(AnalysisApplication app, LiveDesignConnectorCustomPanelPersistentData panelData, out LiveDesignLoginResult loginResult)
        {
            return DoLogin(app, panelData, null, null, out loginResult);
        }

        public static bool Login(AnalysisApplication app, LiveDesignConnectorCustomPanelPersistentData panelData,
            string password, out LiveDesignLoginResult loginResult)
        {
            return DoLogin(app, panelData, password, null, out loginResult);
        }

        public static bool Login(AnalysisApplication app, LiveDesignConnectorCustomPanelPersistentData panelData,
            string password, string apiToken, out LiveDesignLoginResult loginResult)
        {
            return DoLogin(app, panelData, password, apiToken, out loginResult);
        }

        public static bool ExportTags(AnalysisApplication app, ExportTagsRequest request, out int columnCount)
        {
            columnCount = 0;
            var model = LiveDesignModel.GetInstance(SeltezoUtilities.LoadJson(app));

            // The password takes precedence over the API token. The token path still passes the
            // (empty) password along, and with neither set the stored auto-login token is used.
            if (!string.IsNullOrEmpty(request.Password))
            {
                if (!Login(app, model, request.Password, out _))
                    return false;
            }
            else if (!string.IsNullOrEmpty(request.ApiToken))
            {
                // Here request.Password is empty or null, since the previous branch did not run.
                if (!Login(app, model, request.Password, request.ApiToken, out _))
                    return false;
            }
            else
            {
                if (!Login(app, model, out _))
                    return false;
            }

            var result = false;
            var exportedColumnCount = 0;
            // Both columns and spotfireTags are lazy queries. They are re-enumerated on every
            // Any/Where call in ColumnValueUnset, so each check reads the current tag collections.
            var columns = request.Tags.Select(t => t.Name);
            var spotfireTags = SpotfireProject.ProjectTags.Select(p => p.Name)
                .Union(SpotfireProject.ExperimentTags.Select(e => e.Name))
                .Union(SpotfireProject.ObservationTags.Select(o => o.Name));

            // This is passed to EnsureColumnsAsync as a callback. It opens its own long-operation
            // dialog and returns whatever folders are cached even if the refresh failed, since a
            // fault is only reported.
            List<ColumnFolderNode> ColumnFolderGetter()
            {
                LongOperationDialog.Run(app, $"{LiveDesignConnectorTitle}: Retrieving Live Tags...", false, delegate ()
                {
                    var rfcTask = Task.Factory.StartNew(async () => await model.ColumnService.GetIndexedColumnFoldersAsync(), TaskCreationOptions.LongRunning).Unwrap();
                    rfcTask.WaitAndUnwrapException();
                    SeltezoUtilities.SaveJson(app, model);
                }, (task) =>
                {
                    if (task.IsFaulted && task.Exception != null)
                    {
                        app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle,
                            "An error occurred when retrieving LiveDesign columns", task.Exception.ToString());
                    }
                }, "Error", "LiveDesign Connector", TaskCreationOptions.None);
                return model.ColumnDatabase.GetFolders().ToList();
            }

            void ColumnValueSetter(LiveDesignColumnData columnData)
            {
                switch (columnData.Column.ValueType)
                {
                    case ColumnDataType.FreeformPicklist:
                        var freeformColumn = (FreeformColumnInfo)columnData.Column;

                        // Add value to freeform picklist if it's not already contained in the list                     
                        if (columnData.Value != default(object))
                        {
                            var tagValue = columnData.Value.ToString();

                            if (freeformColumn.Picklist == null)
                                freeformColumn.Picklist = new FreeformColumnPicklist();

                            // Picklist values are compared ordinally on their string form, so "1"
                            // and "1.0" become separate entries and no duplicates of the same text
                            // are appended.
                            if (freeformColumn.Picklist.Values.All(v => (v.Value != tagValue)))
                            {
                                var value = new FreeformColumnPicklistValue() { Value = tagValue };
                                var newValues = freeformColumn.Picklist.Values.Append(value);
                                freeformColumn.Picklist.Values = newValues.ToArray();
                            }
                        }
                        break;
                    case ColumnDataType.String:
                        var stringColumn = (StringColumnInfo)columnData.Column;
                        var stringValue = (string)columnData.Value;
                        // String values are appended to any picklist except the unique-identifier
                        // picklist, whose id is matched case-insensitively and left untouched.
                        if (stringColumn.Picklist != null && !stringColumn.Picklist.Id.EqualsOrdinalIgnoreCase(SpotfireProject.UniqueIdentifierPicklistId))
                        {
                            if (stringColumn.Picklist.Values.All(v => (v.Value != stringValue)))
                            {
                                var value = new StringColumnPicklistValue() { Value = stringValue };
                                var newValues = stringColumn.Picklist.Values.Append(value);
                                stringColumn.Picklist.Values = newValues.ToArray();
                            }
                            columnData.Value = stringValue;
                        }
                        break;
                    // Integer values are passed through unchanged. Any type other than freeform
                    // picklist, string or integer aborts the export with an exception.
                    case ColumnDataType.Integer:
                        break;
                    default:
                        throw new InvalidOperationException($"Unexpected column type '{columnData.Column.ValueType}'.");
                }
            }

            List<Observation> ColumnValueUnset()
            {
                var resetColumnValue = new List<Observation>();

                foreach (var experiment in model.ColumnDatabase.GetExperiments())
                {
                    foreach (var observation in model.ColumnDatabase.GetObservations(experiment.Id))
                    {
                        // Clear out any column values that might be left over from a previous
                        // run of the "Export Tags" command.  The clearing process is as follows...
                        // 1) If the observation column no longer exists, remove the observation.
                        // 2) Observation columns are indexed by a Tuple<string, string> containing the 
                        // name of the column as well as it's type (observation or experiment).
                        //   a) In the case of normal observation columns, all experimental
                        //      observations are pushed to LiveDesign with the Type of
                        //      "observation" (that term rather than "experimental observation").
                        //   b) If the user has selected that spotfire export columns should be
                        //      available to compounds, some of the columns from the "Export Tags"
                        //      command may have been moved to the "experiment" category.  We want
                        //      to retain those columns.
                        //  This algorithm clears out the value of the column if the extant column
                        //  is an "observation" type column.  It removes the observation otherwise.
                        //  That allows button picklist observations, linked picklists, etc, as well
                        //  as preventing the removal of experimental tags the user may have defined
                        //  by hand in the LiveDesign column editor.
                        var matchingColumns = columns.Where(title => string.Equals(observation.FieldName, title, StringComparison.Ordinal))
                            .Select(columnName => model.ColumnDatabase.GetColumn(observation.FieldName));
                        // Observations whose field name is not among the requested export columns
                        // are removed outright. Matching ones are kept and, only for
                        // observation-type columns, blanked and returned so they can be rewritten.
                        if (!matchingColumns.Any())
                            model.ColumnDatabase.RemoveObservation(experiment.Id, observation.Id);
                        else
                        {
                            var column = matchingColumns.First();
                            if (string.Equals(column.ColumnType, ColumnTypeValues.Observation, StringComparison.Ordinal))
                            {
                                // Experiment-type columns with the same name are left with their
                                // value, which keeps tags that were moved to the experiment
                                // category.
                                observation.Value = string.Empty;
                                resetColumnValue.Add(observation);
                            }
                        }

                    }
                }

                // Get rid of columns that were exported from spotfire but which now don't correspond to
                // any spotfire data table columns.
                foreach (var column in model.ColumnDatabase.GetColumns())
                {
                    // Only touch columns that were copied from spotfire.
                    if (!spotfireTags.Any(tag => string.Equals(column.FieldName, tag, StringComparison.Ordinal))) continue;

                    // Remove column if the spotfire Export Tags command doesn't specify 
                    // an export with the same name.
                    if (!columns.Any(title => string.Equals(column.FieldName, title, StringComparison.Ordinal)))
                        model.ColumnDatabase.RemoveColumn(column.ColumnType, column.FieldName);
                }

                // The cleaned model is saved before the caller writes new values, so removals
                // persist even if value writing fails later.
                SeltezoUtilities.SaveJson(app, model);

                return resetColumnValue;
            }

            var createTask = Task.Run(() =>
            {
                Dictionary<string, Tuple<string, Action<LiveDesignColumn, IDataRow>>> observationColumnSetter;
                Dictionary<string, Tuple<string, Action<LiveDesignColumn, IDataRow>>> experimentColumnSetter;
                // No project setters are built for tag export, so null is passed through to
                // EnsureColumnsAsync.
                Dictionary<string, Tuple<string, Action<LiveDesignColumn, IDataRow>>> projectColumnSetter = null;
                try
                {
                    // Both setter slots receive the same local ColumnValueSetter, so project and
                    // experiment tags share identical value handling.
                    CreateColumnSetters(request.RequiredColumn, ColumnValueSetter, ColumnValueSetter, out observationColumnSetter,
                        out experimentColumnSetter);
                    //Note: We use SelectedTable because DataSet is IEnumerable<DataTable> and we NEED Spotfire DataTable
                    var spotfireDataTable = (Spotfire.Dxp.Data.DataTable)request.SelectedTable;

                    // The count is the chosen columns plus every metadata property of the selected
                    // table, not the number of columns actually created remotely. It is published
                    // through columnCount even when synchronization fails.
                    exportedColumnCount = request.Columns.Length + spotfireDataTable.MetaDataProperties.Count;

                    var ensureColumnsTask = Task.Factory.StartNew(async () => await SpotfireProject.EnsureColumnsAsync(app,
                            model,
                            null, observationColumnSetter,
                            experimentColumnSetter,
                            projectColumnSetter,
                            ColumnFolderGetter,
                            ColumnValueUnset),
                        TaskCreationOptions.LongRunning).Unwrap();

                    ensureColumnsTask.WaitAndUnwrapException();
                    SeltezoUtilities.SaveJson(app, model);
                    // result becomes true only after both the column sync and the save complete
                    // without throwing. Any exception leaves it false and surfaces through
                    // RunToWaiter.
                    result = true;
                }
                finally
                {
                    // These logs run in finally, so a snapshot of the cache is recorded even when
                    // synchronization threw.
                    Logger.Debug($"After ExportTags, EnsureColumns (sync): Analysisname is '{app.Document.Metadata.GetDocumentName()}'.");
                    Logger.Debug($"After ExportTags, EnsureColumns (sync): values seen are {CacheSnapshotValues("OBSERVATION VALUES", false, Logger, model)}.");
                    Logger.Debug($"After ExportTags, EnsureColumns (sync): experiment values seen are {CacheSnapshotValues("EXPERIMENT VALUES", true, Logger, model)}.");
                }
            });

            var synchronized = LongOperationDialog.RunToWaiter(app, $"{LiveDesignConnectorTitle}: Synchronizing columns with LiveDesign...", NotificationLevel.Error, "LiveDesign Connector", Logger, createTask);
            // The count is copied out before the synchronized check, so a caller gets a non-zero
            // columnCount together with a false result when the worker task failed after computing
            // it.
            columnCount = exportedColumnCount;
            if (!synchronized)
                return false;

            return result;
        }

        private static void CreateColumnSetters(ClientAutomationCommon.Core.Spotfire.TableColumn requiredColumn,
            Action<LiveDesignColumnData> projectColumnSetter,
            Action<LiveDesignColumnData> experimentColumnSetter,
            out Dictionary<string, Tuple<string, Action<LiveDesignColumn, IDataRow>>> observationColumnSetters,
            out Dictionary<string, Tuple<string, Action<LiveDesignColumn, IDataRow>>> experimentColumnSetters)
        {
            var requiredColumnName = requiredColumn.Name;
            var requiredColumnType = requiredColumn.Type;

            var allObservationColumnSetters = new Dictionary<string, Tuple<string, Action<LiveDesignColumn, IDataRow>>>();
            var allExperimentColumnSetters = new Dictionary<string, Tuple<string, Action<LiveDesignColumn, IDataRow>>>();

            foreach (var tag in SpotfireProject.ObservationTags)
            {
                // Remote column names combine the tag and the required column. For example, tag
                // "Yield" with required column "ID" gives "Yield (ID)".
                var columnName = $"{tag.Name} ({requiredColumnName})";
                // Observation tags are given the experiment setter argument, because no separate
                // observation setter is taken.
                allObservationColumnSetters[tag.Name] = CreateSetter(columnName, requiredColumnType, experimentColumnSetter);
            }

            foreach (var tag in SpotfireProject.ExperimentTags)
            {
                var columnName = $"{tag.Name} ({requiredColumnName})";
                allExperimentColumnSetters[tag.Name] = CreateSetter(columnName, requiredColumnType, experimentColumnSetter);
            }

            foreach (var tag in SpotfireProject.ProjectTags)
            {
                var columnName = $"{tag.Name} ({requiredColumnName})";
                // Project tags go into the experiment dictionary keyed by bare tag name. A project
                // tag sharing a name with an experiment tag overwrites it here, and both output
                // keys then point to the project setter.
                allExperimentColumnSetters[tag.Name] = CreateSetter(columnName, requiredColumnType, projectColumnSetter);
            }

            // The second pass rekeys the setters from bare tag name to the combined "Tag
            // (Required)" name that callers look up by.
            observationColumnSetters = new Dictionary<string, Tuple<string, Action<LiveDesignColumn, IDataRow>>>();
            experimentColumnSetters = new Dictionary<string, Tuple<string, Action<LiveDesignColumn, IDataRow>>>();

            foreach (var tag in SpotfireProject.ObservationTags)
            {
                var columnName = $"{tag.Name} ({requiredColumnName})";
                var tuple = allObservationColumnSetters[tag.Name];
                observationColumnSetters[columnName] = tuple;
            }

            foreach (var tag in SpotfireProject.ExperimentTags)
            {
                var columnName = $"{tag.Name} ({requiredColumnName})";
                var tuple = allExperimentColumnSetters[tag.Name];
                experimentColumnSetters[columnName] = tuple;
            }

            foreach (var tag in SpotfireProject.ProjectTags)
            {
                var columnName = $"{tag.Name} ({requiredColumnName})";
                var tuple = allExperimentColumnSetters[tag.Name];
                experimentColumnSetters[columnName] = tuple;
            }

            Tuple<string, Action<LiveDesignColumn, IDataRow>> CreateSetter(string columnName,
                string columnType, Action<LiveDesignColumnData> columnValueSetter)
            {
                return new Tuple<string, Action<LiveDesignColumn, IDataRow>>(columnType, CreateColumnSetter(columnName,
                    columnType, columnValueSetter));
            }
        }

        /// <summary>
        /// The returned setter reads the named cell from the row and passes a typed value on only
        /// for the listed Spotfire column types. Unlisted types, and float types whose target
        /// column is not Float, are silently skipped.
        /// </summary>
        private static Action<LiveDesignColumn, IDataRow> CreateColumnSetter(string spotfireColumn,
            string spotfireColumnType, Action<LiveDesignColumnData> columnValueSetter)
        {
            void ColumnSetter(LiveDesignColumn column, IDataRow observationRow)
            {
                var columnData = new LiveDesignColumnData(column, null);

                if (string.Equals(spotfireColumnType, SpotfireColumnTypeValues.IntegerPicklist, StringComparison.Ordinal))
                {
                    var cell = observationRow.Cells[spotfireColumn];
                    if (cell.IsNull)
                    {
                        Logger.Debug($"Skipping null values0 {spotfireColumn}, {spotfireColumnType}");
                    }
                    else
                    {
                        var value = cell.AsAtomic<int>();
                        Logger.Debug($"Using values0 {spotfireColumn}, {spotfireColumnType}: {value}");

                        columnData.Value = value;
                        columnValueSetter(columnData);
                    }
                }
                else if (string.Equals(spotfireColumnType, SpotfireColumnTypeValues.IntegerNote, StringComparison.Ordinal))
                {
                    var cell = observationRow.Cells[spotfireColumn];
                    if (cell.IsNull)
                    {
                        Logger.Debug($"Skipping null values1 {spotfireColumn}, {spotfireColumnType}");
                    }
                    else
                    {
                        var value = cell.AsAtomic<int>();
                        Logger.Debug($"Using values1 {spotfireColumn}, {spotfireColumnType}: {value}");

                        columnData.Value = value;
                        columnValueSetter(columnData);
                    }
                }
                else if (column.ValueType == Seltezo.LiveDesign.Client.LiveDesignColumns.ColumnDataType.Float &&
                         string.Equals(spotfireColumnType, SpotfireColumnTypeValues.FloatNote, StringComparison.Ordinal))
                {
                    var cell = observationRow.Cells[spotfireColumn];
                    if (cell.IsNull)
                    {
                        Logger.Debug($"Skipping null values2 {spotfireColumn}, {spotfireColumnType}");
                    }
                    else
                    {
                        var value = cell.AsAtomic<double>();
                        Logger.Debug($"Using values2 {spotfireColumn}, {spotfireColumnType}: {value}");

                        columnData.Value = value;
                        columnValueSetter(columnData);
                    }
                }
                else if (column.ValueType == Seltezo.LiveDesign.Client.LiveDesignColumns.ColumnDataType.Float &&
                         string.Equals(spotfireColumnType, SpotfireColumnTypeValues.FloatPicklist, StringComparison.Ordinal))
                {
                    var cell = observationRow.Cells[spotfireColumn];
                    if (cell.IsNull)
                    {
                        Logger.Debug($"Skipping null values3 {spotfireColumn}, {spotfireColumnType}");
                    }
                    else
                    {
                        var value = cell.AsAtomic<double>();
                        Logger.Debug($"Using values3 {spotfireColumn}, {spotfireColumnType}: {value}");

                        columnData.Value = value;
                        columnValueSetter(columnData);
                    }
                }
                else if (string.Equals(spotfireColumnType, SpotfireColumnTypeValues.StringNote, StringComparison.Ordinal))
                {
                    // String notes and picklists are not null-checked, so a null cell is passed on
                    // as whatever its string representation is. That value can reach picklist
                    // handling.
                    var value = (string)observationRow.Cells[spotfireColumn].AsRepresentation(typeof(string));
                    Logger.Debug($"Using values4 {spotfireColumn}, {spotfireColumnType}: {value}");
                    columnData.Value = value;
                    columnValueSetter(columnData);
                }
                else if (string.Equals(spotfireColumnType, SpotfireColumnTypeValues.StringPicklist, StringComparison.Ordinal))
                {
                    var value = (string)observationRow.Cells[spotfireColumn].AsRepresentation(typeof(string));
                    Logger.Debug($"Using values5 {spotfireColumn}, {spotfireColumnType}: {value}");
                    columnData.Value = value;
                    columnValueSetter(columnData);
                }
                else if (string.Equals(spotfireColumnType, SpotfireColumnTypeValues.BooleanNote, StringComparison.Ordinal)
                      || string.Equals(spotfireColumnType, SpotfireColumnTypeValues.BooleanCheckboxNote, StringComparison.Ordinal))
                {
                    var cell = observationRow.Cells[spotfireColumn];
                    if (cell.IsNull)
                    {
                        Logger.Debug($"Skipping null values6 {spotfireColumn}, {spotfireColumnType}");
                    }
                    else
                    {
                        var value = cell.AsAtomic<bool>();
                        Logger.Debug($"Using values6 {spotfireColumn}, {spotfireColumnType}: {value}");

                        columnData.Value = value;
                        columnValueSetter(columnData);
                    }
                }
                else if (string.Equals(spotfireColumnType, SpotfireColumnTypeValues.BooleanCheckbox, StringComparison.Ordinal))
                {
                    var cell = observationRow.Cells[spotfireColumn];
                    if (cell.IsNull)
                    {
                        Logger.Debug($"Skipping null values7 {spotfireColumn}, {spotfireColumnType}");
                    }
                    else
                    {
                        var value = cell.AsAtomic<bool>();
                        Logger.Debug($"Using values7 {spotfireColumn}, {spotfireColumnType}: {value}");

                        columnData.Value = value;
                        columnValueSetter(columnData);
                    }
                }
                else if (string.Equals(spotfireColumnType, SpotfireColumnTypeValues.DateNote, StringComparison.Ordinal))
                {
                    var cell = observationRow.Cells[spotfireColumn];
                    if (cell.IsNull)
                    {
                        Logger.Debug($"Skipping null values8 {spotfireColumn}, {spotfireColumnType}");
                    }
                    else
                    {
                        // Dates are passed as the cell's default representation object rather than
                        // converted to a specific type.
                        var value = cell.AsRepresentation();
                        Logger.Debug($"Using values8 {spotfireColumn}, {spotfireColumnType}: {value}");

                        columnData.Value = value;
                        columnValueSetter(columnData);
                    }
                }
                else if (string.Equals(spotfireColumnType, SpotfireColumnTypeValues.BarId, StringComparison.Ordinal))
                {
                    var cell = observationRow.Cells[spotfireColumn];
                    if (cell.IsNull)
                    {
                        Logger.Debug($"Skipping null values9 {spotfireColumn}, {spotfireColumnType}");
                    }
                    else
                    {
                        var value = cell.AsAtomic<string>();
                        Logger.Debug($"Using values9 {spotfireColumn}, {spotfireColumnType}: {value}");

                        columnData.Value = value;
                        columnValueSetter(columnData);
                    }
                }
            }

            return ColumnSetter;
        }

        /// <summary>
        /// Sets clipboard data based on CSV values as per request parameter.
        /// </summary>
        /// <remarks>This code does not run on its own thread.  Use LongOperationDialog.Run if long runs are possible.</remarks>
        /// <param name="app">Analysis Application containing document to be acted upon. </param>
        /// <param name="request">Clipboard request object.</param>
        public static bool SetClipboardData(AnalysisApplication app, ClipboardRequest request)
        {
            SetClipboardData(request);

            return true;
        }

        /// <summary>
        /// Creates LiveReports based on information in request object
        /// </summary>
        /// <remarks>This code does not run on its own thread.  Use LongOperationDialog.Run if long runs are possible.</remarks>
        /// <param name="app">Analysis Application containing document to be acted upon. </param>
        /// <param name="request">PushWorkspaceToSpacePlate request object.</param>
        /// <param name="reports">LiveDesign report contained in space plate.  See CreatePageRequest.Reports property.</param>
        public static bool PushWorkspaceToLiveDesignAsReports(AnalysisApplication app, PushWorkspaceToLiveDesignAsReportsRequest request, IEnumerable<CreateReportRequest> reports)
        {
            var model = LiveDesignModel.GetInstance(SeltezoUtilities.LoadJson(app));
            var projectId = request.ProjectId;
            var projectName = request.TargetProjectDisplayName;

            if (!string.IsNullOrEmpty(request.Password))
            {
                if (!Login(app, model, request.Password, out _))
                    return false;
            }
            else if (!string.IsNullOrEmpty(request.ApiToken))
            {
                if (!Login(app, model, request.Password, request.ApiToken, out _))
                    return false;
            }
            else
            {
                if (!Login(app, model, out _))
                    return false;
            }

            var workerTask = Task.Run(async () =>
            {

                // For reports, only freeform picklists are extended. String and integer values are
                // left as-is, unlike in the tag export.
                void ColumnValueSetter(LiveDesignColumnData columnData)
                {
                    switch (columnData.Column.ValueType)
                    {
                        case ColumnDataType.FreeformPicklist:
                            var freeformColumn = (FreeformColumnInfo)columnData.Column;

                            // Add value to freeform picklist if it's not already contained in the list                     
                            if (columnData.Value != default(object))
                            {
                                var tagValue = columnData.Value.ToString();

                                if (freeformColumn.Picklist == null)
                                    freeformColumn.Picklist = new FreeformColumnPicklist();

                                if (freeformColumn.Picklist.Values.All(v => (v.Value != tagValue)))
                                {
                                    var value = new FreeformColumnPicklistValue() { Value = tagValue };
                                    var newValues = freeformColumn.Picklist.Values.Append(value);
                                    freeformColumn.Picklist.Values = newValues.ToArray();
                                }
                            }
                            break;
                        case ColumnDataType.String:
                            break;
                        case ColumnDataType.Integer:
                            break;
                        default:
                            throw new InvalidOperationException($"Unexpected column type '{columnData.Column.ValueType}'.");
                    }
                }

                List<ColumnFolderNode> ColumnFolderGetter()
                {
                    LongOperationDialog.Run(app, $"{LiveDesignConnectorTitle}: Retrieving Live Tags...", false, delegate ()
                    {
                        var rfcTask = Task.Factory.StartNew(async () => await model.ColumnService.GetIndexedColumnFoldersAsync(), TaskCreationOptions.LongRunning).Unwrap();
                        rfcTask.WaitAndUnwrapException();
                        SeltezoUtilities.SaveJson(app, model);
                    }, (task) =>
                    {
                        if (task.IsFaulted && task.Exception != null)
                        {
                            app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle,
                                "An error occurred when retrieving LiveDesign columns", task.Exception.ToString());
                        }
                    }, "Error", "LiveDesign Connector", TaskCreationOptions.None);
                    return model.ColumnDatabase.GetFolders().ToList();
                }

                Logger.Debug("Creating a new LiveDesign project.");
                // Edit assigns projectId through its out parameter, replacing the id that came
                // with the request. All later calls use the edited project's id.
                var editProjectResult = LiveDesignProject.Edit(app, model, data =>
                {
                    data.Name = projectName;
                    data.AutomatedProjectIdentifier = request.LiveDesignAutomatedProjectId;
                }, out projectId);
                Logger.Debug($"New project id is {projectId}, result is {editProjectResult}");

                await model.ProjectService.ApplyProjectColumnsAsync(projectId,
                    ColumnValueSetter, ColumnFolderGetter, app.Logger(), request.ColumnsToIncludeInProject);

                // Reports are added into the project's report folder, which is ensured to exist
                // first. The returned object ids are later passed with the files saved to the
                // library.
                var webReportFolder = await model.ProjectService.EnsureReportFolderAsync(projectId);
                var createdReportObjectIds = await model.ProjectService.AddObsoleteLiveReportsAsync(projectId,
                    webReportFolder.Index, reports);
                SeltezoUtilities.SaveJson(app, model);
                var spotfireLibrary = LibraryManager.GetCustomLibrary(app);
                // Is the spotfire library null?  if so, allocate the folders for it.
                if (spotfireLibrary == null)
                {
                    LibraryManager.CreateSpotfireFolder(app, "/LiveReport Scripts");
                    spotfireLibrary = LibraryManager.GetCustomLibrary(app);
                }
                // A connection id is passed only for the remote-connection loading method;
                // otherwise null.
                await spotfireLibrary.SaveFilesToLibraryAsync(app, projectId, reports, request.LoadingMethod == LiveDesignProject.LoadingMethod.RemoteConnection ? request.LiveDesignProjectConnectionId : null, createdReportObjectIds);

                if (app.Document != null)
                {
                    spotfireLibrary.AddProjectNamesAndLinkToDocument(app, projectName);
                }

                // ////////////// Hack to make sure files get saved ////////////////
                spotfireLibrary.GetProjectLibrary(model.Project.Name)?.Save();
                await app.Document.SaveAsync(true);
            });

            if (!LongOperationDialog.RunToWaiter(app, $"{LiveDesignConnectorTitle}: Synchronizing Columns with Projects in LiveDesign...", NotificationLevel.Error, "LiveDesign Connector", Logger, workerTask))
                return false;

            return true;
        }

        public static bool SelectSpotfireFolder(AnalysisApplication app, string selectedLiveProject, string selectedFolder, string spotfireName, SubFolderCreationPreference useSubFolders, out string selectedPath)
        {
            var model = LiveDesignModel.GetInstance(SeltezoUtilities.LoadJson(app));

            model.FormsState.SpotfireFoldersFolded = false;
            var newFolderPath = new List<SpotfireFolder>();
            // If the user specifies empty strings, he's effectively reset the folder selection back to the original value.
            model.FormsState.SpotfireFolderPath = string.IsNullOrEmpty(selectedFolder)
                ? new List<SpotfireFolder>() : selectedFolder.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(s =>
                {
                    var folder = new SpotfireFolder
                    {
                        Name = s,
                        FolderType = SpotfireFolder.SpotfireFolderType.Folder,
                        Path = ConstructPath(newFolderPath, s, SpotfireFolder.SpotfireFolderType.Folder)
                    };
                    newFolderPath.Add(folder);
                    return folder;
                }).ToList();
            model.FormsState.ExportTabForCompound = model.FormsState.ExportTabDefaultForCompound;
            model.FormsState.CustomFields = true;
            model.FormsState.LiveProject = selectedLiveProject;
            model.FormsState.CustomerNumber = spotfireName;
            model.FormsState.LiveDesignProjectExportTab = LiveTagExportTab.Experiment;

            // Subfolders for the LiveReport and its working folder are appended to the path only
            // when the caller asked for subfolders at export time.
            if (useSubFolders == SubFolderCreationPreference.CreateSubFoldersWhenExporting)
                model.FormsState.PathUpdated(app, new[] { SpotfireFolder.SpotfireFolderType.LiveReport, SpotfireFolder.SpotfireFolderType.LiveReportWorkingFolder });

            // selectedPath reflects the state before the dialog opens, so changes the user makes
            // in the form are not returned through it.
            selectedPath = model.FormsState.SelectedSpotfireFolderPathString;

            return new SpotfireFolderSelectionForm(app, model,
                (useSubFolders == SubFolderCreationPreference.CreateSubFoldersWhenExporting)
            ).ShowDialog();
        }
#endif
    }
}
