/*
 * Fetches attachments, attachment metadata, the current user and tokens from the server over HTTP,
 * as one part of the model class. Most methods follow the same steps. They await
 * InitializeClientAndGetTimeoutToken with the caller's credentials and timeout, then send through
 * LiveDesignHttpClient with the returned token. They pass the response to
 * EnsureSuccessStatusCodeAndGetErrorContent, so a failure surfaces as an exception carrying its
 * status and body, and they dispose the returned token source in a finally block.
 * GetAttachmentFile is the core download; the bytes, string, stream and write-to-file variants
 * call it and differ only in how they use its content. GetAccessToken skips that initialisation
 * and authorises with a bearer header instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.LiveDesign.Client.Attachments;
using Seltezo.LiveDesign.Client.LiveReports;
using Seltezo.LiveDesign.Client.Users;
using Seltezo.LiveDesign.Client.Utils;
using log4net;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public partial class LiveDesignModel
    {
        /// <summary>
        /// Static, so one logger is shared by every instance; request progress is logged at debug
        /// level.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignModel));
        

        /// <summary>
        /// Use full http url (including http(s) since regex will not resolve for http only.
        /// </summary>
        private static readonly Regex ServerUrlRegex = new Regex(@"^(?<serverUrl>http[s]*://.+)/livedesign/.+",
            RegexOptions.Compiled);

        /// <summary>
        /// Matches any run of decimal digits anywhere in a string, for example "42" in "v42a",
        /// because the pattern is not anchored.
        /// </summary>
        private static readonly Regex NumericRegex = new Regex(@"[0-9]+", RegexOptions.Compiled);

        /// <summary>
        /// Built once for the type and shared, so every caller passing these settings uses the same
        /// LiveDesignReportJsonContractResolver instance.
        /// </summary>
        private static readonly JsonSerializerSettings LiveDesignReportJsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new LiveDesignReportJsonContractResolver()
        };

        /// <summary>
        /// These are static readonly strings rather than const, so their values are read at run
        /// time instead of being copied into code that references them.
        /// </summary>
        public static readonly string HideGlobalProjectConfigLabel = "HIDE_GLOBAL_PROJECT";
        public static readonly string BackendReadsHideGlobalProjectFlagConfigLabel =
            "ENABLE_IMPROVEMENT_FOR_SS_36610_MAKE_BACKEND_READ_HIDE_GLOBAL_PROJECT_FLAG";
        public static readonly string DefaultColumnId = "ID";
        
        /// <summary>
        /// Media type given to every JSON request body built here, such as the metadata search
        /// POST.
        /// </summary>
        public static readonly string ApplicationJsonMediaTypeName = "application/json";

        /// <summary>
        /// Protected and not readonly, so derived classes can change these poll delays at run time;
        /// both start at 1000 ms, one second.
        /// </summary>
        protected static int ManageColumnPollIntervalInMs = 1000;
        protected static int UpdateLiveReportPollIntervalInMs = 1000;

        /// <summary>
        /// Downloads one attachment and returns the response content for the caller to read. The
        /// default timeout is 6 * 1000 * 60 = 360000 ms, which is six minutes. Only the exact,
        /// case-sensitive requestType "COMPRESSED_DATA_HASH" adds the request_type query. Any other
        /// value, null included, requests the plain attachment URL.
        /// </summary>
        public virtual async Task<HttpContent> GetAttachmentFile(string attachmentId,
            string liveDesignServerUrl,
            string login, string password,
            string jSessionId, string apiToken,
            string requestType = "COMPRESSED_DATA_HASH",
            int timeoutInMs = 6 * 1000 * 60, CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) =
                await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password,
                        jSessionId, apiToken, timeoutInMs, cancellationToken)
                    .ConfigureAwait(false);

            // The token source from initialisation is disposed in finally whether the request
            // succeeds or throws, so it lives only for the duration of this call.
            try
            {
                Logger.Debug(
                    $"Connexion to livedesign server {liveDesignServerUrl} OK. Timeout is {timeoutInMs} ms");
                Logger.Debug($"Getting attachment {attachmentId}.");
                HttpResponseMessage dataResponse;
                if (requestType == "COMPRESSED_DATA_HASH")
                {
                    dataResponse = await LiveDesignHttpClient
                        .GetAsync(SanitizeLiveDesignServerUrl(liveDesignServerUrl)+$@"/livedesign/api/attachment/{attachmentId}"+"?request_type=COMPRESSED_DATA_HASH", timeoutToken)
                        .ConfigureAwait(false);
                }
                else
                {
                    dataResponse = await LiveDesignHttpClient
                        .GetAsync(SanitizeLiveDesignServerUrl(liveDesignServerUrl) + $@"/livedesign/api/attachment/{attachmentId}", timeoutToken)
                        .ConfigureAwait(false);
                }

                // Throws on a non-success status, with the status, reason, request and body
                // attached to the exception's Data, so failed content is never returned.
                await dataResponse.EnsureSuccessStatusCodeAndGetErrorContent($@"Export request for attachment {attachmentId} has ended with error")
                    .ConfigureAwait(false);
                // The response itself is not disposed here, so its content stays readable by the
                // caller.
                return dataResponse.Content;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Reads the whole attachment into memory; it takes the same parameters and throws the same
        /// failures as GetAttachmentFile.
        /// </summary>
        public virtual async Task<byte[]> GetAttachmentFileAsBytes(string attachmentId,
            string liveDesignServerUrl,
            string login, string password,
            string jSessionId, string apiToken,
            string requestType = "COMPRESSED_DATA_HASH",
            int timeoutInMs = 6 * 1000 * 60, CancellationToken cancellationToken = default)
        {
            return await (await GetAttachmentFile(attachmentId, liveDesignServerUrl, login, password, jSessionId, apiToken, requestType, timeoutInMs, cancellationToken)
                .ConfigureAwait(false)).ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Decodes the attachment body as text, using the charset from the response's Content-Type
        /// header when one is given.
        /// </summary>
        public virtual async Task<string> GetAttachmentFileAsString(string attachmentId,
            string liveDesignServerUrl,
            string login, string password,
            string jSessionId, string apiToken,
            string requestType = "COMPRESSED_DATA_HASH",
            int timeoutInMs = 6 * 1000 * 60, CancellationToken cancellationToken = default)
        {
            return await (await GetAttachmentFile(attachmentId, liveDesignServerUrl, login, password, jSessionId, apiToken, requestType, timeoutInMs, cancellationToken)
                .ConfigureAwait(false)).ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a stream over the downloaded content; disposing that stream is left to the
        /// caller.
        /// </summary>
        public virtual async Task<Stream> GetAttachmentFileAsStream(string attachmentId,
            string liveDesignServerUrl,
            string login, string password,
            string jSessionId, string apiToken,
            string requestType = "COMPRESSED_DATA_HASH",
            int timeoutInMs = 6 * 1000 * 60, CancellationToken cancellationToken = default)
        {
            return await (await GetAttachmentFile(attachmentId, liveDesignServerUrl, login, password, jSessionId, apiToken, requestType, timeoutInMs, cancellationToken)
                .ConfigureAwait(false)).ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads an attachment and writes it to filePath, replacing any existing file. It logs
        /// the time taken by the download, by the write and by the whole operation.
        /// </summary>
        public virtual async Task GetAttachmentFileAndWriteIt(string attachmentId, string filePath, string liveDesignServerUrl,
            string login, string password, string jSessionId, string apiToken, string requestType = "COMPRESSED_DATA_HASH",
            int timeoutInMs = 6 * 1000 * 60, CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) =
                await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password,
                        jSessionId, apiToken, timeoutInMs, cancellationToken)
                    .ConfigureAwait(false);


            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                // Deleting first is required because FileMode.CreateNew throws IOException when
                // the file already exists.
                if (File.Exists(filePath))
                {
                    Logger.Debug($"Result file {filePath} already exists. Deleting it.");
                    File.Delete(filePath);
                }

                Logger.Debug("Generating result file from webstream.");

                // The file is created before the download starts, so if the download throws, an
                // empty file is left at filePath once the using block closes it.
                using (var fileStream = new FileStream(filePath, FileMode.CreateNew))
                {
                    var stopwatchGetFile = new Stopwatch();
                    stopwatchGetFile.Start();

                    // The inner call gets the outer timeoutToken as its cancellation token and
                    // runs its own initialisation and request. The whole body is held in memory
                    // before anything is written.
                    byte[] fileBytesArray = await GetAttachmentFileAsBytes(attachmentId,
                            liveDesignServerUrl, login, password, jSessionId, apiToken, requestType, timeoutInMs, timeoutToken)
                        .ConfigureAwait(false);

                    stopwatchGetFile.Stop();
                    Logger.Debug($"Time elapsed: {stopwatchGetFile.ElapsedMilliseconds}; {stopwatchGetFile.Elapsed}");

                    var stopwatchWrite = new Stopwatch();
                    stopwatchWrite.Start();

                    await
                        fileStream.WriteAsync(fileBytesArray, 0, fileBytesArray.Length)
                            .ConfigureAwait(false);

                    stopwatchWrite.Stop();
                    Logger.Debug(
                        $"Time elapsed: {stopwatchWrite.ElapsedMilliseconds}; {stopwatchWrite.Elapsed}");
                }

                Logger.Debug(
                    $"Result file {filePath} generated from webstream.");
                stopwatch.Stop();
                Logger.Debug($"Time elapsed: {stopwatch.ElapsedMilliseconds}; {stopwatch.Elapsed}");
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Looks up one attachment by id through the search overload and returns the entry whose Id
        /// equals attachmentId exactly. A null result or a missing match throws
        /// AttachmentNotFoundException, so this method never returns null.
        /// </summary>
        public virtual async Task<AttachmentMetadata> GetAttachmentMetadata(string attachmentId,
            string liveDesignUrl, string login, string password, string jSessionId, string apiToken,
            int timeOutInMs = 6 * 1000 * 60, CancellationToken cancellationToken = default)
        {
            var request = new AttachmentMetadataSearchRequest(new AttachmentIdQuery
            {
                AttachmentIds = new List<string>()
                {
                    attachmentId
                }
            });

            return (await GetAttachmentMetadata(request, liveDesignUrl, login, password,
                    jSessionId, apiToken, timeOutInMs, cancellationToken)
                .ConfigureAwait(false))?.FirstOrDefault(a => a.Id == attachmentId)
                ?? throw new AttachmentNotFoundException(attachmentId);
        }

        /// <summary>
        /// Posts the search request as a UTF-8 JSON body and returns the matching metadata entries.
        /// </summary>
        public virtual async Task<IEnumerable<AttachmentMetadata>> GetAttachmentMetadata(AttachmentMetadataSearchRequest request, string liveDesignUrl,
            string login, string password, string jSessionId, string apiToken, int timeOutInMs = 6 * 1000 * 60,
            CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) =
                    await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password,
                            jSessionId, apiToken, timeOutInMs, cancellationToken)
                        .ConfigureAwait(false);

            try
            {
                // Like the other requests, this URL is passed through
                // SanitizeLiveDesignServerUrl before the path is appended.
                var response = await LiveDesignHttpClient.PostAsync(SanitizeLiveDesignServerUrl(liveDesignUrl) + $@"/livedesign/api/attachment/search",
                        new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, ApplicationJsonMediaTypeName),
                        timeoutToken)
                    .ConfigureAwait(false);

                // The request is serialized a second time here only so it can appear in the error
                // message.
                await response.EnsureSuccessStatusCodeAndGetErrorContent("Failed to get attachment metadata for following request:\n    " +
                                                      $"{JsonConvert.SerializeObject(request)}")
                    .ConfigureAwait(false);

                var attachmentMetadataResponse = JsonConvert
                    .DeserializeObject<AttachmentMetadataSearchResponse>(await response.Content
                        .ReadAsStringAsync().ConfigureAwait(false));

                // A reply without Results yields Enumerable.Empty, so callers can enumerate the
                // result without a null check.
                if (attachmentMetadataResponse.Results is not null)
                {
                    return attachmentMetadataResponse.Results;
                }

                return Enumerable.Empty<AttachmentMetadata>();
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Returns the user that the given credentials authenticate as, deserialized from the JSON
        /// body.
        /// </summary>
        public virtual async Task<LiveDesignUser> GetLiveDesignCurrentUser(string liveDesignServerUrl,
            string login,
            string password,
            string jSessionId,
            string apiToken,
            int timeoutInMs = 6 * 1000 * 60,
            CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) =
                await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password,
                        jSessionId, apiToken, timeoutInMs, cancellationToken)
                    .ConfigureAwait(false);

            try
            {
                // _dc carries the current Unix time in milliseconds, so the request URL changes
                // every millisecond and a cached reply is not reused for it.
                var getCurrentUserResponse = await LiveDesignHttpClient.GetAsync(
                        $"{SanitizeLiveDesignServerUrl(liveDesignServerUrl)}/livedesign/api/users/current?_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}",
                        timeoutToken)
                    .ConfigureAwait(false);

                 await getCurrentUserResponse.EnsureSuccessStatusCodeAndGetErrorContent($"Error while getting current user from LiveDesign server {liveDesignServerUrl}")
                    .ConfigureAwait(false);


                return JsonConvert.DeserializeObject<LiveDesignUser>(
                    await getCurrentUserResponse.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }
        
        /// <summary>
        /// Exchanges apiToken for an access token by putting it in a Bearer Authorization header on
        /// this one request message. No timeout token is created here; the caller's
        /// cancellationToken is passed straight through. The raw response body is returned without
        /// parsing.
        /// </summary>
        public virtual async Task<string> GetAccessToken(string liveDesignServerUrl, string apiToken, CancellationToken cancellationToken = default)
        {            
            var request = new HttpRequestMessage(HttpMethod.Get,$@"{SanitizeLiveDesignServerUrl(liveDesignServerUrl)}/livedesign/api/tokens/generate_access");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiToken);
            var response = await LiveDesignHttpClient
                .SendAsync(request, cancellationToken)
                .ConfigureAwait(false);
            await response.EnsureSuccessStatusCodeAndGetErrorContent("Error while getting access token for SSO authentication")
                .ConfigureAwait(false);
            
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Requests a refresh token after initialising with login, password and jSessionId but a
        /// null apiToken. The default timeout is 10000 ms, ten seconds, well below the six minutes
        /// used by the other calls. The raw body is returned as is.
        /// </summary>
        public virtual async Task<string> GetApiToken(string liveDesignServerUrl,
            string login,
            string password,
            string jSessionId,
            int timeoutInMs = 10000,
            CancellationToken cancellationToken = default) 
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) =
                await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password,
                        jSessionId, null, timeoutInMs, cancellationToken)
                    .ConfigureAwait(false);

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get,$@"{SanitizeLiveDesignServerUrl(liveDesignServerUrl)}/livedesign/api/tokens/generate_refresh");
                var response = await LiveDesignHttpClient
                    .SendAsync(request, timeoutToken)
                    .ConfigureAwait(false);
                await response.EnsureSuccessStatusCodeAndGetErrorContent("Error while getting access token for SSO authentication")
                    .ConfigureAwait(false);
                
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }
    }
}
