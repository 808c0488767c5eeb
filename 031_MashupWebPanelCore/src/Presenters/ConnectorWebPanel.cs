using System;
using System.Runtime.Serialization;
using MashupWebPanel.Core.Adapters;
using MashupWebPanel.Core.Views.Data;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;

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
        /// What the web page is given: where the web application is, debug mode, temp folder.
        /// </summary>
        public abstract WebPanelPreferences GetPreferences();

        public abstract string GetDataTableDataAsSdf(GetDataTableDataSdfRequest request);

        public abstract SpotfireApplicationAdapterBase GetSpotfireApplicationAdapter();

        /// <summary>
        /// Shows the panel on the document the tool has opened or kept.
        /// </summary>
        protected abstract void DisplayPanelAfterOpenDocument(AnalysisApplication app);

        internal void Display(AnalysisApplication app)
        {
            DisplayPanelAfterOpenDocument(app);
        }
    }
}
