/*
 * Talks to a LiveDesign server over HTTP to rerun a model column on a LiveReport, read column
 * formulas, find a report's 3D column and fetch structure attachments. RunModel drives the longest
 * path: it deletes cached model results with a request to rerun at once, waits for that async
 * task, then polls report results until the column's statuses settle. If results are still not all
 * complete, it starts a click-to-run task for entities marked as requiring a run, and raises an
 * error listing every entity that did not end Complete. Each public method first calls
 * InitializeClientAndGetTimeoutToken, passes the returned token to every request and delay, and
 * disposes the returned source in a finally block. Nested calls receive that token and build their
 * own timeout layer on top of it.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using Seltezo.LiveDesign.Client.ComputationalModels;
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.Export;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Models;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Search;
using Seltezo.LiveDesign.Client.LiveReportDetails;
using Seltezo.LiveDesign.Client.Search;
using Seltezo.LiveDesign.Client.Utils;
using log4net;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// This class handles all the communications between the ELN and LiveDesign
    /// Here is a brief description of how this assembly work.
    /// One request in this assembly per API consumed by LiveDesign.
    /// </summary>
    public partial class LiveDesignModel
    {
        #region LiveDesign Connection
        #region Model
        /// <summary>
        /// This method is here to run a model and allow this model to create a cache result for a LivereportId
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="modelColumnId"></param>
        /// <param name="liveDesignServerUrl"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="jSessionId"></param>
        /// <param name="apiToken"></param>
        /// <returns></returns>
        public virtual async Task<bool> RunModel(int reportId, int modelColumnId, string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, bool failedOnly = false, List<string> entityIds = null, int timeoutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The outer try only logs and rethrows: caller cancellation is logged as info, and
            // every other exception, including a cancellation caused by the timeout, is logged as
            // an error.
            try
            {
                // From here on, every request and delay in this method uses timeoutToken rather
                // than cancellationToken. The source may be null, which is why the finally block
                // disposes it with ?. .
                var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);
                try
                {
                    // Snapshot taken before anything is deleted; its entry count is later the
                    // number of rows that must report a status for the column before the first
                    // polling loop may decide anything.
                    var initialResult = await GetLiveReportResult(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                    // The model metadata is only used for its Name in the final error message.
                    var computationalModelMetadata = await GetComputationalModel(modelColumnId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                    var liveReportMetadata = await GetLiveReportMetadata(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                    // Fails before any delete request is sent if the column is not part of the
                    // report.
                    if (!liveReportMetadata.Metadata.Columns.ContainsKey(modelColumnId))
                        throw new ApplicationException(string.Format("LiveReport \"{0}\" doesn't contains column with id {1}", liveReportMetadata.Title, modelColumnId));
                    // Unlike the formula methods below, this URL goes through
                    // SanitizeLiveDesignServerUrl before the path is appended.
                    var deleteResultsUrl = SanitizeLiveDesignServerUrl(liveDesignServerUrl) + "/livedesign/api/models/delete_results/async_task";
                    // With null or empty entityIds, the whole report is targeted through
                    // LiveReportIds = [reportId]. Otherwise LiveReportIds is an empty list and
                    // only the given entities are targeted; for example ["E1"] gives LiveReportIds
                    // []. RerunModelImmediately asks the server to recompute after deleting.
                    var deleteResultsRequest = new ModelDeleteResultsRequest
                    {
                        ModelTarget = new ModelTarget
                        {
                            ColumnId = modelColumnId.ToString()
                        },
                        EntityTarget = new ModelDeleteResultsEntityTarget
                        {
                            EntityIds = entityIds,
                            LiveReportIds = entityIds == null || !entityIds.Any() ? new List<string> { reportId.ToString() } : new List<string> { },
                            FailedOnly = failedOnly,

                        },
                        RerunModelImmediately = true,
                    };
                    var jsonRequestBody = JsonConvert.SerializeObject(deleteResultsRequest);
                    var response = await LiveDesignHttpClient.PostAsync(deleteResultsUrl, new StringContent(jsonRequestBody, Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                    // On a non-success status this helper is given the context message for the
                    // error it reports.
                    await response.EnsureSuccessStatusCodeAndGetErrorContent($"Error while deleting cache results for model column {modelColumnId}").ConfigureAwait(false);
                    var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var modelDeleteResultsResponse = JsonConvert.DeserializeObject<ModelDeleteResultsResponse>(responseBody);
                    // DeserializeObject returns null for an empty or "null" body, so there is no
                    // TaskId to follow.
                    if (modelDeleteResultsResponse == null)
                    {
                        throw new ApplicationException($"No Response from running the model request for column id {modelColumnId}. Please contact your LiveDesign administrator to ensure the model has been correctly run.");
                    }
                    timeoutToken.ThrowIfCancellationRequested();
                    // Waits one polling interval before the first check of the delete task. A
                    // cancelled token makes Task.Delay throw instead of just returning.
                    await Task.Delay(DefaultPollingIntervalMs, timeoutToken).ConfigureAwait(false); ;
                    // The returned TaskId identifies the server-side delete-and-rerun task; a
                    // false result stops the run with an error.
                    if (!await CheckAsyncTaskResultsOk(liveDesignServerUrl, login, password, jSessionId, apiToken, modelDeleteResultsResponse.TaskId, timeoutInMs, timeoutToken).ConfigureAwait(false))
                    {
                        throw new ApplicationException($"Deleting cache result for model related to column {modelColumnId} failed. Please contact your LiveDesign administrator.");
                    }
                    // Result rows are dictionaries keyed by the column id as a string.
                    var columnId = modelColumnId.ToString();
                    // Polls until the column's statuses settle. Because Task.Delay throws when
                    // timeoutToken is cancelled, a timeout normally ends the loop as an
                    // OperationCanceledException rather than through the while condition.
                    do
                    {
                        timeoutToken.ThrowIfCancellationRequested();
                        var currentResult = await GetLiveReportResult(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                        // Takes the first status code of each row that has this column and at
                        // least one status. Rows still missing an entry are left out, so the count
                        // stays below the snapshot count until every row has reported.
                        var columnStatuses = currentResult
                            .Where(kvp => kvp.Value.ContainsKey(columnId) && kvp.Value[columnId].Statuses.Any())
                            .Select(kvp => kvp.Value[columnId].Statuses[0].Code).ToList();
                        // Example: 10 rows in the snapshot and 7 statuses so far means keep
                        // polling, whatever those 7 codes are.
                        if (columnStatuses.Count == initialResult.Count)
                        {
                            // One Incomplete or Failed status is enough to stop this loop.
                            // Settling those rows is left to CheckResultsGeneration and the
                            // click-to-run step below.
                            if (columnStatuses.Any(c => c == LiveReportColumnStatus.IncompleteStatus || c == LiveReportColumnStatus.FailedStatus))
                            {
                                break;
                            }
                            // Any other mix, for example some RequiresRun and some Complete, keeps
                            // the loop polling.
                            if (columnStatuses.All(c => c == LiveReportColumnStatus.CompleteStatus))
                            {
                                break;
                            }
                        }
                        await Task.Delay(DefaultPollingIntervalMs, timeoutToken).ConfigureAwait(false);
                    } while (!timeoutToken.IsCancellationRequested);
                    // True only when no row is Incomplete and every row is Complete. Failed or
                    // RequiresRun rows make it false.
                    var resultsCompleteOrFailed = await CheckResultsGeneration(reportId, modelColumnId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                    if (!resultsCompleteOrFailed)
                    {
                        // Unlike the filter in the loop above, the lookups in this block expect
                        // every row to carry the column with at least one status.
                        var runResult = await GetLiveReportResult(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                        if (runResult.Any(kvp => kvp.Value[modelColumnId.ToString()].Statuses[0].Code == LiveReportColumnStatus.RequiresRun))
                        {
                            // The keys of the result rows are used as the entity ids to run.
                            var requiredRunEntityIds = runResult.Where(kvp => kvp.Value[modelColumnId.ToString()].Statuses[0].Code == LiveReportColumnStatus.RequiresRun)
                                .Select(kvp => kvp.Key).ToList();
                            if (requiredRunEntityIds.Any())
                            {
                                // Click-to-run only targets the entities collected above, within
                                // this report.
                                var runModelUrl = SanitizeLiveDesignServerUrl(liveDesignServerUrl) + "/livedesign/api/models/run_click_to_run/async_task";
                                var modelRun = new ModelRun
                                {
                                    ColumnId = modelColumnId.ToString(),
                                    EntityIds = requiredRunEntityIds,
                                    LiveReportId = reportId.ToString()
                                };
                                var initialRunTaskResponse = await LiveDesignHttpClient.PostAsync(runModelUrl, new StringContent(JsonConvert.SerializeObject(modelRun), Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                                await initialRunTaskResponse.EnsureSuccessStatusCodeAndGetErrorContent($"Error while running model for column {modelColumnId} and entities \"{string.Join(",", requiredRunEntityIds)}\".").ConfigureAwait(false);
                                responseBody = await initialRunTaskResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                                // The response is read into the same ModelRun type; only its
                                // TaskId is needed to follow the task.
                                var modelRunResponse = JsonConvert.DeserializeObject<ModelRun>(responseBody);
                                if (modelRunResponse == null || string.IsNullOrWhiteSpace(modelRunResponse.TaskId))
                                {
                                    throw new ApplicationException($"Can't create run task for compounds \"{string.Join(",", requiredRunEntityIds)}\".");
                                }
                                timeoutToken.ThrowIfCancellationRequested();
                                await Task.Delay(DefaultPollingIntervalMs, timeoutToken).ConfigureAwait(false);
                                // Same pattern as the delete task: one interval of delay, then the
                                // async task status check, with failure raised as an error.
                                var asyncTaskResult = await CheckAsyncTaskResultsOk(liveDesignServerUrl, login, password, jSessionId, apiToken, modelRunResponse.TaskId, timeoutInMs, timeoutToken).ConfigureAwait(false);
                                if (!asyncTaskResult)
                                {
                                    throw new ApplicationException($"Async Task to run model for column {modelColumnId} and entities \"{string.Join(",", requiredRunEntityIds)}\" has failed. ");
                                }
                                timeoutToken.ThrowIfCancellationRequested();
                                await Task.Delay(DefaultPollingIntervalMs, timeoutToken).ConfigureAwait(false);
                                // Overwrites the earlier flag, so a successful click-to-run can
                                // still let the method return true. If no row required a run, the
                                // flag stays false and the error below is raised.
                                resultsCompleteOrFailed = await CheckResultsGeneration(reportId, modelColumnId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                            }
                        }
                    }
                    // Final result is here to make sure that the cache is well populated
                    timeoutToken.ThrowIfCancellationRequested();
                    await Task.Delay(DefaultPollingIntervalMs, timeoutToken).ConfigureAwait(false);
                    // This fetch is also the source of the error list when results are not all
                    // Complete.
                    var result = await GetLiveReportResult(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                    if (!resultsCompleteOrFailed)
                    {
                        // Lists every row whose first status is not Complete as "entity:code". For
                        // example, entity E5 with a failed status gives the line "E5:" followed by
                        // the FailedStatus code.
                        var modelErrors = result
                            .Where(kvp => kvp.Value.ContainsKey(modelColumnId.ToString()) && kvp.Value[modelColumnId.ToString()].Statuses.Any() && kvp.Value[modelColumnId.ToString()].Statuses[0].Code != LiveReportColumnStatus.CompleteStatus)
                            .Select(kvp => new Tuple<string, string>(kvp.Key, kvp.Value[modelColumnId.ToString()].Statuses[0].Code)).ToList();
                        var errorList = new StringBuilder();
                        foreach (var error in modelErrors)
                        {
                            errorList.AppendLine(error.Item1 + ":" + error.Item2);
                        }
                        throw new ApplicationException($"Some or all of the model run for column \"{computationalModelMetadata.Name}\" (id:{modelColumnId}) for LiveReport \"{liveReportMetadata.Title}\" (Id:{reportId}) are incomplete, failed or require a manual run.\nList of concerned entities :\n{errorList}");
                    }
                    // Every failure path throws, so true is the only value this method returns.
                    return true;
                }
                finally
                {
                    // Disposed after all requests finish, including when one throws.
                    timeoutCts?.Dispose();
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // The filter only matches the caller's own token. Timeout-driven cancellation
                // falls through to the general catch below.
                Logger.Info("Operation cancelled by caller");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while trying to run model", ex);
                throw;
            }
        }

        /// <summary>
        /// Polls the report until no row of the column is Incomplete. It returns true if all rows
        /// are then Complete and false if any ended as Failed, RequiresRun or another code.
        /// Example: [Complete, Failed] ends the loop and returns false. An empty result also ends
        /// it and returns true, because All holds on no items.
        /// </summary>
        protected virtual async Task<bool> CheckResultsGeneration(int reportId, int columnId, string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, int timeoutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            var (timeOutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                var resultsGenerationOk = false;
                var attempt = 0;
                // Caps the loop independently of the timeout token, so the method ends with
                // whichever limit is reached first.
                int maxAttempts = PollingAttemptsFor(timeoutInMs);
                while (!timeOutToken.IsCancellationRequested)
                {
                    try
                    {
                        var result = await GetLiveReportResult(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeOutToken).ConfigureAwait(false);
                        // Every row must carry the column with at least one status; a missing key
                        // or empty list throws here and is handled by the general catch as a
                        // retry.
                        var statuses = result.Select(kvp => kvp.Value[columnId.ToString()].Statuses[0].Code).ToList();
                        // Only Incomplete keeps the loop going; any other mix of codes ends it.
                        if (statuses.All(c => c != LiveReportColumnStatus.IncompleteStatus))
                        {
                            resultsGenerationOk = statuses.All(c => c == LiveReportColumnStatus.CompleteStatus);
                            break;
                        }
                    }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        Logger.Info("Operation cancelled by caller");
                        throw;
                    }
                    catch (OperationCanceledException) when (timeOutToken.IsCancellationRequested)
                    {
                        // The task timeout took effect : raise the exception
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn($"Error while checking LiveReport with id {reportId} results generation for column with id {columnId}", ex);
                    }
                    // This delay also throws when the token is cancelled, so a timeout normally
                    // surfaces as an exception rather than a false result.
                    await Task.Delay(DefaultPollingIntervalMs, timeOutToken).ConfigureAwait(false);
                    // The attempt cap follows timeoutInMs, with MaxPollingAttempts at least; the
                    // message assumes each attempt takes about one second.
                    if (++attempt >= maxAttempts)
                    {
                        // The attempt counter only increases after a full attempt plus one delay,
                        // whether that attempt succeeded or logged a warning.
                        throw new System.TimeoutException($"Results generation for column {columnId} on report {reportId} not complete after {maxAttempts} polling attempts ({maxAttempts}s).");
                    }
                }
                // Still false if the while condition saw a cancelled token without any call
                // throwing first.
                return resultsGenerationOk;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Reads one formula by its addable column id. The URL is used as given, without
        /// sanitizing, and plain EnsureSuccessStatusCode raises an HttpRequestException without the
        /// response body. A body of "null" deserializes to null.
        /// </summary>
        public virtual async Task<ColumnFormula> GetFormula(int addableColumnId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                var response = await LiveDesignHttpClient.GetAsync($"{liveDesignUrl}/livedesign/api/formulas/{addableColumnId}", timeoutToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<ColumnFormula>(body);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Retrieve formulas for all columns of report.
        /// if no columns , return an empty collection
        /// </summary>
        /// <param name="liveReportId">ID of the live report</param>
        /// <param name="liveDesignUrl">URL of live design server</param>
        /// <param name="login">Login to connect to Live Design Server</param>
        /// <param name="password">Password to connect to Live Design Server</param>
        /// <param name="jSessionId">Json session ID to bypass authentication</param>
        /// <param name="apiToken">JWT token to bypass authentication</param>
        /// <param name="timeOutInMs">Timeout of the operation</param>
        /// <param name="cancellationToken">The token to monitor cancellation requests</param>
        /// <returns>List of ColumnFormula for this report</returns>
        public virtual Task<IEnumerable<ColumnFormula>> GetFormulasForLiveReport(string liveReportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // This method sets up no timeout itself; GetColumnFormulaBy initializes the client and
            // applies timeOutInMs on top of the caller's token.
            var columnFormulaSearchRequest = new ColumnFormulaSearchRequest(new ColumnFormulaByLiveReportSearchQuery()
            {
                LiveReportId = liveReportId
            });
            return GetColumnFormulaBy(columnFormulaSearchRequest, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken);
        }

        /// <summary>
        /// Retrieve formulas for all columns of selected projects.
        /// if no columns , return an empty collection
        /// </summary>
        /// <param name="projectIds">Project ids to retrieve formulas's columns from</param>
        /// <param name="liveDesignUrl">URL of live design server</param>
        /// <param name="login">Login to connect to Live Design Server</param>
        /// <param name="password">Password to connect to Live Design Server</param>
        /// <param name="jSessionId">Json session ID to bypass authentication</param>
        /// <param name="apiToken">JWT token to bypass authentication</param>
        /// <param name="timeOutInMs">Timeout of the operation</param>
        /// <param name="cancellationToken">The token to monitor cancellation requests</param>
        /// <returns>List of ColumnFormula for these projects</returns>
        public virtual async Task<IEnumerable<ColumnFormula>> GetFormulasForProjects(IEnumerable<string> projectIds, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // ToList materializes the ids once for the request body. A null projectIds throws
                // ArgumentNullException here, inside the try, so the timeout source is still
                // disposed.
                var columnFormulaSearchRequest = new ColumnFormulaSearchRequest(new ColumnFormulaByProjectSearchQuery()
                {
                    ProjectIds = projectIds.ToList()
                });
                // GetColumnFormulaBy receives the already-limited token and creates a second
                // timeout layer of the same length inside it.
                return await GetColumnFormulaBy(columnFormulaSearchRequest, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        protected virtual async Task<IEnumerable<ColumnFormula>> GetColumnFormulaBy(ColumnFormulaSearchRequest request, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // The serialized search request is also embedded in the error message, so a failed
                // call shows the exact query that was sent.
                var response = await LiveDesignHttpClient.PostAsync($"{liveDesignUrl}/livedesign/api/formulas/search", new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                await response.EnsureSuccessStatusCodeAndGetErrorContent("Failed to get formulas for following request: \n    " + JsonConvert.SerializeObject(request)).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var responseFormulas = JsonConvert.DeserializeObject<ColumnFormulaSearchResponse>(body);
                // A response without Results is returned as an empty sequence rather than null,
                // which keeps callers free of null checks on an empty search.
                if (responseFormulas.Results != null)
                    return responseFormulas.Results;
                return Enumerable.Empty<ColumnFormula>();
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Retrieve a column of type ThreeD. Id will be returned as well as metadata of column
        /// </summary>
        /// <param name="reportId">the selected report id</param>
        /// <param name="liveDesignUrl">the url of the server</param>
        /// <param name="login">the user's login</param>
        /// <param name="password">the user's password</param>
        /// <param name="jSessionId">the user's jSessionId</param>
        /// <param name="apiToken">the user's apiToken</param>
        /// <param name="timeOutInMs">operation timeout in ms</param>
        /// <returns>KeyValuePair(column Id, LiveDesignColumnMetaData)</returns>
        public virtual async Task<KeyValuePair<int, LiveDesignColumnMetaData>> GetFirst3DIdColumnForLiveReport(int reportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The integer id is only turned into text; the string overload does the lookup and
            // sets up its own timeout layer inside this one.
            var reportIdStr = $"{reportId}";
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                return await GetFirst3DidColumnForLiveReport(reportIdStr, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Retrieve a column of type ThreeD. Id will be returned as well as metadata of column
        /// </summary>
        /// <param name="reportId">the selected report id</param>
        /// <param name="liveDesignUrl">the url of the server</param>
        /// <param name="login">the user's login</param>
        /// <param name="password">the user's password</param>
        /// <param name="jSessionId">the user's jSessionId</param>
        /// <param name="apiToken">the user's apiToken</param>
        /// <param name="timeOutInMs">operation timeout in ms</param>
        /// <returns>KeyValuePair(column Id, LiveDesignColumnMetaData)</returns>
        public virtual async Task<KeyValuePair<int, LiveDesignColumnMetaData>> GetFirst3DidColumnForLiveReport(string reportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                var liveReport = await GetLiveReportMetadata(reportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                // Takes the first ThreeD column in the enumeration order of Columns.
                // Enumerable.First throws InvalidOperationException when the report has no ThreeD
                // column.
                return liveReport.Metadata.Columns.First(c => c.Value.ValueType == LiveDesignValueType.ThreeD);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// This method allows us to fetch an attachment, to do this we only need the poseId required for LiveDesign to get the threed embedded in same column as the compound.
        /// </summary>
        /// <param name="liveDesignServerUrl"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="jSessionId"></param>
        /// <param name="apiToken"></param>
        /// <param name="poseIds">poseIds are required for LiveDesign to get the 3D</param>
        /// <param name="timeoutInMs"></param>
        /// <returns></returns>
        public virtual async Task<ParsedStructureAttachment> GetStructureAttachments(string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // All work is done by HandleLiveDesignThreedIDs, which receives the pose id dictionary
            // and the caller's token unchanged. This method adds no client initialization or
            // timeout of its own.
            return await HandleLiveDesignThreedIDs(liveDesignServerUrl, login, password, jSessionId, apiToken, poseIds, timeoutInMs, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// This method allows us to fetch an attachment	
        /// </summary>
        /// <returns></returns>
        public virtual async Task<ParsedStructureAttachment> GetStructureAttachmentsByEntityId(string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, string entityId, string poseId, int timeoutInMs = 360000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The attachment object is created here and passed to HandleSplitPoseId, which
            // receives it together with the pose id and entity id. The same object is returned
            // once that call completes.
            var result = new ParsedStructureAttachment();
            await HandleSplitPoseId(liveDesignServerUrl, login, password, jSessionId, apiToken, result, poseId, entityId, timeoutInMs, cancellationToken).ConfigureAwait(false);
            return result;
        }

        #endregion
        #endregion 
    }
}
