/*
 * Creates, reads and fills LiveDesign freeform columns over the server's REST API, and looks up a
 * report's ID column and a column's computational model. Each public method first calls
 * InitializeClientAndGetTimeoutToken to get a token bounded by timeOutInMs plus its source, uses
 * that token for its own HTTP calls, and disposes the source in a finally block. Creating a column
 * posts it, attaches it to its LiveReport and then re-reads it by id. Setting values sends them in
 * batches, falling back to the legacy batch endpoint when the async one answers 404. It then
 * refreshes the report and polls the column until the pushed values are visible or the attempts
 * run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.LiveDesign.Client.Utils;
using log4net;
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;
using Seltezo.LiveDesign.Client.ComputationalModels;
using Seltezo.LiveDesign.Client.ComputationalModels.Search;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.Search;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Search;

namespace Seltezo.LiveDesign.Client
{

    public partial class LiveDesignModel
    {
        /// <summary>
        /// Returns the column as the server holds it after the write, re-read by id, rather than
        /// the object it was given or the write's response body.
        /// </summary>
        public virtual async Task<FreeformColumn> CreateOrUpdateFreeformColumn(
            FreeformColumn columnToCreateOrUpdate,
            string liveDesignUrl,
            string login,
            string password,
            string jSessionId,
            string apiToken,
            int timeoutInMs = 360000,
            CancellationToken cancellationToken = default)
        {
            var (timeOutToken, timeoutCts) =
                await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken)
                    .ConfigureAwait(false);

            try
            {
                // Both URLs are built up front although only one is used; when the column does not
                // exist yet its Id may be unset, but urlUpdate is then never requested.
                var urlCreate = liveDesignUrl + "/livedesign/api/freeform_columns";
                var urlUpdate = liveDesignUrl + "/livedesign/api/freeform_columns/" + columnToCreateOrUpdate.Id;

                var content =
                    new StringContent(
                        SerializeFreeformColumnForServer(columnToCreateOrUpdate),
                        Encoding.UTF8,
                        ApplicationJsonMediaTypeName);

                // Exists selects the verb: an existing column is replaced with PUT at its own URL,
                // and a new one is created with POST on the collection URL.
                var response = columnToCreateOrUpdate.Exists
                    ? await LiveDesignHttpClient.PutAsync(urlUpdate, content, timeOutToken).ConfigureAwait(false)
                    : await LiveDesignHttpClient.PostAsync(urlCreate, content, timeOutToken).ConfigureAwait(false);

                // Throws for any non-success status before the body is read, so a failed write
                // never reaches deserialization or the report attachment below.
                await response.EnsureSuccessStatusCodeAndGetErrorContent(
                    "Error while creating or updating freeform column " + columnToCreateOrUpdate.Name).ConfigureAwait(false);

                var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The deserialized response is used only for its Id, which for a new column is the
                // server-assigned one needed by the next two calls.
                var createdOrUpdatedColumn = JsonConvert.DeserializeObject<FreeformColumn>(resultContent);

                // Only a newly created column is attached to its LiveReport. LiveReportId and the
                // new Id must be numeric strings, or int.Parse throws FormatException after the
                // column already exists on the server.
                if (!columnToCreateOrUpdate.Exists)
                {
                    await AddColumnToLiveReport(
                        int.Parse(columnToCreateOrUpdate.LiveReportId),
                        int.Parse(createdOrUpdatedColumn.Id),
                        liveDesignUrl,
                        login,
                        password,
                        jSessionId,
                        apiToken,
                        timeoutInMs,
                        timeOutToken)
                        .ConfigureAwait(false);
                }

                // The re-read gets the caller's cancellationToken rather than timeOutToken, so
                // GetFreeformColumn sets up its own timeout window of timeoutInMs for this last
                // request.
                return await GetFreeformColumn(
                        int.Parse(createdOrUpdatedColumn.Id),
                        liveDesignUrl,
                        login,
                        password,
                        jSessionId,
                        apiToken,
                        timeoutInMs,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
            finally
            {
                // The helper may return no token source, hence the null-conditional; disposing it
                // in finally releases its timer whether the request succeeded, failed or was
                // cancelled.
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Formats the numeric report id as a plain decimal string, for example 42 as "42", and
        /// defers to the string overload.
        /// </summary>
        public virtual async Task<KeyValuePair<int, LiveDesignColumnMetaData>> GetIdColumnForLiveReport(int reportId,
            string liveDesignUrl, string login, string password, string jSessionId, string apiToken,
            int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            var reportIdStr = $"{reportId}";

            return await GetIdColumnForLiveReport(reportIdStr, liveDesignUrl, login, password, jSessionId, apiToken,
                    timeOutInMs, cancellationToken)
                .ConfigureAwait(false);
        }


        public virtual async Task<KeyValuePair<int, LiveDesignColumnMetaData>> GetIdColumnForLiveReport(string reportId,
            string liveDesignUrl, string login, string password, string jSessionId, string apiToken,
            int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            var (timeOutToken, timeoutCts) =
                await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken,
                        timeOutInMs, cancellationToken)
                    .ConfigureAwait(false);

            try
            {
                var liveReport = await GetLiveReportMetadata(reportId, liveDesignUrl, login, password, jSessionId,
                    apiToken, timeOutInMs, timeOutToken).ConfigureAwait(false);

                // First throws InvalidOperationException when the report metadata has no column of
                // type Id; callers receive that exception rather than a default pair.
                var idColumn = liveReport.Metadata.Columns.First(c => c.Value.ColumnType == AddableColumnType.Id);
                // The column id is the dictionary key; copying it into the metadata object lets
                // callers that only keep Value still know the id.
                idColumn.Value.Id = idColumn.Key;

                return idColumn;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Resolves a freeform column from part of its name within a project. It returns null when
        /// the search has no result, when no leaf in the first result matches, or when that leaf
        /// carries no column id.
        /// </summary>
        public virtual async Task<FreeformColumn> GetFreeformColumn(string columnNameFragment, int projectId, string liveDesignUrl,
            string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password,
                    jSessionId, apiToken, timeOutInMs, cancellationToken)
                .ConfigureAwait(false);

            try
            {
                // Restricting both addable and display types to Freeform keeps the server-side
                // full-text search from returning other column kinds that share the name fragment.
                var request = new ColumnFolderNodeSearchRequest()
                {
                    AddableColumnTypes = new HashSet<AddableColumnType>() { AddableColumnType.Freeform },
                    DisplayColumnTypes = new HashSet<DisplayColumnType>() { DisplayColumnType.Freeform },
                    FullTextSearch = columnNameFragment
                };

                var columnFolderNodes = await GetColumnFolderNodes(
                        request, liveDesignUrl, projectId, login, password, jSessionId, apiToken, false, 360000,
                        timeoutToken)
                    .ConfigureAwait(false);

                // Only the first top-level result is examined; matches inside later results are
                // never searched.
                var firstMatchingColumnFolderNode = columnFolderNodes.Results.FirstOrDefault();

                if (firstMatchingColumnFolderNode == null)
                    return null;

                // The fragment must match a leaf node, not a folder, and the match ignores case by
                // lowering both sides. For example, fragment "pIC50" matches a leaf named
                // "Predicted pic50 (nM)".
                var specificColumnFolderNode = firstMatchingColumnFolderNode.SearchColumnFolderNode(node =>
                    node.ColumnFolderNodeType == ColumnFolderNodeType.Leaf &&
                    node.Name.ToLower().Contains(columnNameFragment.ToLower()));

                if (specificColumnFolderNode == null)
                    return null;

                // A leaf can list several addable column ids; only the first is used, and it must
                // parse as an int, so a non-numeric id throws FormatException.
                var specificColumnId = specificColumnFolderNode.AddableColumnsIds.FirstOrDefault();

                if (string.IsNullOrWhiteSpace(specificColumnId))
                    return null;

                return await GetFreeformColumn(
                        int.Parse(specificColumnId),
                        liveDesignUrl,
                        login,
                        password,
                        jSessionId,
                        apiToken,
                        timeOutInMs,
                        timeoutToken)
                    .ConfigureAwait(false);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Fetches one freeform column by numeric id and returns the server's JSON deserialized
        /// into a FreeformColumn.
        /// </summary>
        protected virtual async Task<FreeformColumn> GetFreeformColumn(
            int columnId,
            string liveDesignUrl,
            string login,
            string password,
            string jSessionId,
            string apiToken,
            int timeOutInMs = 360000,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var (timeoutToken, timeoutCts) =
                await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken,
                        timeOutInMs, cancellationToken)
                    .ConfigureAwait(false);

            try
            {
                // The _dc parameter carries the current Unix time in milliseconds, so each request
                // URL differs and a cache keyed on the URL cannot return an earlier copy of the
                // column.
                var url =
                    $"{liveDesignUrl}/livedesign/api/freeform_columns/{columnId}?_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}";

                var response = await LiveDesignHttpClient.GetAsync(url, timeoutToken).ConfigureAwait(false);

                await response.EnsureSuccessStatusCodeAndGetErrorContent(
                    $"Error while getting freeform column {columnId} from LiveDesign server {liveDesignUrl}").ConfigureAwait(false);

                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                return JsonConvert.DeserializeObject<FreeformColumn>(responseContent);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Pushes values into a freeform column and returns only once a fresh read of the column
        /// shows them. If they do not show within the polling budget it throws TimeoutException;
        /// the timeout token can also cancel it first. With an empty list nothing is posted, the
        /// report is still refreshed, and the method returns without polling.
        /// </summary>
        public virtual async Task SetFreeformColumnValuesForLiveReport(
            int columnId, int projectId, int liveReportId,
            List<Observation> values, 
            string liveDesignUrl, string login, string password, string jSessionId, string apiToken,
            int timeOutInMs = 360000,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var (timeoutToken, timeoutCts) =
                await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken,
                        timeOutInMs, cancellationToken)
                    .ConfigureAwait(false);

            try
            {
                var asyncBatchUrl = liveDesignUrl + "/livedesign/api/observation/batch/async";
                var legacyBatchUrl = liveDesignUrl + "/livedesign/api/observation/batch";

                // The local function captures legacyBatchUrl and timeoutToken, so each legacy
                // chunk shares the method's single timeout. It posts the raw Observation list
                // rather than a per-value request.
                async Task PostObservationRequest(List<Observation> observations)
                {
                    var legacyContent = new StringContent(JsonConvert.SerializeObject(observations), Encoding.UTF8, ApplicationJsonMediaTypeName);
                    var legacyResponse = await LiveDesignHttpClient.PostAsync(legacyBatchUrl, legacyContent, timeoutToken).ConfigureAwait(false);

                    await legacyResponse.EnsureSuccessStatusCodeAndGetErrorContent(
                        "Error while sending observation batch to LiveDesign server " + liveDesignUrl).ConfigureAwait(false);
                }

                // Grouping by value lets one async request set the same value on many entities.
                // For example, values A="1", B="1", C="2" become two requests: entities [A,B] with
                // "1", then [C] with "2". A null value forms its own group and is sent as "", as
                // is a group whose value is "".
                var groupedByValue = values.GroupBy(o => o.Value).ToList();
                bool useLegacyApi = false;

                // The first group's request doubles as a probe. A 404 from the async endpoint
                // means the server lacks it, and nothing was written, so the whole list is resent
                // through the legacy path.
                if (groupedByValue.Any())
                {
                    var firstGroup = groupedByValue[0];
                    var firstRequest = new FreeformBatchObservationRequest
                    {
                        EntityIds = firstGroup.Select(o => o.EntityId).ToList(),
                        ColumnId = columnId.ToString(),
                        Values = new List<string> { firstGroup.Key ?? "" },
                        LiveReportId = liveReportId.ToString()
                    };
                    var probeContent = new StringContent(JsonConvert.SerializeObject(firstRequest), Encoding.UTF8, ApplicationJsonMediaTypeName);
                    var probeResponse = await LiveDesignHttpClient.PostAsync(asyncBatchUrl, probeContent, timeoutToken).ConfigureAwait(false);

                    if (probeResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        useLegacyApi = true;
                    }
                    else
                    {
                        // Any status other than 404 is judged normally here; an error fails the
                        // call instead of switching to the legacy API.
                        await probeResponse.EnsureSuccessStatusCodeAndGetErrorContent(
                            "Error while sending observation batch to LiveDesign server " + liveDesignUrl).ConfigureAwait(false);

                        // Each async request is awaited to completion before the next is sent, so
                        // at most one batch task runs at a time for this column.
                        await WaitForObservationBatchTask(probeResponse, columnId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);

                        foreach (var group in groupedByValue.Skip(1))
                        {
                            var groupRequest = new FreeformBatchObservationRequest
                            {
                                EntityIds = group.Select(o => o.EntityId).ToList(),
                                ColumnId = columnId.ToString(),
                                Values = new List<string> { group.Key ?? "" },
                                LiveReportId = liveReportId.ToString()
                            };
                            var content = new StringContent(JsonConvert.SerializeObject(groupRequest), Encoding.UTF8, ApplicationJsonMediaTypeName);
                            var response = await LiveDesignHttpClient.PostAsync(asyncBatchUrl, content, timeoutToken).ConfigureAwait(false);

                            await response.EnsureSuccessStatusCodeAndGetErrorContent(
                                "Error while sending observation batch to LiveDesign server " + liveDesignUrl).ConfigureAwait(false);

                            await WaitForObservationBatchTask(response, columnId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                        }
                    }
                }

                // When the legacy endpoint is used, the original observations are sent in chunks
                // of at most 100. For example, 250 values go out as posts of 100 and 100 inside
                // the loop, then 50 after it.
                if (useLegacyApi)
                {
                    List<Observation> requestBody = new List<Observation>();

                    foreach (var value in values)
                    {
                        if (requestBody.Count < 100)
                        {
                            requestBody.Add(value);
                        }
                        else
                        {
                            // The list is sent when it is full and the current value has not yet
                            // been added; that value then starts the next chunk.
                            await PostObservationRequest(requestBody).ConfigureAwait(false);

                            // Clearing and reusing the list is sound because
                            // PostObservationRequest serialized it into the request body before
                            // awaiting the post.
                            requestBody.Clear();
                            requestBody.Add(value);
                        }
                    }

                    // Sends the remaining partial chunk; without it, any count not divisible by
                    // 100 would lose its tail.
                    if (requestBody.Any())
                    {
                        await PostObservationRequest(requestBody).ConfigureAwait(false);
                    }
                }

                // The refresh runs on both paths and also for an empty list; the propagation check
                // below depends on reading the report after it.
                await RefreshLiveReport(
                        liveReportId,
                        liveDesignUrl,
                        login,
                        password,
                        jSessionId,
                        apiToken,
                        timeOutInMs,
                        timeoutToken)
                    .ConfigureAwait(false);


                if (values.Any())
                {
                    var currentValues = await GetFreeformColumnValuesForLiveReport(
                            columnId,
                            projectId,
                            liveReportId,
                            liveDesignUrl,
                            login,
                            password,
                            jSessionId,
                            apiToken,
                            timeOutInMs,
                            timeoutToken)
                        .ConfigureAwait(false);

                    // maxAttempts comes from PollingAttemptsFor(timeOutInMs); the budget is
                    // counted in waits, not in elapsed time.
                    var attempt = 0;
                    int maxAttempts = PollingAttemptsFor(timeOutInMs);

                    while (!AreFreeformValuesPropagated(values, currentValues))
                    {
                        timeoutToken.ThrowIfCancellationRequested();

                        // Each pass re-reads the column before waiting, so the loop condition
                        // tests the newest read at every check.
                        currentValues = await GetFreeformColumnValuesForLiveReport(
                                columnId,
                                projectId,
                                liveReportId,
                                liveDesignUrl,
                                login,
                                password,
                                jSessionId,
                                apiToken,
                                timeOutInMs,
                                timeoutToken)
                            .ConfigureAwait(false);

                        await Task.Delay(DefaultPollingIntervalMs, timeoutToken).ConfigureAwait(false);

                        // Polling stops after maxAttempts waits of DefaultPollingIntervalMs each,
                        // following timeOutInMs; the outer timeout token can end it earlier with a
                        // cancellation instead of a TimeoutException.
                        if (++attempt < maxAttempts) continue;

                        // Lists every observation that still does not match the last read, to
                        // report how many are pending and to show up to five examples.
                        var pending = values.Where(cv => !IsObservationPropagated(cv, currentValues)).ToList();

                        // Each example shows the expected value and what the last read held for
                        // that entity, or "<absent>" when the read had no entry for it.
                        Logger.Debug(
                            $"Freeform column {columnId} values not propagated in LiveReport {liveReportId}: " +
                            $"{pending.Count}/{values.Count} pending, e.g. " +
                            string.Join("; ", pending.Take(5).Select(cv =>
                                $"{cv.EntityId}: expected='{cv.Value}' actual='{(currentValues.FirstOrDefault(o => o.EntityId == cv.EntityId)?.Value ?? "<absent>")}'")));

                        throw new TimeoutException(
                            $"Freeform column values not propagated after {maxAttempts} polling attempts ({maxAttempts}s).");
                    }
                }
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// True when every pushed observation is visible in the observed list; an empty pushed
        /// sequence is trivially propagated.
        /// </summary>
        internal static bool AreFreeformValuesPropagated(IEnumerable<Observation> pushed, List<Observation> observed)
        {
            return pushed.All(cv => IsObservationPropagated(cv, observed));
        }

        /// <summary>
        /// An empty or null pushed value counts as a clear. It is propagated when no observed entry
        /// for that entity holds a non-empty value, so a missing entity also counts. For example,
        /// pushed (E1, "") with observed (E1, "x") is false, and with no E1 entry it is true. A
        /// non-empty value needs an observed entry for the entity with an exactly equal string,
        /// compared case-sensitively and ordinally.
        /// </summary>
        private static bool IsObservationPropagated(Observation pushed, List<Observation> observed)
        {
            return string.IsNullOrEmpty(pushed.Value)
                ? !observed.Exists(o => o.EntityId == pushed.EntityId && !string.IsNullOrEmpty(o.Value))
                : observed.Exists(o => o.EntityId == pushed.EntityId && o.Value == pushed.Value);
        }

        /// <summary>
        /// Waits for the server-side task started by one async batch request. A response without a
        /// task id is treated as already done, and the method returns without polling.
        /// </summary>
        private async Task WaitForObservationBatchTask(HttpResponseMessage response, int columnId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs, CancellationToken cancellationToken)
        {
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var taskResponse = JsonConvert.DeserializeObject<FreeformBatchObservationResponse>(responseContent);
            if (string.IsNullOrWhiteSpace(taskResponse?.TaskId))
                return;

            // CheckAsyncTaskResultsOk receives the same timeout token, so waiting for the task
            // counts against the caller's overall time limit.
            var result = await CheckAsyncTaskResultsOk(liveDesignUrl, login, password, jSessionId, apiToken, taskResponse.TaskId, timeOutInMs, cancellationToken).ConfigureAwait(false);
            if (!result)
            {
                // The exception's Data entries describe the task-status request and its failed
                // status. The server URL is passed through SanitizeLiveDesignServerUrl before it
                // is stored there.
                var exception = new ApplicationException($"Async task to set freeform column {columnId} values has failed.");
                exception.Data["RequestUri"] = SanitizeLiveDesignServerUrl(liveDesignUrl) + "/livedesign/api/async_task/search";
                exception.Data["RequestMethod"] = "POST";
                exception.Data["ErrorContent"] = $"Async task {taskResponse.TaskId} for freeform column {columnId} reported status Failed.";
                throw exception;
            }
        }

        /// <summary>
        /// Finds the computational model behind a column by searching models whose addable column
        /// matches the given column id, and returns the first result.
        /// </summary>
        public virtual async Task<ComputationalModel> GetComputationalModel(int columnId, string liveDesignServerUrl,
            string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000,
            CancellationToken cancellationToken = default)
        {
            var (timeoutToken, timeoutCts) =
                await InitializeClientAndGetTimeoutToken(
                        liveDesignServerUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken)
                    .ConfigureAwait(false);

            try
            {
                // The column id is sent as a single-element query list with
                // SearchType.AddableColumnType, so the server matches on the column id rather than
                // on text.
                var request = new ComputationalModelSearchRequest
                {
                    Query = new AddableColumnSearchQuery
                    {
                        Query = new List<string> { columnId.ToString() }
                    },
                    SearchType = SearchType.AddableColumnType
                };
                // This URL is built from the sanitized server URL and carries the same _dc
                // timestamp as GetFreeformColumn, so each request URL is different.
                var url =
                    $"{SanitizeLiveDesignServerUrl(liveDesignServerUrl)}/livedesign/api/models/model/search?_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}";

                var request_body = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8,
                    ApplicationJsonMediaTypeName);

                var result = await LiveDesignHttpClient.PostAsync(url, request_body, timeoutToken)
                    .ConfigureAwait(false);

                await result
                    .EnsureSuccessStatusCodeAndGetErrorContent($"Error while getting model for column id {columnId}")
                    .ConfigureAwait(false);

                var json = JsonConvert.DeserializeObject<ComputationalModelSearchResponse>(
                    await result.Content.ReadAsStringAsync().ConfigureAwait(false));

                // A null response or an empty result list both end in the ApplicationException
                // below; otherwise the first result is returned even if there are several.
                if (json != null && json.Results.Any())
                    return json.Results.FirstOrDefault();
                throw new ApplicationException($"Column with id {columnId} doesn't exists or is not a model");
            }
            catch (Exception ex)
            {
                // The catch also logs the not-found ApplicationException thrown just above,
                // besides HTTP and parse failures. The bare throw then passes the same exception
                // on with its original stack trace.
                Logger.Error($"Error while getting model for column id {columnId}", ex);
                throw;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }
    }
}
