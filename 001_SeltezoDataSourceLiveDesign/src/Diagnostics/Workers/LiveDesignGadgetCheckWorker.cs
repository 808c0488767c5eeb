/*
 * Checks that the gadget on the server named in the add-in preferences is reachable and configured
 * consistently with this client. Run loads the preferences on the calling thread, then hands the
 * network work to ApplicationThread.ExecuteOnWorkerThread. That work is a connection check, a GET
 * of the gadget root, and a GET of config/config.json compared against the Spotfire server URI and
 * the preference server URL. A GET of the session endpoint named in that config follows. Each
 * failure sets Ko and adds a line, and the result is raised from inside the callback, so Run
 * returns before it exists.
 */
using System;
using System.Net.Http;
using System.Text;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.LiveDesign.Client;
using log4net;
using Newtonsoft.Json;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataSource.LiveDesign.Diagnostics.Workers
{
    /// <summary>
    /// Diagnostics worker for gadget
    /// </summary>
    public class LiveDesignGadgetCheckWorker : DiagnosticWorker
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LiveDesignGadgetCheckWorker));

        public LiveDesignGadgetCheckWorker(IServiceProvider serviceProvider) : base("LiveDesign gadget Check", serviceProvider)
        {
        }

        public override void Run(Guid runningSession)
        {
            base.Run(runningSession);
            var result = new DiagnosticResult();
            var messageBuilder = new StringBuilder();
            var thread = _serviceProvider.GetService(typeof(ApplicationThread)) as ApplicationThread;
            var connectivityService = _serviceProvider.GetService(typeof(ConnectivityService)) as ConnectivityService;
            // prefs stays null when loading throws; the callback then skips every network check
            // and reports only the preference error already in the builder.
            LiveDesignDataSourcePreferences prefs = null;
            try
            {
                prefs =
                    LiveDesignDataSourceContext.GetPreferences(_serviceProvider);
            }
            catch (Exception e)
            {
                result.Status = ResultStatus.Ko;
                messageBuilder.AppendLine($"Error while getting preferences: {e.Message}.");
                _logger.Error(messageBuilder.ToString(), e);
            }

            // The callback captures result and messageBuilder, so lines written before it runs and
            // lines written inside it end up in the same message. The blocking .Result calls below
            // run on the worker thread, not on the thread that called Run.
            thread.ExecuteOnWorkerThread($"diagnostics_{Name}", () =>

            {
                try
                {
                    if (prefs != null)
                    {
                        // Trimming the slash on both sides leaves exactly one separator: a server
                        // URL "host/" and a gadget URI "/gadget" join to "host/gadget".
                        var gadgetUri = prefs.GadgetUri.TrimStart('/');
                        var lDServerUri = prefs.LiveDesignServerUrl.TrimEnd('/');
                        var gadgetUrl = $"{lDServerUri}/{gadgetUri}";
                        // Each request on liveDesignModel below passes the login, password,
                        // session id and API token from prefs itself.
                        var liveDesignModel = new LiveDesignModel(
                            "");

                        // isConnected stays false when CheckConnection throws; that catch already
                        // sets Ko and writes the not-authenticated line, which is why the else-if
                        // at the end tests Status before writing it again.
                        var isConnected = false;
                        try
                        {
                            isConnected = liveDesignModel.CheckConnection(prefs.LiveDesignServerUrl, prefs.Login,
                                prefs.Password, prefs.SessionId, prefs.ApiToken).Result;
                        }
                        catch (Exception connectionException)
                        {
                            result.Status = ResultStatus.Ko;
                            messageBuilder.AppendLine("You are not authenticated to LiveDesign. Please authenticate using LiveDesign to Spotfire Connector before running diagnostics tools.");
                            _logger.Error(messageBuilder.ToString(), connectionException);
                        }
                        if (isConnected)
                        {
                            var response = liveDesignModel.GetAsync(gadgetUrl, HttpCompletionOption.ResponseContentRead,
                                prefs.Login, prefs.Password, prefs.SessionId, prefs.ApiToken).Result;
                            // A non-OK status on the gadget root sets Ko but does not stop the
                            // checks; the config and session requests still run.
                            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                            {
                                result.Status = ResultStatus.Ko;
                                messageBuilder.AppendLine($"WARNING: Gadget is unavailable at url {gadgetUrl}.");
                            }
                            else
                            {
                                messageBuilder.AppendLine($"Gadget is accessible at url {gadgetUrl}.");
                            }

                            // For the example above this gives "host/gadget/config/config.json".
                            var configurationFileUrl = $"{gadgetUrl}/config/config.json";

                            var configResponse = liveDesignModel.GetAsync(configurationFileUrl, HttpCompletionOption.ResponseContentRead,
                                prefs.Login, prefs.Password, prefs.SessionId, prefs.ApiToken).Result;

                            LiveDesignGadgetConfig configObj = null;

                            if (configResponse.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                var configJson = configResponse.Content.ReadAsStringAsync().Result;
                                configObj = JsonConvert.DeserializeObject<LiveDesignGadgetConfig>(configJson);
                                // The raw config text is echoed into the message whatever the
                                // comparisons below find.
                                messageBuilder.Append($"\nConfig file content:\n{configJson}\n");
                                // Both sides lose trailing slashes first, so "host/" and "host"
                                // count as equal; the != on strings is ordinal and therefore
                                // case-sensitive.
                                if (configObj.Visualizer.Url.TrimEnd('/') != connectivityService.ServerUri.ToString().TrimEnd('/'))
                                {
                                    result.Status = ResultStatus.Ko;
                                    messageBuilder.AppendLine($"WARNING: Gadget is using an incorrect Spotfire url or is pointing to another Spotfire server. Url in gadget is {configObj.Visualizer.Url} while current url is {connectivityService.ServerUri}.");
                                }
                                else
                                {
                                    messageBuilder.AppendLine("Gadget Visualizer Url and Spotfire preferences match.");
                                }
                                // Same trailing-slash-insensitive comparison, this time against
                                // the server URL from the preferences.
                                if (configObj.Data.LiveDesignServerUrl.TrimEnd('/') != prefs.LiveDesignServerUrl.TrimEnd('/'))
                                {
                                    result.Status = ResultStatus.Ko;
                                    messageBuilder.AppendLine($"WARNING: Gadget is using a different LiveDesign url ({configObj.Data.LiveDesignServerUrl}) than spotfire addin ({prefs.LiveDesignServerUrl}).");
                                }
                                else
                                {
                                    messageBuilder.AppendLine("Gadget Data Url and Spotfire preferences match.");
                                }
                            }
                            else
                            {
                                result.Status = ResultStatus.Ko;
                                messageBuilder.AppendLine("WARNING: Gadget Configuration cannot be accessed on LiveDesign server.");
                            }

                            // When the config could not be read, configObj is null and the
                            // null-conditional yields an empty path, so the request goes to
                            // lDServerUri followed by a single slash.
                            var sessionUri = $"{lDServerUri}/{configObj?.Authentication.LiveDesignSessionUri}";
                            var sessionCall = liveDesignModel.GetAsync(sessionUri, HttpCompletionOption.ResponseContentRead,
                                prefs.Login, prefs.Password, prefs.SessionId, prefs.ApiToken).Result;

                            // A 401 response is treated like 200, so only other status codes mark
                            // the session endpoint as unavailable.
                            if (sessionCall.StatusCode != System.Net.HttpStatusCode.OK && sessionCall.StatusCode != System.Net.HttpStatusCode.Unauthorized)
                            {
                                result.Status = ResultStatus.Ko;
                                messageBuilder.AppendLine("WARNING: Session endpoint seems to be unavailable on LiveDesign server.");
                            }
                            else
                            {
                                messageBuilder.AppendLine("Session endpoint available on LiveDesign server.");
                            }
                        }
                        else if (result.Status != ResultStatus.Ko)
                        {
                            result.Status = ResultStatus.Ko;
                            messageBuilder.AppendLine("You are not authenticated to LiveDesign. Please authenticate using LiveDesign to Spotfire Connector before running diagnostics tools.");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any other exception, such as one from a blocking .Result or from reading the
                    // config, sets Ko and appends the full exception text, not only its message.
                    result.Status = ResultStatus.Ko;
                    messageBuilder.Append($"Error while checking gadget access: {e}.");
                    _logger.Error(messageBuilder.ToString(), e);
                }

                result.Message = messageBuilder.Length > 0 ? messageBuilder.ToString() : "Ok";
                // Raised inside the callback, so it happens on the worker thread after all
                // requests have finished or failed.
                RaiseWorkFinished(result);
            });
        }
    }
}
