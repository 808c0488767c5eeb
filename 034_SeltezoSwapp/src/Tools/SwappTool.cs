/*
 * Adds a "SWAPP" entry under the application's top menu category, licensed by the web panel
 * licence function and shown with the tool icon. Its ShowPanel override shows the SWAPP panel by
 * its type in the given application.
 */
using System.Drawing;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Tools;
using Seltezo.Swapp.Panels;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.Swapp.Tools
{
    /// <summary>
    /// Opens the start document and shows the SWAPP panel in it.
    /// </summary>
    public class SwappTool : ConnectorWebPanelTool
    {
        public SwappTool()
            : this("SWAPP", MashupWebPanelLicense.Functions.seltezoWPLicense, MashupWebPanelApplicationContext.GetToolIcon(),
                  MashupWebPanelApplicationContext.GetTopMenuCategory())
        {
        }

        /// <summary>
        /// Lets callers choose the text, licence, icon and menu path; the parameterless constructor
        /// fills them for the SWAPP entry.
        /// </summary>
        public SwappTool(string text, LicensedFunction licensedFunction, Image icon, params string[] menuPath)
            : base(text, licensedFunction, icon, menuPath)
        {
        }

        protected override void ShowPanel(AnalysisApplication context)
        {
            ShowTypedPanel<SwappPanel>(context);
        }
    }
}
