/*
 * Menu tool that shows the analyst connector panel and is offered only when the client automation
 * preference has DebugMode set. Visibility is read from preferences on the first check and cached
 * for the life of the tool instance. Showing the panel is left to the base generic ShowPanel,
 * given the panel type.
 */
using log4net;
using Seltezo.WebPanelForAnalyst.Properties;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Tools;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Framework.Preferences;
using System.Windows.Forms;

namespace Seltezo.WebPanelForAnalyst.ConnectorWebPanel
{
    public class ConnectorWebPanelForAnalystDisplayTool : ConnectorWebPanelDisplayTool
    {
        private bool? IsVisible { get; set; }
        public ConnectorWebPanelForAnalystDisplayTool() : base("Show panel [Beta]", MashupWebPanelLicense.Functions.seltezoWPLicense
           , Resources.panel_icon.ToBitmap(),
          "Seltezo", "Help", "Debug")
        { }

        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            // Cached after the first call, so a later DebugMode change does not affect this
            // instance.
            if (!IsVisible.HasValue)
            {
                var pref = context.GetService<PreferenceManager>().GetPreference<ClientAutomationCommon.Core.Preference>();
                IsVisible = pref.DebugMode;
            }
            return IsVisible.Value;
        }

        protected override void ShowPanel(AnalysisApplication context)
        {
            base.ShowPanel<ConnectorWebPanelForAnalyst>(context);
        }
    }
}
