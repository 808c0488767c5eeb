/*
 * Menu tool labelled "Show panel", placed under the Seltezo web panel submenu, gated by the
 * seltezoWPLicense function and shown with the panel icon.
 */
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Tools;
using Spotfire.Dxp.Application;
using Seltezo.WebPanelForWebPlayer.Properties;
using Seltezo.WebPanelForWebPlayer.Utils;

namespace Seltezo.WebPanelForWebPlayer.ConnectorWebPanel
{
    /// <summary>
    /// Displays the <see cref="ConnectorWebPanelForWebPlayer"/>.
    /// </summary>
    public class ConnectorWebPanelForWebPlayerDisplayTool : ConnectorWebPanelDisplayTool
    {
        /// <summary>
        /// Initializes an instance of <see cref="ConnectorWebPanelForWebPlayerDisplayTool"/> class.
        /// </summary>
        public ConnectorWebPanelForWebPlayerDisplayTool()
            : base("Show panel", MashupWebPanelLicense.Functions.seltezoWPLicense,
                  Resources.panel_icon.ToBitmap(), new []{Constants.MenuCategory, Constants.SubMenuCategory })
        {
        }

        protected override void ShowPanel(AnalysisApplication context)
        {
            // Narrows the base generic display logic to ConnectorWebPanelForWebPlayer, the type
            // this add-in's factory registers.
            base.ShowPanel<ConnectorWebPanelForWebPlayer> (context);
        }
    }
}
