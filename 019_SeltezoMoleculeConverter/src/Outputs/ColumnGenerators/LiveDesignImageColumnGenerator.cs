/*
 * Builds a binary image column by downloading a PNG depiction of each molecule from a LiveDesign
 * server and returning it base64-encoded. Initialize must be called first: it stores the server
 * URL, version and session id, fetches a CSRF token for versions older than 8.11, and logs in to
 * obtain a session id when none is given. GetColumnValueForMolecule then builds a request per
 * compound, creates one HttpClient carrying the JSESSIONID cookie on first use and reuses it
 * afterwards. A failure inside the request is sent to the Notifier and replaced by the default
 * question-mark image, so that molecule's cell still gets a value.
 */
namespace Seltezo.MoleculeConverter.Outputs.ColumnGenerators
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using Seltezo.LiveDesign.Client;
    using Seltezo.MoleculeConverter.Common.Notifiers;

    using GraphMolWrap;

    /// <summary>
    /// sbdf Column generator that returns LiveDesign images with CSRF token
    /// </summary>
    [Export("LiveDesignImage", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LiveDesignImageColumnGenerator : SbdfMoleculesColumnGeneratorBase
    {
        /// <summary>
        /// Created on the first molecule and reused for all later ones, so its cookie container
        /// keeps the session id current at that moment.
        /// </summary>
        private HttpClient _webClient;

        /// <summary>
        /// Set only by Initialize and only for versions where IsCSRFTokenNeeded is true; otherwise
        /// it is never appended to requests.
        /// </summary>
        private string _csrfToken;
        private string _liveDesignServerUrl;
        private string _liveDesignVersion;
        private string _liveDesignSessionId;

        /// <summary>
        /// Runs once before the type is first used; SecurityProtocol is a process-wide setting, so
        /// it applies to other connections in the process as well.
        /// </summary>
        static LiveDesignImageColumnGenerator()
        {
            // Let the operating system choose the supported secure protocols.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDesignImageColumnGenerator"/> class
        /// generating a picture column (image/png)
        /// </summary>
        public LiveDesignImageColumnGenerator()
            : base("Structure <LiveReport Image>", "image/png")
        {
        }

        /// <inheritdoc/>
        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
        {
            // Get the rdkitmol row id
            string rdkmolid = rdKitmolecule.getProp("ID");
            // The molecule's "ID" property is used as the compound id in the API path, and
            // _liveDesignServerUrl must already have been set by Initialize.
            string reqUri = _liveDesignServerUrl + "/livedesign/api/compounds/" + rdkmolid + "?format=png&height=300&width=400&rowStructureHash=102&hash=null";

            // The version is re-parsed for each molecule: "8.10" adds the token, while "8.11" does
            // not.
            if (IsCSRFTokenNeeded(_liveDesignVersion))
            {
                reqUri += "&csrf_token=" + _csrfToken;
            }

            var uri = new Uri(reqUri);
            // Scoping the cookie to the /livedesign path on the server host makes it accompany
            // every API request sent there.
            Cookie cookie = new Cookie("JSESSIONID", this._liveDesignSessionId, "/livedesign", uri.Host);

            try
            {
                if (_webClient == null)
                {
                    var handler = new HttpClientHandler { UseCookies = true, UseDefaultCredentials = true };
                    handler.CookieContainer = new CookieContainer();
                    handler.CookieContainer.Add(cookie);

                    _webClient = new HttpClient(handler);
                }

                var request = new HttpRequestMessage(HttpMethod.Get, reqUri);
                var responseTask = _webClient.SendAsync(request);
                // Waits at most five seconds; on timeout the TimeoutException below lands in the
                // catch, so the cell gets the default image instead of the column blocking.
                var done = responseTask.Wait(5 * 1000);
                if (done)
                {
                    // An error status is thrown and caught below; otherwise the body is encoded as the cell value.
                    responseTask.Result.EnsureSuccessStatusCode();
                    var streamTsk = responseTask.Result.Content.ReadAsStreamAsync();
                    streamTsk.Wait();
                    using (var ms = new MemoryStream())
                    {
                        streamTsk.Result.CopyTo(ms);
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
                else
                {
                    throw new TimeoutException("Getting image for $" + rdkmolid + " took more than 5 seconds");
                }
            }
            catch (Exception ex)
            {
                // An error status, a timeout or a network error is only reported here, and the
                // method falls through to the default image.
                this.Notifier.NotifyError("Error while getting LiveDesignImage", ex);
            }

            return GetDefaultValue();
        }

        /// <summary>
        /// Initializes the generator with the LiveDesign connection settings
        /// </summary>
        /// <param name="liveDesignServerUrl"></param>
        /// <param name="liveDesignVersion"></param>
        /// <param name="liveDesignLogin"></param>
        /// <param name="liveDesignPassword"></param>
        /// <param name="liveDesignSessionId"></param>
        /// <param name="pythonVersion"></param>
        public void Initialize(string liveDesignServerUrl, string liveDesignVersion, string liveDesignLogin = null, string liveDesignPassword = null, string liveDesignSessionId = null, string pythonVersion = null)
        {
            if (IsCSRFTokenNeeded(liveDesignVersion))
            {
                var tokenTask = this.GetCSRFToken(liveDesignServerUrl, liveDesignSessionId, liveDesignLogin, liveDesignPassword, liveDesignVersion, pythonVersion);
                tokenTask.Wait();
                this._csrfToken = tokenTask.Result;
            }

            // These fields must be set before GetSessionId runs, since it builds the login URL
            // from _liveDesignServerUrl.
            this._liveDesignServerUrl = liveDesignServerUrl;
            this._liveDesignVersion = liveDesignVersion;
            this._liveDesignSessionId = liveDesignSessionId;
            // Without a session id a login is performed; if it fails, GetSessionId returns an
            // empty string, and image requests then carry an empty session cookie.
            if (string.IsNullOrWhiteSpace(liveDesignSessionId))
            {
                var sessIdTask = this.GetSessionId(liveDesignLogin, liveDesignPassword);
                sessIdTask.Wait();
                this._liveDesignSessionId = sessIdTask.Result;
            }
        }

        private async Task<string> GetSessionId(string liveDesignLogin, string liveDesignPassword)
        {
            string jsession;
            try
            {
                var loginUri = this._liveDesignServerUrl + "/livedesign/api/auth/login";
                var loginValues = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "username", liveDesignLogin },
                    { "password", liveDesignPassword }
                };
                var loginContent = new FormUrlEncodedContent(loginValues);
                var loginClient = new HttpClient();
                var loginTask = loginClient.PostAsync(loginUri, loginContent);
                var loginDone = loginTask.Wait(10 * 1000);
                if (loginDone)
                {
                    // Takes the first Set-Cookie header; GetValues throws when the header is
                    // absent, and the catch turns that into an empty session id.
                    string setCookie = loginTask.Result.Headers.GetValues("set-cookie").First();
                    var pattern = new Regex("JSESSIONID=(?<jsessionid>[^;]+);");
                    // Captures the value between "JSESSIONID=" and the next semicolon, e.g.
                    // "JSESSIONID=abc123; Path=/" gives "abc123"; a cookie with no semicolon after
                    // its value does not match.
                    var match = pattern.Match(setCookie);
                    if (match.Success)
                    {
                        jsession = match.Groups["jsessionid"].Value;
                    }
                    else
                    {
                        jsession = string.Empty;
                    }
                }
                else
                {
                    jsession = string.Empty;
                }
            }
            catch (Exception e)
            {
                // Failures are written only to standard error, not to the Notifier, and yield an
                // empty session id.
                Console.Error.WriteLine(e.ToString());
                jsession = string.Empty;
            }
            return jsession;
        }

        private static bool IsCSRFTokenNeeded(string liveDesignVersion)
        {
            var pattern = new Regex("(?<major>[0-9]+)\\.(?<minor>[0-9]+)");
            if (pattern.IsMatch(liveDesignVersion))
            {
                var match = pattern.Match(liveDesignVersion);
                // A token is needed for a major version below 8, or for major 8 with a minor below
                // 11: "7.5" and "8.10" give true, while "8.11" and "22.1" give false; only the
                // first major.minor pair is read.
                return (int.Parse(match.Groups["major"].Value) < 8) ||
                    (int.Parse(match.Groups["major"].Value) == 8 && int.Parse(match.Groups["minor"].Value) < 11);
            }
            // A version string without a digits-dot-digits pair is treated as not needing a token.
            return false;
        }

        private async Task<string> GetCSRFToken(string liveDesignServerUrl, string liveDesignSessionId = null, string liveDesignLogin = null, string liveDesignPassword = null, string liveDesignVersion = null, string pythonVersion = "3.9")
        {
            var ldModel = new LiveDesignModel(pythonVersion, string.Empty, false);
            var token = await ldModel.GetCrsfToken(liveDesignServerUrl, liveDesignSessionId, liveDesignLogin, liveDesignPassword, liveDesignVersion, pythonVersion);
            return token;
        }
    }
}
