using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Search;
using Seltezo.LiveDesign.Client.LiveReportDetails;
using log4net;
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.Utils;
using System.Web;

namespace Seltezo.LiveDesign.Client
{
    public partial class LiveDesignModel
    {
        /// <summary>
        /// Gets the values of the specified Freeform Column
        /// </summary>
        /// <param name="columnId">The id of the Freeform Column</param>
        /// <param name="projectId">The id of the project</param>
        /// <param name="liveReportId">The id of the Live Report</param>
        /// <param name="liveDesignUrl">Url of Live design</param>
        /// <param name="login">Login used for the connection</param>
        /// <param name="password">Password of the login used for the connection</param>
        /// <param name="jSessionId">The jsession id used for the connection</param>
        /// <param name="apiToken">The api token used for the connection</param>
        /// <param name="timeOutInMs">The timeout of the calls to Live Design</param>
        /// <param name="cancellationToken">Used to cancel the operations</param>
        /// <returns>A collection of Observation</returns>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task<List<Observation>> GetFreeformColumnValuesForLiveReport(int columnId, int projectId, int liveReportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            // The timeout source comes from the client setup above and is disposed in the finally
            // block, so every exit path releases it, including a cancellation or a failed request.
            try
            {
                // Row values and column metadata are fetched separately, and both are bounded by
                // the same timeout token. Passing that token as the cancellation token makes the
                // outer deadline apply to the nested calls as well.
                LiveReportResult currentLiveReport = await GetLiveReportResult(liveReportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                List<Observation> values = new List<Observation>();
                // The id column supplies the entity id for each observation. Its key is used as a
                // string because result rows are keyed by column id text.
                KeyValuePair<int, LiveDesignColumnMetaData> idColumn = await GetIdColumnForLiveReport(liveReportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                foreach (LiveReportResultRow row in currentLiveReport.Values)
                {
                    // Rows that carry no entry for the requested column are skipped, so the result
                    // can hold fewer observations than the report has rows, and it is empty when
                    // no row has the column.
                    if (row.TryGetValue(columnId.ToString(), out LiveReportResultColumn rowValue))
                    {
                        // The entity id uses First, which throws when a row's id column holds no
                        // values. The observed value uses FirstOrDefault, so an empty cell gives a
                        // null Value rather than an exception.
                        Observation observation = new Observation
                        {
                            ProjectId = projectId.ToString(),
                            LiveReportId = liveReportId.ToString(),
                            EntityId = row[idColumn.Key.ToString()].Values.First(),
                            Value = rowValue.Values.FirstOrDefault(),
                            AddableColumnId = columnId.ToString()
                        };
                        values.Add(observation);
                    }
                }

                return values;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Gets the freeform columns for the specified Live report.
        /// </summary>
        /// <param name="projectId">The project Id</param>
        /// <param name="liveReportId">The Live Report id</param>
        /// <param name="liveDesignUrl">Live Design Url</param>
        /// <param name="login">Login used for the connection</param>
        /// <param name="password">Password of the login used for the connection</param>
        /// <param name="jSessionId">The jsession id used for the connection</param>
        /// <param name="apiToken">The api token used for the connection</param>
        /// <param name="timeOutInMs">The timeout of the calls to Live Design</param>
        /// <param name="cancellationToken">Used to cancel the operations</param>
        /// <returns>A collection of FreeformColumn</returns>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task<List<FreeformColumn>> GetFreeformColumnsForLiveReport(int projectId, int liveReportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // Freeform columns are recognised from the report metadata's column type, not from
                // the descriptors.
                LiveReport liveReport = await GetLiveReportMetadata(liveReportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                List<FreeformColumn> freeFormColumns = new List<FreeformColumn>();
                foreach (var columnMetaData in liveReport.Metadata.Columns)
                {
                    // Each matching column is fetched one at a time, awaited in order, so the
                    // result keeps the metadata's column order. A report with no freeform columns
                    // gives an empty list.
                    if (columnMetaData.Value.ColumnType == AddableColumnType.Freeform)
                    {
                        freeFormColumns.Add(await GetFreeformColumn(columnMetaData.Key, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false));
                    }
                }

                return freeFormColumns;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Gets the descriptors of the columns for the specified Live Report.
        /// </summary>
        /// <param name="liveReportId">The id of the Live Report</param>
        /// <param name="liveDesignUrl">Url of Live design</param>
        /// <param name="login">Login used for the connection</param>
        /// <param name="password">Password of the login used for the connection</param>
        /// <param name="jSessionId">The jsession id used for the connection</param>
        /// <param name="apiToken">The api token used for the connection</param>
        /// <param name="timeOutInMs">The timeout of the calls to Live Design</param>
        /// <param name="cancellationToken">Used to cancel the operations</param>
        /// <returns>A collection of LiveDesignColumnDescriptor</returns>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task<List<LiveDesignColumnDescriptor>> GetLiveReportColumnDescriptors(int liveReportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                ColumnDescriptorsSearchRequest request = new ColumnDescriptorsSearchRequest()
                {
                    ColumnDescriptorSearchQuery = new ColumnDescriptorsSearchQuery { LiveReportId = liveReportId.ToString() }
                };

                // The _dc query value is the current Unix time in milliseconds, so no two calls
                // share the same URL.
                string columnDescriptorsUrl = $"{liveDesignUrl}/livedesign/api/column_descriptors/search?_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}";
                var response = await LiveDesignHttpClient.PostAsync(columnDescriptorsUrl, new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                // This throws on a non-success status before the body is read, so the
                // deserialisation below only ever sees a success response.
                await response.EnsureSuccessStatusCodeAndGetErrorContent($"Error while getting column descriptors for live report {liveReportId} from LiveDesign server {liveDesignUrl}").ConfigureAwait(false);

                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                ColumnDescriptorsSearchResponse columnDescriptorsSearchResponse = JsonConvert.DeserializeObject<ColumnDescriptorsSearchResponse>(content);
                return columnDescriptorsSearchResponse.Results;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Hides the specified column
        /// </summary>
        /// <param name="liveReportId">The id of the Live Report</param>
        /// <param name="addableColumnId">The column id</param>
        /// <param name="liveDesignUrl">Url of Live design</param>
        /// <param name="login">Login used for the connection</param>
        /// <param name="password">Password of the login used for the connection</param>
        /// <param name="jSessionId">The jsession id used for the connection</param>
        /// <param name="apiToken">The api token used for the connection</param>
        /// <param name="timeOutInMs">The timeout of the calls to Live Design</param>
        /// <param name="cancellationToken">Used to cancel the operations</param>
        /// <returns>The LiveDesign Column Descriptor on success, null otherwise</returns>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task<LiveDesignColumnDescriptor> HideColumn(int liveReportId, int addableColumnId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // The current descriptor is read back first, so the PUT sends the server's full
                // descriptor with only the Hidden flag changed.
                List<LiveDesignColumnDescriptor> columnDescriptors = await GetLiveReportColumnDescriptors(liveReportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                LiveDesignColumnDescriptor columnDescriptor = columnDescriptors.FirstOrDefault(cd => cd.AddableColumnId == addableColumnId.ToString());
                // The update is sent only when the column is currently visible. An unknown column
                // id returns null, and a column that is already hidden comes back unchanged
                // without a PUT.
                if (columnDescriptor != null && !columnDescriptor.Hidden)
                {
                    columnDescriptor.Hidden = true;
                    return await UpdateLiveDesignColumnDescriptor(columnDescriptor, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                }
                return columnDescriptor;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Shows the specified column
        /// </summary>
        /// <param name="liveReportId">The id of the Live Report</param>
        /// <param name="addableColumnId">The column id</param>
        /// <param name="liveDesignUrl">Url of Live design</param>
        /// <param name="login">Login used for the connection</param>
        /// <param name="password">Password of the login used for the connection</param>
        /// <param name="jSessionId">The jsession id used for the connection</param>
        /// <param name="apiToken">The api token used for the connection</param>
        /// <param name="timeOutInMs">The timeout of the calls to Live Design</param>
        /// <param name="cancellationToken">Used to cancel the operations</param>
        /// <returns>The LiveDesign Column Descriptor on success, null otherwise</returns>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task<LiveDesignColumnDescriptor> ShowColumn(int liveReportId, int addableColumnId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // The current descriptor is read first, so the PUT carries the server's full
                // descriptor with only Hidden flipped.
                List<LiveDesignColumnDescriptor> columnDescriptors = await GetLiveReportColumnDescriptors(liveReportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                LiveDesignColumnDescriptor columnDescriptor = columnDescriptors.FirstOrDefault(cd => cd.AddableColumnId == addableColumnId.ToString());
                // The update is sent only when the column is currently hidden. An unknown column
                // id returns null, and a column that is already visible comes back as read, with
                // no request.
                if (columnDescriptor != null && columnDescriptor.Hidden)
                {
                    columnDescriptor.Hidden = false;
                    return await UpdateLiveDesignColumnDescriptor(columnDescriptor, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                }
                return columnDescriptor;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Update a LiveDesign Column Descriptor
        /// </summary>
        /// <param name="columnToUpdate"></param>
        /// <param name="liveDesignUrl">Url of Live design</param>
        /// <param name="login">Login used for the connection</param>
        /// <param name="password">Password of the login used for the connection</param>
        /// <param name="jSessionId">The jsession id used for the connection</param>
        /// <param name="apiToken">The api token used for the connection</param>
        /// <param name="timeOutInMs">The timeout of the calls to Live Design</param>
        /// <param name="cancellationToken">Used to cancel the operations</param>
        /// <returns>The updated LiveDesign Column Descriptor on success, null otherwise</returns>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task<LiveDesignColumnDescriptor> UpdateLiveDesignColumnDescriptor(LiveDesignColumnDescriptor columnToUpdate, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // The descriptor's own Id selects the resource, not its addable column id.
                string columnDescriptorUrl = $"{liveDesignUrl}/livedesign/api/column_descriptors/{columnToUpdate.Id}";
                var response = await LiveDesignHttpClient.PutAsync(columnDescriptorUrl, new StringContent(JsonConvert.SerializeObject(columnToUpdate), Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                await response.EnsureSuccessStatusCodeAndGetErrorContent($"Error while updating column descriptor {columnToUpdate.Id} from LiveDesign server {liveDesignUrl}").ConfigureAwait(false);
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The server's reply is returned rather than the object that was sent, so the
                // caller sees any fields the server changed.
                return JsonConvert.DeserializeObject<LiveDesignColumnDescriptor>(content);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Gets the exported column name of the specified column.
        /// </summary>
        /// <param name="columnId">The id of the column</param>
        /// <param name="reportId">The Live Report id</param>
        /// <param name="liveDesignUrl">Live Design Url</param>
        /// <param name="login">Login used for the connection</param>
        /// <param name="password">Password of the login used for the connection</param>
        /// <param name="jSessionId">The jsession id used for the connection</param>
        /// <param name="apiToken">The api token used for the connection</param>
        /// <param name="timeOutInMs">The timeout of the calls to Live Design</param>
        /// <param name="cancellationToken">Used to cancel the operations</param>
        /// <returns>The exported column name</returns>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task<string> GetExportedColumnName(int columnId, int reportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // When the report has no such column, FirstOrDefault on the dictionary yields a
                // default pair whose Value is null. The overload below then throws
                // ArgumentNullException.
                LiveDesignColumnMetaData columnMetaData = (await GetLiveReportMetadata(reportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false)).Metadata.Columns.FirstOrDefault(c => c.Key == columnId).Value;
                return await GetExportedColumnName(columnId, columnMetaData, reportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Gets the exported column name of the specified column.
        /// </summary>
        /// <param name="columnId">The id of the column</param>
        /// <param name="columnMetaData">The metadata of the column</param>
        /// <param name="reportId">The Live Report id</param>
        /// <param name="liveDesignUrl">Live Design Url</param>
        /// <param name="login">Login used for the connection</param>
        /// <param name="password">Password of the login used for the connection</param>
        /// <param name="jSessionId">The jsession id used for the connection</param>
        /// <param name="apiToken">The api token used for the connection</param>
        /// <param name="timeOutInMs">The timeout of the calls to Live Design</param>
        /// <param name="cancellationToken">Used to cancel the operations</param>
        /// <returns>The exported column name</returns>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task<string> GetExportedColumnName(int columnId, LiveDesignColumnMetaData columnMetaData, int reportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The argument is checked before the client is set up, so a null metadata fails
            // without any network activity.
            if (columnMetaData == null)
            {
                throw new ArgumentNullException(nameof(columnMetaData));
            }
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                List<LiveDesignColumnDescriptor> columnDescriptors = await GetLiveReportColumnDescriptors(reportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                // When no descriptor matches the column id, null is passed on and the synchronous
                // overload throws ArgumentNullException.
                LiveDesignColumnDescriptor columnDescriptor = columnDescriptors.FirstOrDefault(cd => cd.AddableColumnId == columnId.ToString());
                return GetExportedColumnName(columnMetaData, columnDescriptor);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Gets the exported column name using the specified column meta datz and the descriptor.
        /// </summary>
        /// <param name="columnMetaData">Column metadata.</param>
        /// <param name="columnDescriptor">Column descriptor.</param>
        /// <returns>The exported column name</returns>
        public virtual string GetExportedColumnName(LiveDesignColumnMetaData columnMetaData, LiveDesignColumnDescriptor columnDescriptor)
        {
            if (columnMetaData == null)
            {
                throw new ArgumentNullException(nameof(columnMetaData));
            }
            if (columnDescriptor == null)
            {
                throw new ArgumentNullException(nameof(columnDescriptor));
            }
            // The name is built in a fixed order: display name, then units in brackets, then the
            // Limited marker. For example, "IC50" with units "nM" on an AssayLimited column gives
            // "IC50 [nM] (Limited)".
            string columnName = columnDescriptor.DisplayName;

            // Units that are null, empty or whitespace add nothing, so the name does not end with
            // empty brackets.
            if (!string.IsNullOrWhiteSpace(columnMetaData.Units))
            {
                columnName += " [" + columnMetaData.Units + "]";
            }

            // Both limited assay types get the same suffix. Every other column type gets none.
            if (columnMetaData.ColumnType == AddableColumnType.AssayLimited ||
                columnMetaData.ColumnType == AddableColumnType.AssayLimitedDoNotAggregate)
            {
                columnName += " (Limited)";
            }

            return columnName;
        }

        /// <summary>
        /// Gets Live Design column folder nodes
        /// </summary>
        /// <param name="request">The request</param>
        /// <param name="liveDesignServerUrl">The Live Design Url</param>
        /// <param name="projectId">The Live Design project Id</param>
        /// <param name="login">Live Design user name</param>
        /// <param name="password">LiveDesign password</param>
        /// <param name="jSessionId">Optional jSessionId. If not provided, login and password will be used to connect</param>
        /// <param name="apiToken">Optional API Token. If not provided, login and password will be used to connect</param>
        /// <param name="recursive">Perform a recursive search</param>
        /// <param name="timeOutInMs">The request timeout</param>
        /// <param name="cancellationToken">Used to cancel the LiveDesign requests</param>
        /// <returns>ColumnFolderNodeSearchResponse</returns>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task<ColumnFolderNodeSearchResponse> GetColumnFolderNodes(ColumnFolderNodeSearchRequest request, string liveDesignServerUrl, int projectId, string login, string password, string jSessionId, string apiToken, bool recursive = false, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // An empty response is created up front, because failures other than cancellation are
            // logged and then this object is returned. Callers can therefore get empty or partial
            // results instead of an exception.
            ColumnFolderNodeSearchResponse response = new ColumnFolderNodeSearchResponse();
            // This is declared outside the try so the exception filters below can tell a timeout
            // apart from a caller cancellation.
            CancellationToken timeoutToken = default(CancellationToken);
            try
            {
                CancellationTokenSource timeoutCts;
                (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
                try
                {
                    string columnFolderUrl = SanitizeLiveDesignServerUrl(liveDesignServerUrl) + "/livedesign/api/column_folder";
                    // Each page asks for up to 500 nodes. The _dc value is the current Unix time
                    // in milliseconds, which keeps successive URLs distinct.
                    string url = $"search?_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}" + "&size=500";
                    // From 2024.3 onward the server is queried on the v2 path. Older servers use
                    // the plain search path.
                    UriBuilder uriBuilder = new UriBuilder(Is2024_3VersionOrGreater() ? $"{columnFolderUrl}/v2/{url}" : $"{columnFolderUrl}/{url}");
                    NameValueCollection parsedQueryString = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
                    parsedQueryString["project_id"] = projectId.ToString();
                    // The start offset of 0 is added only for the first page. Later pages carry
                    // their position in the request body's NextStartNodeId instead.
                    if (string.IsNullOrWhiteSpace(request.NextStartNodeId))
                    {
                        parsedQueryString["start"] = "0";
                    }
                    uriBuilder.Query = parsedQueryString.ToString();
                    var requestContent = JsonConvert.SerializeObject(request);

                    HttpResponseMessage getColumnFolderNodesResponse = await LiveDesignHttpClient.PostAsync(uriBuilder.Uri, new StringContent(requestContent, Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                    await getColumnFolderNodesResponse.EnsureSuccessStatusCodeAndGetErrorContent($"Error while getting the Column folder for specified request\n    {requestContent}").ConfigureAwait(false);
                    string json = await getColumnFolderNodesResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    response = JsonConvert.DeserializeObject<ColumnFolderNodeSearchResponse>(json);

                    // Each follow-up call pages through to the end on its own before it returns,
                    // so its NextStartNodeId is normally empty and this loop finishes after one
                    // pass. Results are appended in page order.
                    while (!string.IsNullOrWhiteSpace(response.NextStartNodeId))
                    {
                        // The request is cloned so the caller's request object keeps its original
                        // paging and parent fields.
                        ColumnFolderNodeSearchRequest followingRequest = request.Clone();
                        followingRequest.NextStartNodeId = response.NextStartNodeId;
                        // Each follow-up page receives the caller's token and the full timeout, so
                        // it starts its own deadline instead of sharing the time left on this one.
                        var followingResponse = await GetColumnFolderNodes(followingRequest, liveDesignServerUrl, projectId, login, password, jSessionId, apiToken, false, timeOutInMs, cancellationToken).ConfigureAwait(false);
                        response.Results.AddRange(followingResponse.Results);
                        response.NextStartNodeId = followingResponse.NextStartNodeId;
                    }

                    // The recursion visits only inner nodes. Each child query keeps the original
                    // filters, sets ParentId to that node, and is itself recursive, so the whole
                    // subtree ends up in Children.
                    if (recursive)
                    {
                        foreach (ColumnFolderNode node in response.Results)
                        {
                            if (node.ColumnFolderNodeType == ColumnFolderNodeType.Inner)
                            {
                                ColumnFolderNodeSearchRequest innerRequest = request.Clone();
                                innerRequest.ParentId = node.Id;
                                // Child queries receive this call's timeout token as their
                                // cancellation token and use the default timeout. The outer
                                // deadline therefore bounds the whole subtree walk.
                                ColumnFolderNodeSearchResponse innerResponse = await GetColumnFolderNodes(innerRequest, liveDesignServerUrl, projectId, login, password, jSessionId, apiToken, true, cancellationToken: timeoutToken).ConfigureAwait(false);
                                node.Children.AddRange(innerResponse.Results);
                            }
                        }
                    }
                }
                finally
                {
                    timeoutCts?.Dispose();
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                Logger.Info("Operation cancelled by caller");
                throw;
            }
            catch (OperationCanceledException) when (timeoutToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while getting the Column folder for specified request", ex);
            }

            return response;
        }

        /// <summary>Adds the specified column to the given Live Report</summary>
        /// <param name="reportId">Report to add the column to</param>
        /// <param name="columnToAdd">Column Addable Column Id.</param>
        /// <param name="liveDesignUrl">The Live Design Url</param>
        /// <param name="login">Live Design user identifier</param>
        /// <param name="password">Live Design user password</param>
        /// <param name="jSessionId">Optional <c>JSessionId</c>, if present, no login and password are needed</param>
        /// <param name="apiToken">Optional <c>ApiToken</c>, if present, no login and password are needed</param>
        /// <param name="timeOutInMs">Timeout for the REST call, in milliseconds</param>
        /// <param name="cancellationToken">Used to cancel the wait task</param>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task AddColumnToLiveReport(int reportId, int columnToAdd, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                (CancellationToken timeOutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
                try
                {
                    string addColumnUrl = $"{liveDesignUrl}/livedesign/api/live_reports/{reportId}/patch";
                    AddColumnRequest request = new AddColumnRequest();
                    request.AddColumnId(columnToAdd);
                    // The patch endpoint expects a JSON array of operations, so the single request
                    // is wrapped in a list.
                    string payload = JsonConvert.SerializeObject(new List<AddColumnRequest> { request });
                    await (await LiveDesignHttpClient.PutAsync(addColumnUrl, new StringContent(payload, Encoding.UTF8, ApplicationJsonMediaTypeName), timeOutToken).ConfigureAwait(false)).EnsureSuccessStatusCodeAndGetErrorContent($"Error while trying to add column {columnToAdd} to report {reportId}").ConfigureAwait(false);
                    // A success status means the server accepted the patch, not that the column is
                    // already present. The state is checked by polling below.
                    timeOutToken.ThrowIfCancellationRequested();
                    // The method waits once before the first read, giving the server time to apply
                    // the change.
                    await Task.Delay(ManageColumnPollIntervalInMs, timeOutToken).ConfigureAwait(false);
                    LiveReport metadata = await GetLiveReportMetadata(reportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeOutToken).ConfigureAwait(false);
                    int attempt = 0;
                    // Polling continues until the column id shows up among the report's metadata
                    // columns. Each pass re-checks the timeout, reads again and then waits, so the
                    // limit is reached after the last wait.
                    while (!metadata.Metadata.Columns.ContainsKey(columnToAdd))
                    {
                        timeOutToken.ThrowIfCancellationRequested();
                        metadata = await GetLiveReportMetadata(reportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeOutToken).ConfigureAwait(false);
                        await Task.Delay(ManageColumnPollIntervalInMs, timeOutToken).ConfigureAwait(false);
                        // The attempt count bounds the loop even when the timeout is long. The
                        // seconds shown in the message are derived from the constants. For
                        // example, 10 attempts at 1000 ms divided by 1000 gives 10s.
                        if (++attempt >= MaxPollingAttempts)
                            throw new TimeoutException($"Column {columnToAdd} not visible in report {reportId} after {MaxPollingAttempts} polling attempts ({MaxPollingAttempts * ManageColumnPollIntervalInMs / DefaultPollingIntervalMs}s).");
                    }
                }
                finally
                {
                    timeoutCts?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while trying to add column", ex);
                throw;
            }
        }

        /// <summary>Removes the specified column from the given Live Report</summary>
        /// <param name="reportId">Report to remove the column from</param>
        /// <param name="columnToRemove">Addable Column ID of the column to remove</param>
        /// <param name="liveDesignUrl">The Live Design Url</param>
        /// <param name="login">Live Design user identifier</param>
        /// <param name="password">Live Design user password</param>
        /// <param name="jSessionId">Optional <c>JSessionId</c>, if present, no login and password are needed</param>
        /// <param name="apiToken">Optional <c>ApiToken</c>, if present, no login and password are needed</param>
        /// <param name="timeOutInMs">Timeout for the REST call, in milliseconds</param>
        /// <param name="cancellationToken">Used to cancel the wait task</param>
        /// <exception cref="OperationCanceledException">Task is cancelled by the user</exception>
        /// <exception cref="TaskCanceledException">Task is cancelled because of timeout</exception>
        public virtual async Task RemoveColumnFromLiveReport(int reportId, int columnToRemove, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                (CancellationToken timeOutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
                try
                {
                    string removeColumnUrl = $"{liveDesignUrl}/livedesign/api/live_reports/{reportId}/patch";
                    RemoveColumnRequest request = new RemoveColumnRequest();
                    request.AddColumnId(columnToRemove);
                    // The patch endpoint expects a JSON array of operations, so the single request
                    // is wrapped in a list.
                    string payload = JsonConvert.SerializeObject(new List<RemoveColumnRequest> { request });

                    await (await LiveDesignHttpClient.PutAsync(removeColumnUrl, new StringContent(payload, Encoding.UTF8, ApplicationJsonMediaTypeName), timeOutToken).ConfigureAwait(false)).EnsureSuccessStatusCodeAndGetErrorContent($"Error while trying to remove column {columnToRemove} from report {reportId}").ConfigureAwait(false);
                    // The server accepting the patch does not mean the column is gone yet. Removal
                    // is confirmed by polling below.
                    timeOutToken.ThrowIfCancellationRequested();
                    // The method waits once before the first read so the server can apply the
                    // removal.
                    await Task.Delay(ManageColumnPollIntervalInMs, timeOutToken).ConfigureAwait(false);
                    LiveReport metadata = await GetLiveReportMetadata(reportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeOutToken).ConfigureAwait(false);
                    int attempt = 0;
                    // Polling continues until the column id is no longer among the metadata
                    // columns. A column that was never in the report ends the wait straight away.
                    while (metadata.Metadata.Columns.ContainsKey(columnToRemove))
                    {
                        timeOutToken.ThrowIfCancellationRequested();
                        metadata = await GetLiveReportMetadata(reportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeOutToken).ConfigureAwait(false);
                        await Task.Delay(ManageColumnPollIntervalInMs, timeOutToken).ConfigureAwait(false);
                        // This caps the number of polls no matter how long the timeout is. The
                        // seconds in the message come from the constants, in the same way as for
                        // adding a column.
                        if (++attempt >= MaxPollingAttempts)
                            throw new TimeoutException($"Column {columnToRemove} still present in report {reportId} after {MaxPollingAttempts} polling attempts ({MaxPollingAttempts * ManageColumnPollIntervalInMs / DefaultPollingIntervalMs}s).");
                    }
                }
                finally
                {
                    timeoutCts?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while trying to remove column", ex);
                throw;
            }
        }
    }
}
