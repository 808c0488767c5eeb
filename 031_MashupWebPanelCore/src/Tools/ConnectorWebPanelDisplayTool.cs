using System.Drawing;
using MashupWebPanel.Core.Presenters;
using Spotfire.Dxp.Framework.License;

namespace MashupWebPanel.Core.Tools
{
    /// <summary>
    /// Shows a web panel in the opened document (the start document when none is open).
    /// </summary>
    public abstract class ConnectorWebPanelDisplayTool : ConnectorWebPanelTool
    {
        protected ConnectorWebPanelDisplayTool(string menuText, LicensedFunction licensedFunction, Image icon, params string[] menuPath)
            : base(menuText, licensedFunction, icon, menuPath)
        {
            KeepOpenedDocument = true;
        }

        protected void ShowPanel<T>(Spotfire.Dxp.Application.AnalysisApplication context) where T : ConnectorWebPanel, new()
        {
            ShowTypedPanel<T>(context);
        }
    }
}
