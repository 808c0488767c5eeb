using log4net.Core;
using System;
using System.Runtime.Serialization;
using MashupWebPanel.Core.Context;
using Spotfire.Dxp.Application;
using static Spotfire.Dxp.Application.Extension.AddIn;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Framework.Persistence;
using MashupWebPanel.Core.Tools;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Application.Extension;
using MashupWebPanel.Core.Presenters;
using Seltezo.WebPanelForWebPlayer.Properties;

namespace Seltezo.WebPanelForWebPlayer.ConnectorWebPanel
{
    /// <summary>
    /// Creates an instance of <see cref="ConnectorWebPanelForWebPlayer"/>.
    /// </summary>
    /// <remarks>
    /// Instantiation by the serialization engine must be guaranteed.
    /// </remarks>
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class ConnectorWebPanelForWebPlayer : MashupWebPanel.Core.Presenters.ConnectorWebPanel
    {
        /// <summary>
        /// Initializes an instance of the <see cref="ConnectorWebPanelForWebPlayer"/> class.
        /// </summary>
        public ConnectorWebPanelForWebPlayer()
        {
        }

        /// <summary>
        /// Overridden; see the base class documentation for details.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected ConnectorWebPanelForWebPlayer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// This uses the active page, or the first page if none is active. A document with no pages
        /// would throw here.
        /// </summary>
        protected override void DisplayPanelAfterOpenDocument(AnalysisApplication app)
        {
            Page page = app.Document.ActivePageReference ?? app.Document.Pages[0];
            // The panel is reused if one exists and created only when it is missing, so the page
            // never gets two of these panels.
            if (!page.Panels.TryGetPanel(out ConnectorWebPanelForWebPlayer panel))
            {
                panel = page.Panels.AddNew<ConnectorWebPanelForWebPlayer>();
            }
            // Setting Visible only when it is false avoids a needless change being recorded for
            // panels that are already shown.
            if(panel.Visible == false)
            {
                panel.Visible = true;
            }
        }
    }
}
