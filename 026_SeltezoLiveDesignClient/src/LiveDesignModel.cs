/*
 * Wraps one shared HttpClient for talking to a LiveDesign server. It authenticates once per
 * client, using a JSESSIONID cookie, a bearer token obtained from an API token, or a login and
 * password, then sends configuration, project, generic GET and async-task polling requests.
 * Requests that need a session first go through InitializeClientAndGetTimeoutToken. That method
 * runs CheckConnection, retries once on a freshly built client if a session already existed, and
 * returns a linked timeout token whose source the caller disposes. The client, handler, cookie
 * container and Authenticated flag are instance state shared by every call; CreateHttpClient
 * replaces them together under HttpClientLock and resets Authenticated, so the next check logs in
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;
using Seltezo.LiveDesign.Client.LiveDesignServer;
using Seltezo.LiveDesign.Client.Search;
using Seltezo.LiveDesign.Client.Utils;
using Seltezo.Framework.Path;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Seltezo.LiveDesign.Client.Directory.Search;
using Seltezo.LiveDesign.Client.Tasks;
using Seltezo.LiveDesign.Client.Tasks.Search;

namespace Seltezo.LiveDesign.Client
{
    public partial class LiveDesignModel
    {
        #region Fields and properties

        /// <summary>
        /// Validated in the constructor by TempPathUtils and readonly, so it stays fixed for the
        /// lifetime of the instance.
        /// </summary>
        protected readonly string TempFolder;
        /// <summary>
        /// Attached to LiveDesignHttpHandler, so JSESSIONID cookies set by login responses, or
        /// added from a supplied session id, land here and are read back by GetJSessionId and the
        /// login check. It is replaced by a new, empty container whenever the client is recreated.
        /// </summary>
        internal CookieContainer LiveDesignCookieContainer;
        /// <summary>
        /// Created lazily by CreateHttpClient and reused for every request. A bearer token obtained
        /// from an API token is stored in its default headers, so it lasts until the client is
        /// replaced.
        /// </summary>
        internal HttpClient LiveDesignHttpClient;
        internal HttpClientHandler LiveDesignHttpHandler;
        /// <summary>
        /// Becomes true only after a successful ping in CheckConnectionAndGetHttpResponse and is
        /// reset to false by CreateHttpClient. While it is true, credential handling is skipped and
        /// only the ping is sent.
        /// </summary>
        protected bool Authenticated;
        private readonly SemaphoreSlim _concurrencySemaphore = new SemaphoreSlim(4, 4);

        /// <summary>
        /// Delay between async task status polls; also used to turn a millisecond timeout into a
        /// count of polls.
        /// </summary>
        private const int DefaultPollingIntervalMs = 1000;
        private const int MaxPollingAttempts = 60; // 60 seconds default

        /// <summary>
        /// Polls of DefaultPollingIntervalMs that fit in the caller's timeout, MaxPollingAttempts at least.
        /// </summary>
        private static int PollingAttemptsFor(int timeoutInMs) => Math.Max(MaxPollingAttempts, timeoutInMs / DefaultPollingIntervalMs);
        /// <summary>
        /// Starts as version 0.0, so until a connection check reads the server's about info, every
        /// version test treats the server as older than 2024.3.
        /// </summary>
        public virtual Version LiveDesignServerVersion { get; set; } = new Version();

        protected readonly object
            HttpClientLock = new object(); // Use instance fields instead of static to avoid issues with multiple instances

        #endregion

        /// <summary>
        /// Whatever folder TempPathUtils validates and returns for the given value, including an
        /// empty one, is kept in TempFolder.
        /// </summary>
        public LiveDesignModel(string tempFolder = "")
        {
            TempFolder = TempPathUtils.ValidateAndGetTempFolder(tempFolder);
        }

        /// <summary>
        /// The result depends on LiveDesignServerVersion, which only
        /// CheckConnectionAndGetHttpResponse sets, from the about endpoint.
        /// </summary>
        protected virtual bool Is2024_3VersionOrGreater()
        {
            return LiveDesignServerVersion >= new Version(2024, 3, 0);
        }

        internal virtual string SerializeFreeformColumnForServer(FreeformColumn column)
        {
            // Converts the column with Json.NET's default serializer into a JObject, so a property
            // can be dropped before the string is produced.
            JObject jsonColumn = JObject.FromObject(column, JsonSerializer.CreateDefault());
            // Servers older than 2024.3 get the column without its active key; with the recorded
            // version 2024.2, or the default 0.0, an object holding active loses that key.
            if (!Is2024_3VersionOrGreater())
            {
                jsonColumn.Remove("active");
            }

            // Compact output, with no indentation or line breaks.
            return jsonColumn.ToString(Formatting.None);
        }

        /// <summary>
        /// Splits rows on Environment.NewLine and cells on every comma, with no handling of quotes,
        /// and trims each cell.
        /// </summary>
        protected virtual List<List<string>> ParseCsv(string csvData)
        {
            List<List<string>> csvMatrix = new List<List<string>>();
            // StringSplitOptions.None keeps empty rows, so text that ends with a newline yields a
            // final row holding one empty cell.
            foreach (string line in csvData.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
            {
                string[] lineColValues = line.Split(',');
                for (int lc = 0; lc < lineColValues.Length; lc++)
                {
                    lineColValues[lc] = lineColValues[lc].Trim();
                    // A cell made only of two double quotes becomes empty; for example the row a,
                    // "" ,b becomes the cells a, an empty string and b after trimming.
                    if (lineColValues[lc] == "\"\"")
                        lineColValues[lc] = "";
                }

                csvMatrix.Add(new List<string>(lineColValues));
            }

            return csvMatrix;
        }

        /// <summary>
        /// Builds the shared client, handler and cookie container only when no client exists yet;
        /// forceRecreate replaces all three even when one exists.
        /// </summary>
        protected virtual void CreateHttpClient(bool forceRecreate = false)
        {
            // Ensure thread-safety when creating or recreating the HTTP client
            if (LiveDesignHttpClient == null ||
                forceRecreate) // force recreation if forceRecreate parameter is true or if LiveDesignHttpClient is null
            {
                lock (HttpClientLock) // Lock to prevent multiple threads from creating the HTTP client simultaneously
                {
                    // Double-check locking pattern to avoid unnecessary recreation
                    if (LiveDesignHttpClient != null && !forceRecreate)
                    {
                        return; // If another thread has recreated the client, we can skip recreation
                    }

                    // Force reauthentication for new client
                    Authenticated = false;
                    // Clearing Authenticated above means the next
                    // CheckConnectionAndGetHttpResponse sends credentials again, because the new
                    // container holds no session cookie and the new client has no bearer header.
                    Logger.Debug(
                        string.Format("Creating a new httpclient from appdomain {0}", AppDomain.CurrentDomain.Id));
                    // ServicePointManager settings are static and shared across the whole
                    // application domain, not just this instance; SystemDefault leaves the choice
                    // of TLS version to the operating system.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                    LiveDesignCookieContainer = new CookieContainer();
                    // Cookies go through the shared container. The certificate callback accepts a
                    // server certificate only when there are no SSL policy errors. Redirects are
                    // not followed, so a redirect response reaches the caller as is.
                    LiveDesignHttpHandler = new HttpClientHandler()
                    {
                        CookieContainer = LiveDesignCookieContainer,
                        UseCookies = true,
                        PreAuthenticate = true,
                        ServerCertificateCustomValidationCallback = (HttpRequestMessage message,
                            X509Certificate2 certificate,
                            X509Chain chain,
                            System.Net.Security.SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None,
                        AllowAutoRedirect = false
                    };
                    LiveDesignHttpClient = new HttpClient(LiveDesignHttpHandler);
                    // Every request from this client asks for no caching; most requests below also
                    // append a _dc timestamp to their URLs.
                    LiveDesignHttpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue()
                    {
                        NoCache = true
                    };
                    //Set 10 max http connections open simultaneously to avoid LiveDesign server overload
                    ServicePointManager.DefaultConnectionLimit = 10;
                }
            }
        }

        /// <summary>
        /// Gets a JSESSIONID
        /// </summary>
        /// <param name="liveDesignUrl"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<string> GetJSessionId(string liveDesignUrl, string login = "", string password = "",
            CancellationToken cancellationToken = default)
        {
            // The token in the tuple is not needed here; the using only disposes the timeout
            // source. Initializing authenticates, which fills the cookie container for this URL.
            using ((await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password, string.Empty, string.Empty, cancellationToken: cancellationToken).ConfigureAwait(false)).TimeoutCts)
            {
                // Returns the JSESSIONID cookie stored for the given URL, read through the
                // GetCookieValue helper.
                return LiveDesignCookieContainer
                    .GetCookies(new Uri(liveDesignUrl ?? "")).GetCookieValue("JSESSIONID");
            }
        }

        /// <summary>
        /// Gets a JSESSIONID synchronously.
        /// WARNING: This method blocks on async operations and should be avoided as it may cause deadlocks.
        /// Use the async version GetJSessionId instead.
        /// </summary>
        [Obsolete("Use GetJSessionId instead. This method risks deadlocks.")]
        public virtual string GetJSessionIdSync(string liveDesignUrl, string login, string password)
        {
            // Runs the async call on a thread-pool thread and blocks until it completes;
            // GetAwaiter().GetResult() rethrows the exception itself rather than an
            // AggregateException.
            return Task.Run(() => GetJSessionId(liveDesignUrl, login, password)).GetAwaiter().GetResult();
        }

        
        /// <summary>
        /// Makes sure the client exists and is authenticated before a request, then returns a token
        /// that fires after timeOutInMs or when the caller cancels. The caller owns the returned
        /// source and must dispose it.
        /// </summary>
        protected virtual async Task<(CancellationToken TimeoutToken, CancellationTokenSource TimeoutCts)> InitializeClientAndGetTimeoutToken (string liveDesignUrl, string login, string password,
             string jSessionId, string apiToken,int timeOutInMs = 360000, CancellationToken cancellationToken = default)
        {
            // Records whether a session was already established before this call; only then is a
            // failed check given one retry on a new client.
            bool currentAuthenticationState = Authenticated;
            try
            {
                // timeOutInMs is passed on as the login timeout; the ping inside the check is
                // bounded only by cancellationToken.
                await CheckConnection(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // If error occurs, maybe try recreating the HttpClient for the next attempt
                // This can also force reauthentication if needed
                // This can be triggered by cancellation
                if (currentAuthenticationState)
                {
                    // A session that had been authenticated but now fails gets one retry on a
                    // brand-new client, which resets Authenticated and so sends the credentials
                    // again; if the retry throws, that exception propagates.
                    CreateHttpClient(forceRecreate: true);
                    await CheckConnection(liveDesignUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken)
                        .ConfigureAwait(false);
                }
                else
                {
                    // With no earlier session there is nothing to refresh, so the original
                    // exception is rethrown with its stack trace.
                    throw;
                }
            }

            // The timeout starts only after the connection check has finished, so time spent
            // logging in does not count against the request that follows. With the default 360000
            // ms, the token cancels six minutes after this line unless the caller cancels first.
            CancellationTokenSource timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCts.CancelAfter(timeOutInMs);
            return (timeoutCts.Token, timeoutCts);
        }


        /// <summary>
        /// Searches for LiveDesign configuration
        /// specific properties on LiveDesign server given
        /// in params.
        /// </summary>
        /// <param name="propertySearchRequest">The request to send for searching for properties</param>
        /// <param name="liveDesignServerUrl">The url for LiveDesign, in the form https://livedesign.example</param>
        /// <param name="login">The login you wnat to use to connect to LiveDesign</param>
        /// <param name="password">The equivalent password</param>
        /// <param name="jSessionId">It you already Have a JsessionId a JSESSIONID</param>
        /// <param name="apiToken">Or a Refresh token that can be safely stored</param>
        /// <param name="timeoutInMs">A timeout in ms</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<LiveDesignPropertySearchResponse> SearchLiveDesignConfigurationProperties(LiveDesignPropertySearchRequest propertySearchRequest,
            string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken,  int timeoutInMs = 360000,
            CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken,
                       timeoutInMs, cancellationToken).ConfigureAwait(false);
            // Disposing the source at the end of the block also stops its pending CancelAfter
            // timer.
            using (timeoutCts)
            {

                string requestContent = JsonConvert.SerializeObject(propertySearchRequest);
                // The request is sent as UTF-8 JSON. _dc carries the current Unix time in
                // milliseconds, so each URL is unique and not served from a cache.
                HttpResponseMessage
                    getPropertiesResponse = await LiveDesignHttpClient.PostAsync(
                        string.Format("{0}/livedesign/api/config/search?_dc={1}",
                            SanitizeLiveDesignServerUrl(liveDesignServerUrl), DateTimeOffset.Now.ToUnixTimeMilliseconds()),
                        new StringContent(requestContent,
                            Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                // The status is checked before the body is parsed, with an error message naming
                // the server.
                await getPropertiesResponse.EnsureSuccessStatusCodeAndGetErrorContent(
                    "Error while searching configuration properties from LiveDesign server " + liveDesignServerUrl).ConfigureAwait(false);
                LiveDesignPropertySearchResponse getPropertiesResponseObj =
                    JsonConvert.DeserializeObject<LiveDesignPropertySearchResponse>(await getPropertiesResponse.Content
                            .ReadAsStringAsync()
                        .ConfigureAwait(false));
                // A body that is empty or the literal null deserializes to null, which is reported
                // as an ApplicationException instead of being returned.
                if (getPropertiesResponseObj == null)
                {
                    throw new ApplicationException(
                        "No configuration properties gotten from LiveDesign. Please contact administrators.");
                }

                return getPropertiesResponseObj;
            }
        }
        /// <summary>
        /// Gets live design configuration properties for specified server
        /// </summary>
        /// <param name="liveDesignServerUrl"></param>
        /// <param name="timeoutInMs">Default timeout is 10s</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<List<LiveDesignProperty>> GetLiveDesignConfigurationProperties(
            string liveDesignServerUrl, int timeoutInMs = 10000, CancellationToken cancellationToken = default)
        {
            // Unlike the other requests, this one does not authenticate; it only ensures a client
            // exists, so it can run before any login, as IsSsoEnabled does.
            CreateHttpClient();
            using (CancellationTokenSource cancellationTokenFactory =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                // The default is 10000 ms; the linked source cancels on whichever comes first, the
                // timeout or the caller's token.
                cancellationTokenFactory.CancelAfter(timeoutInMs);
                CancellationToken timeoutToken = cancellationTokenFactory.Token;
                HttpResponseMessage getPropertyResponse =
                    await LiveDesignHttpClient.GetAsync(
                        string.Format("{0}/livedesign/api/config?_dc={1}", SanitizeLiveDesignServerUrl(
                            liveDesignServerUrl), DateTimeOffset.Now.ToUnixTimeMilliseconds()), timeoutToken).ConfigureAwait(false);
                await getPropertyResponse.EnsureSuccessStatusCodeAndGetErrorContent(
                    "Error while getting configuration properties from LiveDesign server " + liveDesignServerUrl).ConfigureAwait(false);
                List<LiveDesignProperty> getPropertyResponseObj =
                    JsonConvert.DeserializeObject<List<LiveDesignProperty>>(await getPropertyResponse.Content
                        .ReadAsStringAsync().ConfigureAwait(false));
                // The same null rule as the search method applies here.
                if (getPropertyResponseObj == null)
                {
                    throw new ApplicationException(
                        "No configuration properties obtained from LiveDesign. Please contact administrators.");
                }

                return getPropertyResponseObj;
            }
        }

        /// <summary>
        /// Blocks on the configuration request, so SSO is detected from the config endpoint without
        /// any login.
        /// </summary>
        public virtual bool IsSsoEnabled(string liveDesignServerUrl)
        {
            try
            {
                List<LiveDesignProperty> liveDesignProperties =
                    Task.Run(() => GetLiveDesignConfigurationProperties(liveDesignServerUrl)).GetAwaiter()
                        .GetResult();

                // Takes the first property in list order whose key is either UseAuthnService or
                // UseAuthnServiceForUserLdLogin; a missing property, or one with no boolean value,
                // counts as false.
                if (liveDesignProperties.FirstOrDefault(p => p.Key == LiveDesignServerPropertyNames.UseAuthnService ||
                                                             p.Key == LiveDesignServerPropertyNames
                                                                 .UseAuthnServiceForUserLdLogin)?.AsBoolean()
                    .GetValueOrDefault() ?? false)
                {
                    // When the authn service is in use, SSO means the AuthnSamlEnabled property is
                    // true.
                    return liveDesignProperties.Any(p => p.Key == LiveDesignServerPropertyNames.AuthnSamlEnabled &&
                                                         p.AsBoolean().GetValueOrDefault());
                }

                // Otherwise SSO is decided by EnableSaml alone; for example, a list with
                // UseAuthnService false and EnableSaml true returns true.
                return liveDesignProperties.Any(p =>
                    p.Key == LiveDesignServerPropertyNames.EnableSaml && p.AsBoolean().GetValueOrDefault());
            }
            catch (Exception ex)
            {
                // Any failure, such as a timeout or an HTTP error, is logged and reported as SSO
                // disabled.
                Logger.Warn("Error while checking if SSO is enabled", ex);
            }

            return false;
        }

        /// <summary>
        /// Gets project metadata on LiveDesign server.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="liveDesignServerUrl"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="jSessionId"></param>
        /// <param name="apiToken"></param>
        /// <param name="timeoutInSeconds"></param>
        /// <returns></returns>
        /// <exception cref="ApplicationException"></exception>
        [Obsolete("Use GetProjectMetadata instead. This method risks deadlocks.")]
        public virtual LiveDesignProject GetProjectMetadataSync(int projectId, string liveDesignServerUrl, string login,
            string password, string jSessionId, string apiToken, int timeoutInSeconds = 360)
        {
            try
            {
                // Seconds become milliseconds by multiplying by DefaultPollingIntervalMs, which is
                // 1000, so the default 360 gives 360000 ms. No caller token exists here, so only
                // the timeout can stop the call.
                return Task.Run(() => GetProjectMetadata(projectId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInSeconds * DefaultPollingIntervalMs)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Failures are logged and turned into a null result instead of an exception, so
                // callers must check for null.
                Logger.Error("Error while getting Project metadata synchronously", ex);
                return null;
            }
        }

        /// <summary>
        /// Gets project metadata on LiveDesign server.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="liveDesignServerUrl"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="jSessionId"></param>
        /// <param name="apiToken"></param>
        /// <param name="timeOutInMs"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="ApplicationException"></exception>
        public virtual async Task<LiveDesignProject> GetProjectMetadata(int projectId, string liveDesignServerUrl, string login,
            string password, string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
            using (timeoutCts)
            {
                // projectId goes straight into the path; project 42, for example, fetches
                // /livedesign/api/projects/42 with a _dc timestamp.
                HttpResponseMessage getProjectResponse = await LiveDesignHttpClient.GetAsync(
                        string.Format("{0}/livedesign/api/projects/{1}?_dc={2}",
                            SanitizeLiveDesignServerUrl(liveDesignServerUrl), projectId, DateTimeOffset.Now.ToUnixTimeMilliseconds()),
                        timeoutToken).ConfigureAwait(false);
                await getProjectResponse.EnsureSuccessStatusCodeAndGetErrorContent($"Error while getting project id {projectId} metadata.").ConfigureAwait(false);
                string jsonProjectObject = await getProjectResponse.Content
                    .ReadAsStringAsync().ConfigureAwait(false);
                // A body of literal null yields a null project rather than an exception, unlike
                // the configuration methods.
                return JsonConvert.DeserializeObject<LiveDesignProject>(jsonProjectObject);
            }
        }



        /// <summary>
        /// Gets a <see cref="HttpResponseMessage"/> from an
        /// url and authenticates if needed before each request
        /// </summary>
        /// <param name="url">The url to get from</param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="jSessionId"></param>
        /// <param name="apiToken"></param>
        /// <param name="timeOutInMs"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>the http response as a string</returns>
        public virtual async Task<HttpResponseMessage> GetAsync(string url, string login, string password,
             string jSessionId, string apiToken, int timeOutInMs = 360000, CancellationToken cancellationToken = default)
        {
            // ServerUrlRegex must capture a serverUrl group. That base URL is used for
            // authentication, while the full url is requested unchanged.
            Match match = ServerUrlRegex.Match(url);
            if (match.Success)
            {
                string liveDesignServerUrl = match.Groups["serverUrl"].Value;
                (var timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
                // With the default completion option the body is buffered before the source is
                // disposed. The returned response belongs to the caller.
                using (timeoutCts)
                {
                    try {
                        return await
                            LiveDesignHttpClient.GetAsync(url, timeoutToken).ConfigureAwait(false);
                    } catch (Exception ex) {
                        // Only failures of the request itself are logged here; authentication
                        // failures above propagate without this log entry.
                        Logger.Error($"Error while getting {url}", ex);
                        throw;
                    }
                }
            }

            // A URL that does not match gets a local 404 response and no network call, so callers
            // see a status rather than an exception.
            return new HttpResponseMessage(HttpStatusCode.NotFound)
            {Content = new StringContent("Url is not related to LiveDesign server.")};
        }

        /// <summary>
        /// Works like the previous overload but passes completionOption through, and its catch also
        /// covers authentication, so those failures are logged too.
        /// </summary>
        public virtual async Task<HttpResponseMessage> GetAsync (string url, HttpCompletionOption completionOption, string login, string password,  string jSessionId = "", string apiToken = "", int timeOutInMs = 360000, CancellationToken cancellationToken = default) {
            Match match = ServerUrlRegex.Match(url);
            if (match.Success)
            {
                string liveDesignServerUrl = match.Groups["serverUrl"].Value;
                try
                {
                    (var timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);
                    using (timeoutCts) {
                        // With ResponseHeadersRead the call returns once the headers arrive, and
                        // the caller reads the body after the timeout source has been disposed.
                        return await
                            LiveDesignHttpClient.GetAsync(url, completionOption, timeoutToken).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error while getting {url}", ex);
                    throw;
                }
            }

            return new HttpResponseMessage(HttpStatusCode.NotFound)
            {Content = new StringContent("Url is not related to LiveDesign server.")};
        }
        /// <summary>
        /// Check connection to the LiveDesign server to see if the authentication setup is correct.
        /// </summary>
        /// <param name="liveDesignServerUrl">The base URL of the LiveDesign server, e.g. https://livedesign.example </param>
        /// <param name="login">The login of the user.</param>
        /// <param name="password">The password of the user with the login.</param>
        /// <param name="jSessionId">The JSESSIONID of the user, e.g. for connection with SSO.</param>
        /// <param name="apiToken">The API token of the user, e.g. for connection with SSO.</param>
        /// <param name="exportTimeout">The timeout with which the connection check is aborted. </param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The HTTP response.</returns>
        /// <exception cref="AuthenticationException">If the authentication is incorrectly set up or the user cannot be authenticated with the credentials.</exception>
        /// <exception cref="TimeoutException">If the connection check was aborted after the specified timeout.</exception>
        /// <exception cref="OperationCanceledException">If some other cancellation token.</exception>
        public virtual async Task<HttpResponseMessage> CheckConnectionAndGetHttpResponse(
            string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken,
            int exportTimeout, CancellationToken cancellationToken = default)
        {
            // Ensures a client exists; an existing client and its Authenticated state are kept.
            CreateHttpClient();
            if (!Authenticated)
            {
                // Credentials are tried in a fixed order: a supplied JSESSIONID, then an API
                // token, then login and password. The first one that is not blank wins and the
                // rest are ignored.
                if (!string.IsNullOrWhiteSpace(jSessionId))
                {
                    // The session id is not checked here; only the ping below shows whether the
                    // server accepts it. It is stored as a cookie for the sanitized server URL.
                    LiveDesignCookieContainer.Add(new Uri(SanitizeLiveDesignServerUrl(liveDesignServerUrl) ?? ""),
                        new Cookie("JSESSIONID", jSessionId));
                } else if (!string.IsNullOrWhiteSpace(apiToken)) {
                    //get access token first
                    string accessToken =
                            await GetAccessToken(liveDesignServerUrl, apiToken, cancellationToken).ConfigureAwait(false);
                    // The refresh token is exchanged for an access token, which is set as a bearer
                    // header on the shared client; a blank result raises an
                    // AuthenticationException.
                    if (!string.IsNullOrWhiteSpace(accessToken))
                    {
                        LiveDesignHttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    }
                    else
                    {
                        throw new AuthenticationException("Unable to get access token from refresh token");
                    }
                }
                else if (!string.IsNullOrWhiteSpace(login) && !string.IsNullOrWhiteSpace(password))
                {
                    // Only a placeholder for the password is written to the log.
                    string passwordToDisplay = string.IsNullOrWhiteSpace(password)
                        ? "<Empty Password>"
                        : "<Non Empty Password>";
                    Logger.Debug("Using login and password");
                    Logger.Debug("login : " + login);
                    Logger.Debug("password : " + passwordToDisplay);
                    // Form-encoded username and password fields, posted to the login endpoint.
                    HttpContent loginInfo = new FormUrlEncodedContent(new Dictionary<string, string>()
                    {
                        {"username", login},
                        {"password", password}
                    });
                    HttpRequestMessage loginMessage = new HttpRequestMessage(HttpMethod.Post,
                        new Uri(SanitizeLiveDesignServerUrl(liveDesignServerUrl) + "/livedesign/api/auth/login"))
                    {
                        Content = loginInfo
                    };
                    // exportTimeout bounds both login requests together, since they share this
                    // linked source.
                    using (CancellationTokenSource cs =
                           CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                    {
                        cs.CancelAfter(exportTimeout);
                        HttpResponseMessage loginResponse;
                        try
                        {
                            Logger.Debug($"Send login request to {loginMessage.RequestUri}");
                            loginResponse =
                                await LiveDesignHttpClient.SendAsync(loginMessage, cs.Token).ConfigureAwait(false);
                            // Cookies are looked up with the URL as given, not sanitized; a
                            // JSESSIONID here means the first endpoint created a session.
                            CookieCollection cookies = LiveDesignCookieContainer.GetCookies(new Uri(liveDesignServerUrl));
                            // A failed status or a missing JSESSIONID cookie switches to the authn
                            // login endpoint, which gets the same credentials in a new form
                            // content object. A non-success status there makes
                            // EnsureSuccessStatusCode throw HttpRequestException.
                            if (!loginResponse.IsSuccessStatusCode ||
                                string.IsNullOrWhiteSpace(cookies.GetCookieValue("JSESSIONID")))
                            {
                                Logger.Debug("No JSESSIONID cookie found, seems to be new authentication process. Complete authentication with authn endpoint");
                                loginInfo = new FormUrlEncodedContent(new Dictionary<string, string>()
                                {
                                    {"username", login},
                                    {"password", password}
                                });
                                loginResponse =
                                    await LiveDesignHttpClient.PostAsync(SanitizeLiveDesignServerUrl(liveDesignServerUrl) + "/authn/login",
                                        loginInfo, cs.Token).ConfigureAwait(false);
                                
                                loginResponse.EnsureSuccessStatusCode();
                            }
                        }
                        catch (TaskCanceledException tce)
                        {
                            // The caller's own cancellation is rethrown unchanged, so it is not
                            // mistaken for a timeout.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                Logger.Info("Operation cancelled by caller");
                                throw;
                            }

                            // Seconds are shown with decimals: an exportTimeout of 10000 gives 10
                            // and 2500 gives 2.5.
                            string message = string.Format("Login to {0} has timed out (> {1} second(s))",
                                liveDesignServerUrl, exportTimeout / 1000.0);
                            Logger.Error(message, tce);
                            // Only cancellation of the linked source, meaning exportTimeout
                            // elapsed, becomes a TimeoutException; any other TaskCanceledException
                            // is rethrown as is.
                            if (cs.Token.IsCancellationRequested)
                            {
                                throw new TimeoutException(message, tce);
                            }

                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Every other failure is logged and rethrown.
                            Logger.Error("Error when authenticating", ex);
                            throw;
                        }

                        // Checks the final login response, from whichever endpoint answered last.
                        await loginResponse.EnsureSuccessStatusCodeAndGetErrorContent(
                            "Request for login has failed for login " + login).ConfigureAwait(false);
                    }
                }
                else
                {
                    // With no session yet and no credentials of any kind, nothing is sent to the
                    // server.
                    throw new AuthenticationException(
                        "Unable to authenticate to LiveDesign server. No credentials provided");
                }
            }

            // The ping runs on every call, whether or not a session exists, and is bounded only by
            // cancellationToken, not by exportTimeout.
            HttpResponseMessage pingResponse =
                await LiveDesignHttpClient.GetAsync(SanitizeLiveDesignServerUrl(liveDesignServerUrl) +
                                                    "/livedesign/api/about", cancellationToken).ConfigureAwait(false);
            await pingResponse.EnsureSuccessStatusCodeAndGetErrorContent("Ping request has failed").ConfigureAwait(false);
            AboutInfo serverInfo = JsonConvert.DeserializeObject<AboutInfo>(
                await pingResponse.Content.ReadAsStringAsync().ConfigureAwait(false));
            // The about response supplies the version that Is2024_3VersionOrGreater compares;
            // Authenticated becomes true only here, after the ping and the parse have both
            // succeeded.
            LiveDesignServerVersion = serverInfo.VersionNumber;
            Authenticated = true;
            return pingResponse;
        }

        protected virtual string SanitizeLiveDesignServerUrl(string liveDesignServerUrl)
        {
            return liveDesignServerUrl.TrimEnd('/');
        }
        
        /// <summary>
        /// Check connection to the LiveDesign server to see if the authentication setup is correct.
        /// </summary>
        /// <param name="liveDesignServerUrl">The base URL of the LiveDesign server, e.g. https://livedesign.example </param>
        /// <param name="login">The login of the user.</param>
        /// <param name="password">The password of the user with the login.</param>
        /// <param name="jSessionId">The JSESSIONID of the user, e.g. for connection with SSO.</param>
        /// <param name="apiToken">The API token of the user, e.g. for connection with SSO.</param>
        /// <param name="exportTimeout">The timeout with which the connection check is aborted. </param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if the connection is succesful.</returns>
        /// <exception cref="AuthenticationException">If the authentication is incorrectly set up or the user cannot be authenticated with the credentials.</exception>
        /// <exception cref="TimeoutException">If the connection check was aborted after the specified timeout.</exception>
        /// <exception cref="OperationCanceledException">If some other cancellation token.</exception>
        public virtual async Task<bool> CheckConnection(string liveDesignServerUrl,
            string login, string password, string jSessionId, string apiToken, int exportTimeout = 10000, CancellationToken cancellationToken = default)
        {
            // Delegates all the work, including authentication and the version update, and reduces
            // the ping response to its success flag.
            HttpResponseMessage pingResponse = await CheckConnectionAndGetHttpResponse(liveDesignServerUrl,
                login, password, jSessionId, apiToken, exportTimeout, cancellationToken).ConfigureAwait(false);
            return pingResponse.IsSuccessStatusCode;
        }

        /// <summary>
        /// Checks if an async task has finished successfully or not
        /// </summary>
        /// <param name="liveDesignServerUrl"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="jSessionId"></param>
        /// <param name="apiToken"></param>
        /// <param name="asyncTaskId">The Id of the async task</param>
        /// <param name="timeoutInMs"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="ApplicationException"></exception>
        /// <exception cref="HttpRequestException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        protected virtual async Task<bool> CheckAsyncTaskResultsOk(string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken,
            string asyncTaskId, int timeoutInMs = 360000, CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);
            using (timeoutCts)
            {
                // Stays false unless a Finished status is seen; Failed sets it to false
                // explicitly.
                bool deleteResultsOk = false;
                // The URL, including its _dc timestamp, is built once, and the same URL is posted
                // on every poll.
                string checkRequestUrl = string.Format("{0}/livedesign/api/async_task/search?_dc={1}",
                    SanitizeLiveDesignServerUrl(liveDesignServerUrl), DateTimeOffset.Now.ToUnixTimeMilliseconds());
                // Filters by this single task id and by the three statuses listed.
                AsyncTaskSearchRequest statusRequest = new AsyncTaskSearchRequest
                {
                    SearchType = SearchType.IdStatusType,
                    IdAndStatusSearchQuery = new IdAndStatusSearchQuery
                    {
                        AsyncTaskIds = new List<string> { asyncTaskId },
                        StatusTypes = new List<AsyncTaskStatusTypes>
                            { AsyncTaskStatusTypes.Finished, AsyncTaskStatusTypes.RunningStage2, AsyncTaskStatusTypes.Failed }
                    }
                };
                string checkRequestContent = JsonConvert.SerializeObject(statusRequest);
                int attempt = 0;
                // Gives at least 60 polls, or one per second of timeout when that is larger:
                // 360000 ms gives 360 attempts and 10000 ms gives 60.
                int maxAttempts = PollingAttemptsFor(timeoutInMs);
                // Each pass posts the query, looks at the first result, then waits
                // DefaultPollingIntervalMs. The loop ends through break, a thrown exception, or
                // the token being found cancelled at this check, which returns false.
                while (!timeoutToken.IsCancellationRequested)
                {
                    timeoutToken.ThrowIfCancellationRequested();
                    try
                    {
                        HttpResponseMessage checkResponse = await LiveDesignHttpClient.PostAsync(checkRequestUrl,
                            new StringContent(checkRequestContent,
                                Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                        await checkResponse.EnsureSuccessStatusCodeAndGetErrorContent(
                            "Error while checking status for async task with Id " + asyncTaskId).ConfigureAwait(false);
                        AsyncTaskSearchResponse
                            taskSearchResponse = JsonConvert.DeserializeObject<AsyncTaskSearchResponse>(
                                await checkResponse.Content.ReadAsStringAsync().ConfigureAwait(false));
                        // A null response throws, but the general catch below logs it as a warning
                        // and polling continues.
                        if (taskSearchResponse == null)
                        {
                            throw new ApplicationException(
                                "No results obtained from checked delete result task operation, maybe task not already created. You may need to contact your LiveDesign administrator.");
                        }

                        // Only the first result is looked at; an empty list leaves the loop to
                        // poll again.
                        AsyncTaskSearchResult result = taskSearchResponse.Results.FirstOrDefault();
                        if (result != null)
                        {
                            // RunningStage2 counts as still running; only Finished or Failed ends
                            // the loop.
                            if (result.Status == AsyncTaskStatusTypes.Finished ||
                                result.Status == AsyncTaskStatusTypes.Failed)
                            {
                                if (result.Status == AsyncTaskStatusTypes.Finished)
                                {
                                    deleteResultsOk = true;
                                }
                                else if (result.Status == AsyncTaskStatusTypes.Failed)
                                {
                                    deleteResultsOk = false;
                                }

                                break;
                            }
                        }
                    }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        // Caller cancellation is logged and rethrown instead of being swallowed by
                        // the general catch.
                        Logger.Info("Operation cancelled by caller");
                        throw;
                    }
                    catch (OperationCanceledException) when (timeoutToken.IsCancellationRequested)
                    {
                        // A timeout during a request is rethrown rather than retried.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Other errors, such as HTTP failures or JSON that cannot be parsed, are
                        // logged, and the task is polled again after the delay.
                        Logger.Warn(
                            "Error while checking status for delete result task after running model request " +
                            asyncTaskId, ex);
                    }

                    // The timeout token also cancels the delay, which ends polling with a
                    // TaskCanceledException.
                    await Task.Delay(DefaultPollingIntervalMs, timeoutToken).ConfigureAwait(false);
                    // The cap counts completed delays. With the 60-attempt minimum and a 10000 ms
                    // timeout, the token fires after about 10 s, well before 60 attempts are
                    // reached.
                    if (++attempt >= maxAttempts)
                    {
                        throw new TimeoutException($"Async task {asyncTaskId} did not complete after {maxAttempts} polling attempts ({maxAttempts}s).");
                    }
                }

                // True only when the task reached Finished.
                return deleteResultsOk;
            }
        }
    }
}
