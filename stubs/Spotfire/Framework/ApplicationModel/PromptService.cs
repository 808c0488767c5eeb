// Stands in for the host API: prompts. A prompt model is shown with the Form view registered for
// its type (a form taking the model in its constructor), as a modal dialog, or with its web prompt
// (PromptControl) view, whose pages are served at http://127.0.0.1:<WebPort>/ until posted.
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Spotfire.Dxp.Application.Extension;

namespace Spotfire.Dxp.Framework.ApplicationModel
{
    public sealed class PromptService
    {
        private readonly ExtensionRegistry m_registry;

        internal PromptService(ExtensionRegistry registry)
        {
            m_registry = registry;
        }

        public bool IsPromptingAllowed { get; internal set; } = true;

        /// <summary>
        /// Port of the web prompt pages; 0 picks a free one.
        /// </summary>
        internal int WebPort { get; set; }

        /// <summary>
        /// Address of the web prompt being shown, null when none is.
        /// </summary>
        internal string WebPromptUrl { get; private set; }

        /// <summary>
        /// Shows the model's view; a dialog not closed with OK cancels the prompt.
        /// </summary>
        internal void Prompt(object model)
        {
            Type viewType;
            if (!m_registry.Views.Views.TryGetValue(Tuple.Create(typeof(Form), model.GetType()), out viewType))
            {
                if (!m_registry.Views.Views.TryGetValue(Tuple.Create(typeof(Spotfire.Dxp.Web.Forms.PromptControl), model.GetType()), out viewType))
                    throw new InvalidOperationException("No view is registered for the prompt model " + model.GetType().FullName + ".");
                PromptOnWeb((Spotfire.Dxp.Web.Forms.CustomWizardPromptControl)Activator.CreateInstance(viewType, model));
                return;
            }
            using (Form form = (Form)Activator.CreateInstance(viewType, model))
            {
                if (form.ShowDialog() != DialogResult.OK)
                    throw new PromptCanceledException("The prompt " + form.Text + " was cancelled.");
            }
        }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void PromptOnWeb(Spotfire.Dxp.Web.Forms.CustomWizardPromptControl control)
        {
            int port = WebPort == 0 ? FreePort() : WebPort;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                WebPromptUrl = "http://127.0.0.1:" + port + "/";
                Console.WriteLine("prompt at " + WebPromptUrl);
                try
                {
                    control.Show(listener);
                }
                finally
                {
                    WebPromptUrl = null;
                }
            }
        }
    }
}
