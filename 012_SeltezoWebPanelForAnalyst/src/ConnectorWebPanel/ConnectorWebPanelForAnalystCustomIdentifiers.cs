/*
 * Creates and registers the custom type identifier for the analyst connector panel so the panel
 * can be serialized and found by name. The identifier name equals the panel class's full type
 * name, and both display texts are the panel title with a suffix.
 */
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Utils;
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.WebPanelForAnalyst.ConnectorWebPanel
{
    public sealed class ConnectorWebPanelForAnalystCustomIdentifiers : CustomTypeIdentifiers
    {

        public static readonly string ConnectorWebPanelForAnalystIdentifierName = "Seltezo.WebPanelForAnalyst.ConnectorWebPanel.ConnectorWebPanelForAnalyst";

        public static readonly CustomTypeIdentifier ConnectorWebPanelForAnalyst = CreateTypeIdentifier(ConnectorWebPanelForAnalystIdentifierName,
            MashupWebPanelApplicationContext.GetPanelTitle() + " [Beta]",
            MashupWebPanelApplicationContext.GetPanelTitle() + " [Beta]"
            );


        /// <summary>
        /// Static field initializers run before this body, so the identifier passed here is already
        /// built.
        /// </summary>
        static ConnectorWebPanelForAnalystCustomIdentifiers()
        {
            // Register type identifier to enable serialization

            TypeIdentifierRegistryService.RegisterTypeIdentifier(ConnectorWebPanelForAnalystIdentifierName, ConnectorWebPanelForAnalyst);

        }
    }
}
