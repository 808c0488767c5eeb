/*
 * Menu tool built on SwappTool that appears only when the client automation DebugMode preference
 * is on. The preference is read on the first visibility check and cached for the life of the
 * instance. All other behaviour comes from SwappTool.
 */
using Seltezo.Swapp.Preferences;
using Seltezo.Swapp.Tools;
using Seltezo.WebPanelForAnalyst.Properties;
using MashupWebPanel.Core.Context;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.WebPanelForAnalyst.Swapp
{
    public class SwappForWebTool : SwappTool
    {
        private bool? IsVisible { get; set; }
        public SwappForWebTool() : base("SWAPP [Beta]", MashupWebPanelLicense.Functions.seltezoWPLicense
            , Resources.swapp_icon.ToBitmap(),
            "Seltezo", "Help", "Debug"
           )
        {


        }

        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            if (!IsVisible.HasValue)
            {
                var pref = context.GetService<PreferenceManager>().GetPreference<ClientAutomationCommon.Core.Preference>();
                IsVisible = pref.DebugMode;
            }
            return IsVisible.Value;
        }
    }
}
