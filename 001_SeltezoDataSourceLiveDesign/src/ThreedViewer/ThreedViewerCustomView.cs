/*
 * Serves the 3D viewer panel's web page, answers calls from that page, and pushes molecules to it
 * when a structure is sent from a table cell. Static files come from the Panels/3DViewer folder
 * beside the assembly, but only once the license check passes. Read and modify calls named
 * getActionOnStart, purgeState and spotfireProxyReady go to small router methods. The constructor
 * subscribes OnUpdateViewer in the event hub under the model's session id, and Dispose removes it.
 * On an update, the LiveDesign connection is checked first: if a login is needed, the connector
 * panel is shown; otherwise the poses are queued as an action and the page is notified. The
 * per-user importing lock is released either way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Web;
using Seltezo.DataSource.LiveDesign.Connector;
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.ThreedViewer.Data;
using Seltezo.DataSource.LiveDesign.ThreedViewer.Events;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.LiveDesign.Client;
using log4net;
using Newtonsoft.Json;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Services;
using HttpContent = Spotfire.Dxp.Application.HttpContent;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    public class ThreedViewerCustomView : CustomPanelView<ThreedViewerCustomPanel>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ThreedViewerCustomView));
        public static readonly string ThreedViewerErrorTitle = "Seltezo 3D Viewer Error";
        public static readonly string ThreedViewerWarningTitle = "Seltezo 3D Viewer Warning";
        private readonly ThreedViewerCustomPanel _model;
        /// <summary>
        /// Generated once per view instance and exposed through SessionId; the event hub calls in
        /// this class use _model.SessionId instead.
        /// </summary>
        private readonly string _sessionId = Guid.NewGuid().ToString();
        /// <summary>
        /// Maps a method name sent by the panel page to a handler that takes the raw args string
        /// and returns a JSON string.
        /// </summary>
        private readonly Dictionary<string, Func<string, string>> _routers;

        private NotificationService Notifier { get; set; }

        public string SessionId => _sessionId;


        public ThreedViewerCustomView(ThreedViewerCustomPanel model) : base(model)
        {
            _model = model;

            // Add subscription to the 3D viewer update event
            LiveDesignThreedViewerEventHub.SubscribeToOnUpdateViewerEvent(_model.SessionId, OnUpdateViewer);

            Notifier = _model.Notifier;
            _routers = new Dictionary<string, Func<string, string>>
            {
                { "getActionOnStart", GetActionOnStart },
                { "purgeState", GetPurgeState },
                { "spotfireProxyReady", SpotfireProxyReady },
            };
        }

        protected override HttpContent GetResourceCore(string path, System.Collections.Specialized.NameValueCollection query, ThreedViewerCustomPanel snapshotNode)
        {
            string licenseErrorMessage;
            // When the license check fails, every resource request, including assets, returns the
            // license error page instead.
            if (!LiveDesignDataSourceContext.CheckLicense(snapshotNode, out licenseErrorMessage, true))
            {
                var document = snapshotNode.Context.GetAncestor<Spotfire.Dxp.Application.Document>();
                return new HttpContent("text/html", LicenseErrorPage.Build(document, $"LiveDesign Connector for Spotfire", licenseErrorMessage));
            }

            string path1 = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "Panels", "3DViewer");
            // An empty, whitespace or "reset" path, in any letter case, returns the entry page
            // index.html.
            if (string.IsNullOrWhiteSpace(path) || "reset".Equals(path, StringComparison.CurrentCultureIgnoreCase))
                return new HttpContent("text/html", File.ReadAllText(Path.Combine(path1, "index.html")));
            // Both paths are made absolute and the base gets exactly one trailing separator, so
            // the prefix test compares whole folder names. For example, a request for "../x.js"
            // resolves beside the 3DViewer folder, fails the test and throws
            // FileNotFoundException, and a sibling folder such as 3DViewerOld cannot match
            // "3DViewer\" either.
            string baseFolder = Path.GetFullPath(path1).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string resourcePath = Path.GetFullPath(Path.Combine(path1, path));
            if (!resourcePath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                throw new FileNotFoundException("Resource not found.", path);
            // The content type is taken from the requested path's file name, and the file is
            // returned as raw bytes.
            return new HttpContent(GetContentType(path), File.ReadAllBytes(resourcePath));
        }

        protected override void OnUpdateRequiredCore()
        {
        }

        protected override void ModifyCore(string method, string args, ThreedViewerCustomPanel liveNode)
        {
            Func<string, string> func;
            // A known method runs its router and the returned string is discarded; base.ModifyCore
            // is then called for every method, known or not.
            if (_routers.TryGetValue(method, out func))
            {
                func(args);
            }

            base.ModifyCore(method, args, liveNode);
        }

        protected override string ReadCore(string method, string args, ThreedViewerCustomPanel snapshotNode)
        {
            Func<string, string> func;
            // Known methods return the router's JSON string directly and skip the base
            // implementation; other methods fall through to it.
            if (_routers.TryGetValue(method, out func))
            {
                return func(args);
            }

            return base.ReadCore(method, args, snapshotNode);
        }

        private string GetContentType(string path)
        {
            // Only the file name is lowercased and tested, so "Img/Logo.SVG" maps to
            // image/svg+xml. Svg and wasm are matched here before any other extension is looked up
            // with MimeMapping.
            string lower = Path.GetFileName(path).ToLower();
            if (lower.EndsWith(".svg")) return "image/svg+xml";
            if (lower.EndsWith(".wasm")) return "application/wasm";
            return MimeMapping.GetMimeMapping(lower);
        }

        private void ManageHttpRequestException(HttpRequestException httpRequestException, AnalysisApplication app)
        {
            var message = "Not connected to the LiveDesign server. ";
            // The message text is searched for "Unauthorized" to add a login hint; the notice is a
            // warning, unlike the error raised by ManageDefaultException.
            if (httpRequestException.Message.Contains("Unauthorized"))
            {
                message += "Please login to the LiveDesign server using the Seltezo LiveDesign Connector.";
            }

            Logger.Warn(message, httpRequestException);
            app.Notify(NotificationLevel.Warning, ThreedViewerWarningTitle, message,
                httpRequestException.ToString());
        }

        private void ManageDefaultException(Exception exception, AnalysisApplication app)
        {
            app.Notify(NotificationLevel.Error, ThreedViewerErrorTitle, "An error occurred when authenticating",
                exception.ToString());
        }


        private string SpotfireProxyReady(string args)
        {
            // Records on the model that the page's proxy is ready and answers with an empty JSON
            // object.
            _model.IsPannelFrontReady = true;

            return "{}";
        }

        private string GetPurgeState(string args)
        {
            // Serializes whatever the model returns from GetAndResetPurgeState, using the shared
            // custom serializer settings.
            return JsonConvert.SerializeObject(_model.GetAndResetPurgeState(),
                JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        private string GetActionOnStart(string arg)
        {
            // Returns the serialized action when the model has one; no action, or any exception,
            // yields the JSON literal null, and only a fixed message is logged.
            try
            {
                var action = _model.GetActionOnStart();
                if (action != null)
                    return JsonConvert.SerializeObject(action);
            }
            catch (Exception)
            {
                Logger.Error("Error while getting the action to do on start");
            }

            return JsonConvert.Null;
        }

        // Called when a structure is sent to the 3D viewer
        // Shows the connector panel when a login is needed
        private void OnUpdateViewer(object sender, UpdateViewerResultEventArg e)
        {
            var customToolStopWatch = new System.Diagnostics.Stopwatch();
            customToolStopWatch.Start();
            try
            {
                var applicationThread = _model.GetService<ApplicationThread>();
                var app = _model.GetService<AnalysisApplication>();
                // userName is read here for the inner finally; the outer finally reads the
                // username again, because a failure on these first lines skips the inner block.
                var userName = _model.GetService<UserContext>().Username;
                // Starts as false, so if the connection check throws, the else branch below runs
                // and queues the update.
                bool isLdAuthenticated = false;
                try
                {
                    // Receives true when a LiveDesign login is needed, because
                    // CheckAuthenticationWithLiveDesign returns false only after a successful
                    // connection check.
                    isLdAuthenticated = CheckAuthenticationWithLiveDesign(app);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }

                try
                {
                    // If a connection is needed then we need to log in (show the connector panel)
                    // Else send the selected molecule to the Viewer App
                    if (isLdAuthenticated)
                    {
                        LiveDesignConnectorCustomPanel liveDesignConnectorCustomPanel;
                        // Reuses the connector panel on the active page or adds one, then makes it
                        // visible so the user can log in; no molecule is queued in this branch.
                        app.Document.ActivePageReference.Panels.TryGetPanel(out liveDesignConnectorCustomPanel);
                        if (liveDesignConnectorCustomPanel == null)
                        {
                            liveDesignConnectorCustomPanel = app.Document.ActivePageReference.Panels.AddNew<LiveDesignConnectorCustomPanel>();
                        }

                        if (!liveDesignConnectorCustomPanel.Visible)
                        {
                            liveDesignConnectorCustomPanel.Visible = true;
                        }
                    }
                    else
                    {
                        // Waits for the model's poses for the clicked cell and structure id, wraps
                        // them in UpdateViewerPayload and serializes that with the custom
                        // settings. The resulting string is queued in the hub as an
                        // UpdateThreedViewerAction under the model's session id.
                        LiveDesignThreedViewerEventHub.EnqueueOnStartAction(
                            new UpdateThreedViewerAction(
                                JsonConvert.SerializeObject(
                                    new UpdateViewerPayload(_model.GetLiveDesignThreedPoses(e.TablePlotCellContext, e.ThreedStructureId).Result), JsonSerializerCustomSettings.GetJsonSerializerCustomSettings())
                                ), _model.SessionId);
                        // The client event is raised only after the action is queued, and it
                        // carries a JSON null argument rather than the payload itself.
                        InvokeClientEventHandler("updateViewer", JsonConvert.Null);

                        customToolStopWatch.Stop();
                        Logger.Debug(
                            $"OnUpdateViewer All Elapsed Time: {customToolStopWatch.ElapsedMilliseconds} ms; {customToolStopWatch.Elapsed}");
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
                finally
                {
                    // Remove the lock on the importing state (read and write)
                    LockImportingMolecule.WriteDisabledImportingState(userName, false);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
            finally
            {
                // Just to be sure, remove the lock on the importing state (read and write)
                LockImportingMolecule.WriteDisabledImportingState(_model.GetService<UserContext>().Username, false);
            }
        }


        /// <summary>
        ///     Check LiveDesign authentication
        /// </summary>
        /// <param name="app">The Analyzer</param>
        /// <returns>True if a connection to LiveDesign is needed</returns>
        public bool CheckAuthenticationWithLiveDesign(AnalysisApplication app)
        {
            // Stays true unless the connection check completes and reports success; every
            // exception path leaves it true.
            var needConnection = true;

            var preferencesService = LiveDesignDataSourceContext.GetPreferences(app);
            var ldAdvConfigPrefs = LiveDesignDataSourceContext.GetPreferences<AdvancedConfigurationPreferences>(app);

            // In debug mode a non-blank LatestServerUsed overrides the configured LiveDesign
            // server URL; otherwise the configured URL is used.
            var input = new LiveDesignLoginInput
            {
                Username = preferencesService.Login,
                Password = preferencesService.Password,
                ApiToken = preferencesService.ApiToken,
                ServerUrl = ldAdvConfigPrefs.IsDebugMode && !String.IsNullOrWhiteSpace(preferencesService.LatestServerUsed) ? preferencesService.LatestServerUsed : preferencesService.LiveDesignServerUrl,
                SavePassword = preferencesService.SavePassword,
                SaveApiToken = preferencesService.SaveApiToken,
                IsDebugMode = ldAdvConfigPrefs.IsDebugMode,
            };

            var liveDesignModel = new LiveDesignModel("");

            try
            {
                // Blocks until the check finishes, with a fresh CancellationToken that is never
                // cancelled. A fault surfaces from Wait as an AggregateException, handled below.
                var task = liveDesignModel.CheckConnection(input.ServerUrl, input.Username, input.Password, string.Empty, input.ApiToken, 10000, new System.Threading.CancellationToken());
                task.Wait();
                if (task.Result)
                {
                    needConnection = false;
                }

            }
            catch (HttpRequestException httpRequestException)
            {
                // Covers an HttpRequestException thrown directly by CheckConnection rather than
                // wrapped by the task.
                ManageHttpRequestException(httpRequestException, app);
            }
            catch (AggregateException aggregateException)
            {
                // Only the first inner exception is examined: a wrapped HttpRequestException gets
                // the connection warning, and anything else gets the generic error notice.
                var httpRequestException = aggregateException.InnerException as HttpRequestException;
                if (httpRequestException != null)
                {
                    ManageHttpRequestException(httpRequestException, app);
                }
                else
                {
                    ManageDefaultException(aggregateException, app);
                }
            }
            catch (Exception exception)
            {
                ManageDefaultException(exception, app);
            }

            return needConnection;
        }

        #region implementation of disposable interface

        protected override void Dispose(bool disposing)
        {
            // Passes the same method, so the hub removes this view's handler unless another view
            // has since replaced the entry for the session.
            if (_model != null)
            {
                LiveDesignThreedViewerEventHub.UnSubscribeToOnUpdateViewerEvent(_model.SessionId, OnUpdateViewer);
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
