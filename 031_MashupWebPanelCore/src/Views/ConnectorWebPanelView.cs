using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using MashupWebPanel.Core.Presenters;
using Newtonsoft.Json;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;

namespace MashupWebPanel.Core.Views
{
    /// <summary>
    /// Serves the panel's page, which shows the web application found at the preferences' BaseUrl
    /// and passes its route calls on to <see cref="Routes"/>: the application posts
    /// {id, route, arg} to its parent window and gets {id, answer} back.
    /// </summary>
    public class ConnectorWebPanelView : CustomPanelView<ConnectorWebPanel>
    {
        private const string PreferencesToken = "[[PREFERENCES]]";

        private const string Page = @"<!DOCTYPE html>
<html>
<head>
<meta charset=""utf-8"">
<style>html, body, iframe { margin: 0; border: 0; width: 100%; height: 100%; }</style>
</head>
<body>
<iframe id=""application""></iframe>
<script>
var preferences = " + PreferencesToken + @";
window.addEventListener('message', function (e) {
  fetch('read/' + encodeURIComponent(e.data.route), { method: 'POST', body: e.data.arg })
    .then(function (response) { return response.text(); })
    .then(function (answer) { e.source.postMessage({ id: e.data.id, answer: answer }, '*'); });
});
document.getElementById('application').src = preferences.baseUrl;
</script>
</body>
</html>";

        public ConnectorWebPanelView(ConnectorWebPanel model) : base(model)
        {
            Model = model;
            Routes = new Dictionary<string, Func<string, string>>();
        }

        protected ConnectorWebPanel Model { get; }

        /// <summary>
        /// Shows panels of type T with this view.
        /// </summary>
        public static void Register<T>(AddIn.ViewRegistrar registrar) where T : ConnectorWebPanel
        {
            registrar.Register(typeof(CustomPanelView), typeof(T), typeof(ConnectorWebPanelView));
        }

        /// <summary>
        /// Route name to the method answering it; the argument and the answer are JSON text.
        /// </summary>
        protected Dictionary<string, Func<string, string>> Routes { get; }

        protected override HttpContent GetResourceCore(string path, NameValueCollection query, ConnectorWebPanel snapshotNode)
        {
            if (path.Length > 0)
                return base.GetResourceCore(path, query, snapshotNode);
            return new HttpContent("text/html", Page.Replace(PreferencesToken, JsonConvert.SerializeObject(Model.GetPreferences())));
        }

        protected override string ReadCore(string method, string args, ConnectorWebPanel snapshotNode)
        {
            return Routes.TryGetValue(method, out Func<string, string> route) ? route(args) : base.ReadCore(method, args, snapshotNode);
        }
    }
}
