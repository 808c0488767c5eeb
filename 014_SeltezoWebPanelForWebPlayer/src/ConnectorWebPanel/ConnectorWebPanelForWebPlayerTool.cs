using MashupWebPanel.Core.Adapters;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Tools;
using Spotfire.Dxp.Application;
using Seltezo.WebPanelForWebPlayer.Utils;

namespace Seltezo.WebPanelForWebPlayer.ConnectorWebPanel
{
    /// <summary>
    /// The tool that launches the URL in proxy panel
    /// </summary>
    public class ConnectorWebPanelForWebPlayerTool : ConnectorWebPanelTool
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorWebPanelForWebPlayerTool"/> class.
        /// </summary>
        public ConnectorWebPanelForWebPlayerTool()
            : base("New document", MashupWebPanelLicense.Functions.seltezoWPLicense, new[] { Constants.MenuCategory, Constants.SubMenuCategory })
        {
        }


        /// <summary>
        /// When the base class has no path, the shared default start document is used, so the
        /// result is never null.
        /// </summary>
        protected override string GetDefaultFilePath(AnalysisApplication app)
        {
            return base.GetDefaultFilePath(app) ?? MashupWebPanel.Core.Utils.Constants.DefaultStartDocumentId;
        }

        /// <summary>
        /// ShowTypedPanel opens this add-in's panel type after the new document is created.
        /// </summary>
        protected override void ShowPanel(AnalysisApplication context )
        {
            base.ShowTypedPanel<ConnectorWebPanelForWebPlayer>(context);
        }
    }
}
