using System;
using System.Runtime.Serialization;
using ClientAutomationCommon.Core;
using MashupWebPanel.Core.Adapters;
using MashupWebPanel.Core.Utils;
using MashupWebPanel.Core.Views.Data;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Preferences;

namespace MashupWebPanel.Core.Presenters
{
    /// <summary>
    /// A panel showing a web application, which calls back into the analysis through the routes of
    /// its <see cref="Views.ConnectorWebPanelView"/>.
    /// </summary>
    [Serializable]
    public abstract class ConnectorWebPanel : CustomPanel
    {
        protected ConnectorWebPanel()
        {
        }

        protected ConnectorWebPanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Keys this panel's adapter in <see cref="SpotfireApplicationAdapterFactory"/>.
        /// </summary>
        public string AdapterInstanceId { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// What the web page is given: where the web application is, debug mode, temp folder; by
        /// default those of the web panel preference.
        /// </summary>
        public virtual WebPanelPreferences GetPreferences()
        {
            Preference preference = this.GetService<PreferenceManager>().GetPreference<Preference>();
            return new WebPanelPreferences { BaseUrl = preference.BaseURL, IsDebug = preference.DebugMode, TempFolder = preference.TempFolder };
        }

        /// <summary>
        /// Only a panel exporting its tables answers this.
        /// </summary>
        public virtual string GetDataTableDataAsSdf(GetDataTableDataSdfRequest request)
        {
            throw new NotSupportedException(GetType().Name + " exports no table.");
        }

        /// <summary>
        /// Only a panel running scripts for its page has an adapter.
        /// </summary>
        public virtual SpotfireApplicationAdapterBase GetSpotfireApplicationAdapter()
        {
            throw new NotSupportedException(GetType().Name + " has no application adapter.");
        }

        /// <summary>
        /// The type identifier registered under that name.
        /// </summary>
        public virtual TypeIdentifier GetPanelTypeId(string panelNickname)
        {
            return TypeIdentifierRegistryService.GetTypeIdentifier(panelNickname);
        }

        /// <summary>
        /// Shows the panel on the document the tool has opened or kept.
        /// </summary>
        protected abstract void DisplayPanelAfterOpenDocument(AnalysisApplication app);

        internal void Display(AnalysisApplication app)
        {
            DisplayPanelAfterOpenDocument(app);
        }

        /// <summary>
        /// Shows the panel of type T of the active page (else the first), adding one when it has none.
        /// </summary>
        protected static void ShowOnActivePage<T>(AnalysisApplication app) where T : CustomPanel
        {
            Page page = app.Document.ActivePageReference ?? app.Document.Pages[0];
            if (!page.Panels.TryGetPanel(out T panel))
                panel = page.Panels.AddNew<T>();
            panel.Visible = true;
        }
    }
}
