/*
 * Renders the sketcher panel as a web view and connects the page to the panel model. When the
 * license check passes, GetResourceCore serves the page's files from a React folder beside the
 * assembly; otherwise it returns an inline expiry page styled like the document. Calls from the
 * page arrive through ReadCore or ModifyCore, which look up the method name in one shared routing
 * table and forward it to the matching model method, so both paths accept the same names.
 * OnUpdateRequiredCore redraws the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using Seltezo.Sketcher.Panel.Util;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Services;
using Spotfire.Dxp.Framework.Styles;

using Seltezo.Sketcher.Panel.Utils;
using Seltezo.Sketcher.Panel.DTO;
using System.Reflection;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.Sketcher.Panel
{
    /// <summary>
    /// Routed calls go to the model given to the constructor, not to the snapshot or live node
    /// passed to ReadCore and ModifyCore.
    /// </summary>
    public sealed class SketcherCustomPanelView : CustomPanelView<SketcherCustomPanel>
    {
        private static ILog Logger = LogManager.GetLogger(typeof(CustomAddIn));

        private AnalysisApplication AnalysisApp;

        private NotificationService Notifier { get; set; }

        private SketcherCustomPanel _model;

        /// <summary>
        /// Maps method names sent by the page to handlers that take the raw argument string and
        /// return a JSON string. The default dictionary comparer matches names case-sensitively.
        /// </summary>
        private readonly Dictionary<string, Func<string, string>> _router;

        public SketcherCustomPanelView(SketcherCustomPanel model) : base(model)
        {
            _model = model;
            Notifier = model.GetService<NotificationService>();
            AnalysisApp = model.GetService<AnalysisApplication>();

            // Handlers whose model method takes no arguments ignore the args string, so the page
            // may send anything for them.
            _router = new Dictionary<string, Func<string, string>>
            {
                {"createDocProp", CreateDocProp },{"getDocProperty", GetDocProperty },
                {"getDefaultMolProperty", GetDefaultMolProperty }, {"getDefaultMolPropertyName", GetDefaultMolPropertyName },
                {"getDefaultReactProperty", GetDefaultReactProperty }, {"getDefaultReactPropertyName", GetDefaultReactPropertyName },{ "getDocProperties", GetDocProperties},
                {"getMarvinJsUrl", GetMarvinJsUrl},{ "getSketcherToUse", GetSketcherToUse},
                { "getVersion", GetVersion}, {"saveSketch", SaveSketch }
            };
        }

        /// <summary>
        /// Serves a resource for the panel's web page. Preference data is read on the application
        /// thread and passed to the license check before any file is read.
        /// </summary>
        protected override HttpContent GetResourceCore(string path, NameValueCollection query, SketcherCustomPanel snapshotNode)
        {
            ApplicationThread l_applicationThread = AnalysisApp.GetService<ApplicationThread>();
            NotificationService        l_notifier        = AnalysisApp.GetService<NotificationService>();
            PreferenceManager          l_preferenceManager = AnalysisApp.GetService<PreferenceManager>();
            ApplicationThread          l_dispatched        = AnalysisApp.GetService<ApplicationThread>();
            AnalysisApplication        l_application       = AnalysisApp.GetService<AnalysisApplication>();

            if (SeltezoSketcherLicense.Check(GetPreferenceData(l_dispatched, l_preferenceManager, l_application), l_notifier))
            {
                string reactPath = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "React", "");

                Logger.Info("GetType().Assembly.Location:" + GetType().Assembly.Location);
                Logger.Info("Path.GetDirectoryName(GetType().Assembly.Location):" + Path.GetDirectoryName(GetType().Assembly.Location));

                // An empty path or "reset", in any letter case, returns index.html as text, so the
                // page can be reloaded from its entry point.
                if (string.IsNullOrWhiteSpace(path)
                || "reset".Equals(path, StringComparison.CurrentCultureIgnoreCase))
                {
                    return new HttpContent("text/html", File.ReadAllText(Path.Combine(reactPath, "index.html")));
                }
                else
                {
                    // Both paths are resolved to full form, and the file must start with the
                    // folder path plus a trailing separator, which keeps requests inside the React
                    // folder. A path like "../x.dll" resolves outside it and gets an empty
                    // text/plain reply, as does a missing file. The trailing separator stops a
                    // sibling folder such as "React2" from matching the prefix.
                    string basePath = Path.GetFullPath(reactPath);
                    if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        basePath += Path.DirectorySeparatorChar;
                    string filename = Path.GetFullPath(Path.Combine(reactPath, path));
                    if (!filename.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || !File.Exists(filename))
                    {
                        Logger.Warn("Requested file not found: " + filename);
                        return new HttpContent("text/plain", string.Empty);
                    }

                    // Other files are returned as raw bytes, with the content type chosen from the
                    // requested path's extension.
                    return new HttpContent(GetContentType(path), File.ReadAllBytes(filename));
                }
            }
            else
            {
                // Builds the expiry page; its body takes the inline CSS of the document's visual
                // content style.
                StyleProperties styleProperties;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<!DOCTYPE html>");
                sb.AppendLine("<html>");

                styleProperties = snapshotNode.Context.GetAncestor<Document>().GetStyle(StyleElement.VisualContent);

                sb.AppendFormat("<body style='{0}'>", styleProperties.ToInlineCss());
                sb.AppendLine();
                sb.AppendLine("<h1>License Expiration</h1><p>Seltezo Sketcher license has expired.</p><p>Your Seltezo Sketcher license has expired. Please contact seltezo support at support@vendor.example.</p>");
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");
                return new HttpContent("text/html", sb.ToString());
            }
        }

        /// <summary>
        /// Builds the preference data that GetResourceCore passes to the license check, on the
        /// application thread. When the preference does not exist, LogError throws before
        /// GetPreference is reached.
        /// </summary>
        SketcherPreference.Data GetPreferenceData(ApplicationThread l_applicationThread, PreferenceManager l_preferenceManager, AnalysisApplication l_application)
        {
            SketcherPreference.Data l_preferenceData = null;

            l_applicationThread.Invoke(delegate
            {
                if (!l_preferenceManager.PreferenceExists<SketcherPreference>())
                    LogError("Data function preferences not found, error in installation contact your administrator.");

                SketcherPreference l_preference = l_preferenceManager.GetPreference<SketcherPreference>();
                l_preferenceData = new SketcherPreference.Data(l_preference, l_application, p_isAttached: true);
            });

            return l_preferenceData;
        }

        /// <summary>
        /// Logs the message and then always throws an InvalidOperationException. When an exception
        /// is given, its message is appended after a blank line.
        /// </summary>
        void LogError(string p_message, Exception p_exception = null)
        {
            Logger.Error(p_message, p_exception);
            string l_message = p_message;
            if (p_exception != null)
                l_message += " " + Environment.NewLine + Environment.NewLine + p_exception.Message;
            throw new InvalidOperationException(l_message);
        }

        /// <summary>
        /// SVG and WASM types are set explicitly; every other extension goes through MimeMapping on
        /// the lower-cased file name.
        /// </summary>
        private string GetContentType(string path)
        {
            string fileName = Path.GetFileName(path).ToLower();
            if (fileName.EndsWith(".svg")) return "image/svg+xml";
            if (fileName.EndsWith(".wasm")) return "application/wasm";
            return MimeMapping.GetMimeMapping(fileName);
        }

        /// <summary>
        /// Any update the platform reports invalidates the view so it is redrawn.
        /// </summary>
        protected override void OnUpdateRequiredCore()
        {
            Invalidate();
        }

        /// <summary>
        /// Forwards a known method to its handler and returns the handler's JSON. An unknown name,
        /// or a handler that throws (after a notification), falls through to the base
        /// implementation.
        /// </summary>
        protected override string ReadCore(string method, string args, SketcherCustomPanel snapshotNode)
        {
            Func<string, string> func;
            if (_router.TryGetValue(method, out func))
            {
                try
                {
                    return func(args);
                }
                catch (Exception ex)
                {
                    Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred.", ex.Message);
                }
            }
            return base.ReadCore(method, args, snapshotNode);
        }

        /// <summary>
        /// Uses the same routing for modifying calls, but discards the handler's result. The base
        /// implementation is reached only for unknown names, not after an exception.
        /// </summary>
        protected override void ModifyCore(string method, string args, SketcherCustomPanel liveNode)
        {
            Func<string, string> func;
            if (_router.TryGetValue(method, out func))
            {
                try
                {
                    func(args);
                }
                catch (Exception ex)
                {
                    Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred.", ex.Message);
                }
                return;
            }
            base.ModifyCore(method, args, liveNode);
        }

        /// <summary>
        /// These wrappers adapt the model's methods to the router's string-to-string signature,
        /// passing args on only where the model method takes it.
        /// </summary>
        private string CreateDocProp(string args)
        {
            return _model.CreateDocProp(args);
        }

        private string SaveSketch(string args)
        {
            return _model.SaveSketch(args);
        }

        private string GetMarvinJsUrl(string args)
        {
            return _model.GetMarvinJsUrl();
        }

        private string GetDocProperty(string args)
        {
            return _model.GetDocProperty(args);
        }

        private string GetDefaultMolProperty(string args)
        {
            return _model.GetDefaultMolProperty();
        }

        private string GetDefaultMolPropertyName(string args)
        {
            return _model.GetDefaultMolPropertyName();
        }

        private string GetDefaultReactProperty(string args)
        {
            return _model.GetDefaultReactProperty();
        }

        private string GetDefaultReactPropertyName(string args)
        {
            return _model.GetDefaultReactPropertyName();
        }

        private string GetDocProperties(string args)
        {
            return _model.GetDocProperties(args);
        }

        private string GetSketcherToUse(string args)
        {
            return _model.GetSketcherToUse();
        }

        private string GetVersion(string args)
        {
            return _model.GetVersion();
        }
    }
}
