/*
 * Wraps the LiveDesign REST endpoints for live reports: update, create, export to a file or to
 * parsed CSV, metadata and result reads, search and refresh. Each public method first awaits
 * InitializeClientAndGetTimeoutToken, which yields a token plus an optional
 * CancellationTokenSource. It then sends its requests through the shared LiveDesignHttpClient with
 * that token and disposes the source in a finally block. Metadata reads chain three calls: the
 * report, its result metadata, then its formulas. Search splits project ids into groups, runs them
 * concurrently, and each group falls back to a second endpoint and then to one request per
 * project.
 */
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.Directory.Search;
using Seltezo.LiveDesign.Client.Export;
using Seltezo.LiveDesign.Client.LiveReportDetails;
using Seltezo.LiveDesign.Client.LiveReports;
using Seltezo.LiveDesign.Client.Utils;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

using Directory = Seltezo.LiveDesign.Client.Directory;

namespace Seltezo.LiveDesign.Client
{
    public partial class LiveDesignModel
    {
        /// <summary>
        /// Sends the serialized report with PUT to the report's own URL, then reads it back through
        /// GetLiveReportMetadata. The task carries no value, so the reloaded report is not handed
        /// to the caller.
        /// </summary>
        public async virtual Task UpdateLiveReport(int reportIdAsInt, LiveDesignReport metadata,
            string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken,
            int timeOutInMs = 360000, CancellationToken cancellationToken = default)
        {
            // The returned token bounds every request below. The source may be null, hence the
            // null-conditional dispose in finally, which also runs when a request throws.
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // For reportIdAsInt 42 this yields "<sanitized
                // server>/livedesign/api/live_reports/42".
                var dataUrl = string.Format("{0}/livedesign/api/live_reports/{1}", SanitizeLiveDesignServerUrl(liveDesignServerUrl), reportIdAsInt);
                // The same LiveDesignReportJsonSettings are used by CreateLiveReport to serialize
                // and to read the reply, so both directions share one contract.
                var requestContent = JsonConvert.SerializeObject(metadata, LiveDesignReportJsonSettings);
                var response = await LiveDesignHttpClient.PutAsync(dataUrl, new StringContent(requestContent, Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                // The follow-up read runs only after this status check is awaited. It gets
                // timeoutToken instead of cancellationToken, so this method's deadline also bounds
                // it, although it initializes its own client and timeout as well.
                await response.EnsureSuccessStatusCodeAndGetErrorContent($"Update of LiveReport {reportIdAsInt} has failed").ConfigureAwait(false);
                // get the updated version
                await GetLiveReportMetadata(reportIdAsInt, liveDesignServerUrl, login, password, jSessionId, apiToken,
                    timeOutInMs, timeoutToken).ConfigureAwait(false);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// POSTs the new report to the collection URL and returns the report deserialized from the
        /// response body, not the object that was passed in.
        /// </summary>
        public async virtual Task<LiveDesignReport> CreateLiveReport(LiveDesignReport metadata, string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken,
            int timeOutInMs = 360000, CancellationToken cancellationToken = default)
        {
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                var dataUrl = SanitizeLiveDesignServerUrl(liveDesignServerUrl) + "/livedesign/api/live_reports";
                var requestContent = JsonConvert.SerializeObject(metadata, LiveDesignReportJsonSettings);
                var response = await LiveDesignHttpClient.PostAsync(dataUrl, new StringContent(requestContent, Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                // The status is checked before the body is read, so the deserialization below only
                // sees a reply that passed this check.
                await response.EnsureSuccessStatusCodeAndGetErrorContent($"Creation of LiveReport has failed").ConfigureAwait(false);
                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Uses the same settings as the serialization at the top, so a round trip keeps
                // field naming consistent.
                return JsonConvert.DeserializeObject<LiveDesignReport>(responseContent, LiveDesignReportJsonSettings);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Streams a server-side export straight into filePath, replacing any existing file.
        /// exportType defaults to "SDF". The entity and column filters are optional.
        /// </summary>
        public async virtual Task ExportLiveDesignReportUsingRest(string reportId, string filePath, string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, int exportTimeOut = 360000, string exportType = "SDF", List<string> entitiesId = null, List<int> columnIds = null, CancellationToken cancellationToken = default)
        {
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, exportTimeOut, cancellationToken).ConfigureAwait(false);
            try
            {
                LiveDesignModel.Logger.Debug(string.Format("Connexion to livedesign server {0} OK. Timeout is {1} ms", liveDesignServerUrl, exportTimeOut));

                // Create Export Request
                LiveReportExportRequest exportRequest = new LiveReportExportRequest(reportId, exportType);
                // A null list leaves whatever the LiveReportExportRequest constructor set, so only
                // non-null filters override it.
                if (entitiesId != null)
                {
                    exportRequest.EntityIds = entitiesId;
                }
                if (columnIds != null)
                {
                    exportRequest.ColumnsIds = columnIds;
                }
                // Indented formatting is used here, so the logged request below is readable; it is
                // also the body actually sent.
                string exportRequestJSON = JsonConvert.SerializeObject(exportRequest, Newtonsoft.Json.Formatting.Indented);
                LiveDesignModel.Logger.Debug($"Export Data Request generated :\n    {exportRequestJSON}");

                // Send Export Request
                LiveDesignModel.Logger.Debug($"Sending request with timeout of {exportTimeOut} ms");
                var dataUrl = SanitizeLiveDesignServerUrl(liveDesignServerUrl) + "/livedesign/api/live_reports/export";
                // Both the request and the response are disposed by these using blocks once the
                // file is written or the copy fails.
                using (var request = new HttpRequestMessage(HttpMethod.Post, dataUrl)
                {
                    Content = new StringContent(exportRequestJSON, Encoding.UTF8, LiveDesignModel.ApplicationJsonMediaTypeName)
                })
                using (var dataResponse = await LiveDesignHttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeoutToken).ConfigureAwait(false))
                {
                    // Checked before touching the file system, so a failed export leaves an
                    // existing file in place.
                    await dataResponse.EnsureSuccessStatusCodeAndGetErrorContent("Export request for LiveReport " + reportId + " has ended with error").ConfigureAwait(false);

                    // Copy webstream to result file
                    if (File.Exists(filePath))
                    {
                        // The existing file must go first because FileMode.CreateNew below throws
                        // an IOException when the path already exists.
                        LiveDesignModel.Logger.Debug("Result file " + filePath + " already exists. Deleting it.");
                        File.Delete(filePath);
                    }
                    LiveDesignModel.Logger.Debug("Generating result file from webstream.");

                    try
                    {
                        // ResponseHeadersRead on SendAsync means the body has not been buffered
                        // yet, so this stream pulls the export from the network as it is copied
                        // rather than holding it in memory.
                        using (var responseStream = await dataResponse.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (var fileStream = new FileStream(filePath, FileMode.CreateNew))
                        {
                            // 81920 bytes is the default CopyToAsync buffer size. Passing
                            // timeoutToken lets a timeout or caller cancellation stop a long copy
                            // midway.
                            await responseStream.CopyToAsync(fileStream, 81920, timeoutToken).ConfigureAwait(false);
                        }
                    }
                    catch (Exception)
                    {
                        // Remove partial file on failure (including cancellation)
                        if (File.Exists(filePath))
                        {
                            LiveDesignModel.Logger.Debug("Deleting partial result file " + filePath + " after a failed or cancelled copy.");
                            File.Delete(filePath);
                        }
                        // Rethrows with the original stack trace after cleanup, so callers see the
                        // real failure and never a truncated file.
                        throw;
                    }
                    LiveDesignModel.Logger.Debug("Result file " + filePath + " generated from webstream.");
                }
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Runs the same export as ExportLiveDesignReportUsingRest with the type fixed to "CSV". It
        /// reads the whole reply into one string and returns it parsed as rows of string fields.
        /// Memory use therefore grows with the size of the report.
        /// </summary>
        public async virtual Task<List<List<string>>> ExportLiveDesignReportAsCsv(string reportId, string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, int exportTimeOut = 360000, List<string> entitiesId = null, List<int> columnIds = null, CancellationToken cancellationToken = default)
        {
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, exportTimeOut, cancellationToken).ConfigureAwait(false);
            try
            {
                LiveDesignModel.Logger.Debug(string.Format("Connexion to livedesign server {0} OK. Timeout is {1} ms", liveDesignServerUrl, exportTimeOut));

                // Create Export Request
                LiveReportExportRequest exportRequest = new LiveReportExportRequest(reportId, "CSV");
                // As in the file export, null filters keep the constructor defaults of the export
                // request.
                if (entitiesId != null)
                {
                    exportRequest.EntityIds = entitiesId;
                }
                if (columnIds != null)
                {
                    exportRequest.ColumnsIds = columnIds;
                }
                string exportRequestJSON = JsonConvert.SerializeObject(exportRequest, Newtonsoft.Json.Formatting.Indented);
                LiveDesignModel.Logger.Debug("Export Data Request generated : " + exportRequestJSON);

                // Send Export Request
                LiveDesignModel.Logger.Debug(string.Format("Sending request with timeout of {0} ms", exportTimeOut));
                var dataUrl = SanitizeLiveDesignServerUrl(liveDesignServerUrl) + "/livedesign/api/live_reports/export";
                // Plain PostAsync buffers the full response before returning, unlike the streamed
                // file export.
                var dataResponse = await LiveDesignHttpClient.PostAsync(dataUrl, new StringContent(exportRequestJSON, Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                await dataResponse.EnsureSuccessStatusCodeAndGetErrorContent("Export request for LiveReport " + reportId + " has ended with error").ConfigureAwait(false);

                var responseContent = await dataResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                // ParseCsv turns the raw text into a list of rows, each a list of cell strings, as
                // the return type states.
                return ParseCsv(responseContent);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Blocking wrapper around GetLiveReportMetadata with no cancellation token.
        /// </summary>
        [Obsolete("Use GetLiveReportMetadata instead. This method risks deadlocks.")]
        public virtual Directory.LiveReport GetLiveReportMetadataSync(int reportId, string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, int timeoutInMs = 360000)
        {
            try
            {
                // Task.Run moves the async call onto the thread pool, so its continuations do not
                // need the caller's synchronization context while this thread blocks on GetResult.
                return Task.Run(() => GetLiveReportMetadata(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Every exception is logged and turned into null. A null result therefore means
                // either a failure or a report that deserialized to null.
                LiveDesignModel.Logger.Error("Error while getting LiveReport metadata synchronously", ex);
                return null;
            }
        }

        /// <summary>
        /// Formats the int id as text and delegates to the string overload, passing all other
        /// arguments through unchanged.
        /// </summary>
        public async virtual Task<Directory.LiveReport> GetLiveReportMetadata(int reportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default)
        {
            //get the report
            return await GetLiveReportMetadata(string.Format("{0}", reportId), liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the report, then attaches its result metadata and formulas. If the report JSON
        /// deserializes to null, the two later requests are skipped and null is returned.
        /// </summary>
        public async virtual Task<Directory.LiveReport> GetLiveReportMetadata(string reportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default)
        {
            LiveDesignModel.Logger.Debug("Checking connection to get LiveReport " + reportId + " metadata.");
            // The token from this call is passed on to the formula request as well, so all three
            // requests share one deadline.
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                LiveDesignModel.Logger.Debug("Loading report " + reportId + " to prepare access to metadata");
                // Built from liveDesignUrl as given, without SanitizeLiveDesignServerUrl. The _dc
                // parameter carries the current Unix time in milliseconds, so consecutive calls
                // produce distinct URLs.
                var getReportResponse = await LiveDesignHttpClient.GetAsync($"{liveDesignUrl}/livedesign/api/live_reports/{reportId}?_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}", timeoutToken).ConfigureAwait(false);
                await getReportResponse.EnsureSuccessStatusCodeAndGetErrorContent($"Error while loading report {reportId} to prepare access to metadata").ConfigureAwait(false);
                var liveReportJson = await getReportResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Deserialized with default Json.NET settings, not LiveDesignReportJsonSettings.
                var report = JsonConvert.DeserializeObject<Directory.LiveReport>(liveReportJson);

                //add metadata attribute
                if (report != null)
                {
                    LiveDesignModel.Logger.Debug("Getting metadata for report " + reportId + ".");
                    // report_level is fixed to PARENT, and _dc again makes the URL differ per
                    // call.
                    var getResultReportResponse = await LiveDesignHttpClient.GetAsync($"{liveDesignUrl}/livedesign/api/live_reports/{reportId}/results/metadata?report_level=PARENT&_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}", timeoutToken).ConfigureAwait(false);
                    await getResultReportResponse.EnsureSuccessStatusCodeAndGetErrorContent($"Error while getting metadata for report {reportId}").ConfigureAwait(false);

                    var liveReportMetadataJson = await getResultReportResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    report.Metadata = JsonConvert.DeserializeObject<LiveReportMetadata>(liveReportMetadataJson);

                    // The formula request gets timeoutToken as its cancellation token, and its
                    // sequence is materialized into a list before being stored on the metadata.
                    report.Metadata.Formulas = (await GetFormulasForLiveReport(reportId, liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false)).ToList();
                }

                return report;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// One GET on the report's results endpoint, with the body deserialized into a
        /// LiveReportResult using default Json.NET settings.
        /// </summary>
        public async virtual Task<LiveReportResult> GetLiveReportResult(int reportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default)
        {
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // Built from liveDesignUrl without sanitizing; _dc keeps each request URL
                // distinct.
                string progressResultUrl = $"{liveDesignUrl}/livedesign/api/live_reports/{reportId}/results?_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}";

                var getResponse = await LiveDesignHttpClient.GetAsync(progressResultUrl, timeoutToken).ConfigureAwait(false);
                await getResponse.EnsureSuccessStatusCodeAndGetErrorContent($"Error while getting results for report {reportId}").ConfigureAwait(false);

                var progress = await getResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                return JsonConvert.DeserializeObject<LiveReportResult>(progress);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Searches reports across many projects by splitting the ids into groups and running one
        /// search per group concurrently. With no ids given, it searches every project returned by
        /// GetProjects.
        /// </summary>
        public async virtual Task<LiveDesignReportSearchResult> SearchLiveReports(string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, List<int> projectIds = null, string titleNeedle = null, int timeoutInMs = 360000, int batchSize = 10, bool useFastMetadataUrl = false, CancellationToken cancellationToken = default)
        {
            // One initialization covers all groups, which is why each per-group call below passes
            // byPassCheckConnection: true.
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            try
            {
                // An empty list is treated like null, so a caller cannot request "no projects" and
                // will get all of them.
                if (projectIds == null || projectIds.Count <= 0)
                {
                    // Receives cancellationToken, not timeoutToken, so this project listing is not
                    // bounded by the timeout set up just above.
                    var projects = await GetProjects(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);
                    projectIds = projects.Select(p => p.Id).ToList();
                }

                // Grouping is round-robin by index modulo batchSize, so batchSize is the number of
                // groups, not their size. For example, ids [1,2,3,4,5] with batchSize 2 give
                // [1,3,5] and [2,4], and 25 ids with batchSize 10 give ten groups of two or three.
                // A batchSize of zero throws DivideByZeroException. The final ToList starts every
                // group's search at once.
                var tasks = projectIds
                    .Select((x, i) => x) // Select the element
                    .ToArray() // Prevent changing the collection ex vivo as we are enumerating it
                    .Select((value, index) => new
                    {
                        value,
                        index
                    }) // Copy the value and its index
                    .GroupBy(p => p.index % batchSize) // Group by the remainder of its index / batch size
                    .Select(g => g.Select(x => x.value).ToList()) // Put the values back together into a group (chunk)
                    .ToList() // Projects to our chunks into a list
                    .Select(projectIdGroup => // Iterate over the chunks
                                new LiveDesignReportSearchQuery() { ProjectIds = projectIdGroup, TitleNeedle = titleNeedle }) // Create a query object from each chunk
                    .Select(query =>
                        SearchLiveReports(query, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, useFastMetadataUrl, byPassCheckConnection: true, timeoutToken)) // Run a search query on each chunk
                    .ToList()
                    .ToArray();

                // Task.WhenAll returns the results in the order of the groups. If any group's task
                // faults, awaiting it throws instead of returning partial results.
                var results = await Task.WhenAll(tasks).ConfigureAwait(false); // Await all tasks
                // The groups' report lists are concatenated into one result, following group
                // order.
                return new LiveDesignReportSearchResult { Results = results.SelectMany(sr => sr.Results).ToList() };
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Searches one query in up to three stages: the primary endpoint, the other endpoint, and
        /// then one request per project. Each failure is logged and moves on to the next stage.
        /// </summary>
        public async virtual Task<LiveDesignReportSearchResult> SearchLiveReports(LiveDesignReportSearchQuery searchQuery
            , string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, int timeoutInMs = 360000, bool useFastMetadataUrl = false,
            bool byPassCheckConnection = false, CancellationToken cancellationToken = default)
        {
            // When not bypassed, the source is disposed at once and the token is discarded. Timing
            // here comes from timeoutInMs inside SendLiveDesignReportSearchRequest.
            if (!byPassCheckConnection)
            {
                var (_, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);
                timeoutCts?.Dispose();
            }

            // Contrary to UI, which is using the direct search url (/livedesign/api/live_reports_metadata/search?_dc={timeMs}) by default with a fallback to the other one (/livedesign/api/live_reports/search?_dc={timeMs}),
            // the library uses the most stable one (/livedesign/api/live_reports/search?_dc={timeMs}) by default with a fallback to the direct one (/livedesign/api/live_reports_metadata/search?_dc={timeMs}), because we saw performance issues with Spotfire with the other one, and stability issues with node server cpu based on the number of livereports impacted with requests with the other one.
            string url = useFastMetadataUrl ? string.Format("{0}/livedesign/api/live_reports_metadata/search?_dc={1}", SanitizeLiveDesignServerUrl(liveDesignServerUrl), DateTimeOffset.Now.ToUnixTimeMilliseconds()) :
                string.Format("{0}/livedesign/api/live_reports/search?_dc={1}", SanitizeLiveDesignServerUrl(liveDesignServerUrl), DateTimeOffset.Now.ToUnixTimeMilliseconds());

            // The fallback is always the other endpoint. For example, useFastMetadataUrl false
            // gives live_reports/search first and live_reports_metadata/search second.
            string fallbackUrl = useFastMetadataUrl ? string.Format("{0}/livedesign/api/live_reports/search?_dc={1}", SanitizeLiveDesignServerUrl(liveDesignServerUrl), DateTimeOffset.Now.ToUnixTimeMilliseconds()) :
                string.Format("{0}/livedesign/api/live_reports_metadata/search?_dc={1}", SanitizeLiveDesignServerUrl(liveDesignServerUrl), DateTimeOffset.Now.ToUnixTimeMilliseconds());

            // Null marks "no usable result yet", and each stage below runs only while it is still
            // null.
            LiveDesignReportSearchResult searchResult = null;
            try
            {
                // Any exception, including cancellation from the per-request timeout or from
                // cancellationToken, is caught, so it leads to the fallback rather than ending the
                // search.
                searchResult = await SendLiveDesignReportSearchRequest(searchQuery, timeoutInMs, url, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LiveDesignModel.Logger.Error("Error while searching live reports with url " + url + ", trying fallback url (" + fallbackUrl + ")", ex);
                searchResult = null;
            }


            // Also reached when the primary reply deserialized to null without throwing.
            if (searchResult == null)
            {
                try
                {
                    searchResult = await SendLiveDesignReportSearchRequest(searchQuery, timeoutInMs, fallbackUrl, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    LiveDesignModel.Logger.Error("Error while searching live reports with url " + fallbackUrl + ", get livereports one by one  (" + fallbackUrl + ")", ex);
                    searchResult = null;
                }
            }

            // The last stage queries each project in turn, sequentially, and needs
            // searchQuery.ProjectIds to be non-null.
            if (searchResult == null)
            {
                //last chance. Get livereports one by one

                searchResult = new LiveDesignReportSearchResult();
                // Results start empty so that each project's reports or placeholder can be
                // appended.
                searchResult.Results = new List<LiveReport>();

                foreach (var projectId in searchQuery.ProjectIds)
                {
                    // Keeps the original title needle, so the per-project results are filtered the
                    // same way as the batched ones.
                    var singleSearchQuery = new LiveDesignReportSearchQuery() { ProjectIds = new List<int>() { projectId }, TitleNeedle = searchQuery.TitleNeedle };
                    try
                    {
                        // Uses the primary url, not fallbackUrl, for each per-project request.
                        var singleSearchResult = await SendLiveDesignReportSearchRequest(singleSearchQuery, timeoutInMs, url, cancellationToken).ConfigureAwait(false);
                        searchResult.Results.AddRange(singleSearchResult.Results);
                    }
                    catch (Exception ex)
                    {
                        LiveDesignModel.Logger.Error($"Error while searching live reports one by one for project {projectId}", ex);
                        // A failed project still yields one entry, with Id -1 and that ProjectId,
                        // so callers can tell which project failed instead of silently missing its
                        // reports.
                        searchResult.Results.Add(new LiveReport { Id = -1, ProjectId = projectId, Title = "Error synchronising projects. Contact your support team to check the Spotfire logs." });
                    }
                }
            }

            return searchResult;
        }

        /// <summary>
        /// POSTs the query wrapped in a LiveDesignReportSearchRequest and applies the title filter
        /// on the client side after deserializing the reply.
        /// </summary>
        protected virtual async Task<LiveDesignReportSearchResult> SendLiveDesignReportSearchRequest(LiveDesignReportSearchQuery searchQuery, int timeoutInMs, string url, CancellationToken cancellationToken = default)
        {
            var dataUrl = new Uri(url);

            var request = new LiveDesignReportSearchRequest(searchQuery);
            var requestContent = JsonConvert.SerializeObject(request);

#pragma warning disable CA2000 // Dispose objects before losing scope
            // The analyzer warning is suppressed here; the message object is not disposed in this
            // method.
            var searchMsg = new HttpRequestMessage(HttpMethod.Post, dataUrl)
            {
                Content = new StringContent(requestContent, Encoding.UTF8, ApplicationJsonMediaTypeName)
            };
#pragma warning restore CA2000 // Dispose objects before losing scope

            // The linked source cancels on either the caller's token or its own timer. Each call
            // gets a fresh timer, so with timeoutInMs 360000 and three projects the full fallback
            // chain can make five attempts of up to six minutes each, unless the caller's token
            // fires first.
            using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cancellationTokenSource.CancelAfter(timeoutInMs);

                var getLiveReportsResponse = await LiveDesignHttpClient.SendAsync(searchMsg, cancellationTokenSource.Token).ConfigureAwait(false);
                // requestContent is passed along with the message, together with the URL that was
                // tried.
                await getLiveReportsResponse.EnsureSuccessStatusCodeAndGetErrorContent($"Error while searching live reports from LiveDesign server {url}", requestContent).ConfigureAwait(false);

                var json = await getLiveReportsResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                var searchResult = JsonConvert.DeserializeObject<LiveDesignReportSearchResult>(json);

                // The needle is applied only when non-empty, so a null or "" needle returns
                // everything the server sent.
                if (!string.IsNullOrEmpty(searchQuery.TitleNeedle))
                {
                    searchResult.Results = FilterReportsByTitleNeedle(searchResult.Results, searchQuery.TitleNeedle);
                }
                return searchResult;
            }
        }

        /// <summary>
        /// Keeps reports whose trimmed title contains the needle, compared ordinally and ignoring
        /// case, and drops those with a null title. Trimming matters only when the needle touches
        /// whitespace: the title "Assay " trims to "Assay", which no longer contains "Assay ".
        /// </summary>
        internal static List<LiveReport> FilterReportsByTitleNeedle(List<LiveReport> reports, string titleNeedle)
        {
            return reports
                .Where(lr => lr.Title != null && lr.Title.Trim().IndexOf(titleNeedle, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }

        /// <summary>
        /// Refreshes a report only if needed : it won't refresh it if it's already computed
        /// </summary>
        /// <param name="liveReportId"></param>
        /// <param name="liveDesignUrl"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="jSessionId"></param>
        /// <param name="apiToken"></param>
        /// <param name="timeOutInMs"></param>
        public async virtual Task RefreshLiveReport(int liveReportId, string liveDesignUrl, string login, string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default)
        {
            // Initialization and disposal follow the same pattern as the other public methods,
            // with the token bounding the single POST below.
            var (timeoutToken, timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            try
            {
                // Built from liveDesignUrl without SanitizeLiveDesignServerUrl.
                string refreshUrl = liveDesignUrl + "/livedesign/api/live_reports/refresh_results";

                var request = new RefreshResultsRequest();
                // The id is sent as a string, so the body carries a one-element list of report
                // ids.
                request.LiveReportIds.Add(liveReportId.ToString());

                // Only the status is checked, and the response body is not read.
                var response = await LiveDesignHttpClient.PostAsync(refreshUrl, new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                await response.EnsureSuccessStatusCodeAndGetErrorContent($"Error while  refreshing live report {liveReportId} from LiveDesign server {liveDesignUrl}").ConfigureAwait(false);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }
    }
}
