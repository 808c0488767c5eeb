/*
 * Declares the single type identifier that the panel factory and DataFunctionsTool use to find or
 * add the data functions panel on a page.
 */
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataFunctionPanel
{
    public sealed class DataFunctionsCustomPanelIdentifiers : CustomTypeIdentifiers
    {
        public static readonly CustomTypeIdentifier DataFunctionsCustomPanel = 
            CreateTypeIdentifier(
                "Seltezo.DataFunctions.DataFunctionsCustomPanel"
                , "Seltezo Pipeline Pilot Data Functions"
                , "Pipeline Pilot Data Functions");
    }
}
