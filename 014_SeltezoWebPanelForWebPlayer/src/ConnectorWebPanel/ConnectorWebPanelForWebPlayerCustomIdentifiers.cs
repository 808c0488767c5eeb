using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Utils;
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.WebPanelForWebPlayer.ConnectorWebPanel
{
    /// <summary>
    /// This class provides indentifiers that are used for setting and getting the various parts of what makes
    /// up the Panel (<see cref="Spotfire.Dxp.Application.Extension.CustomTypeIdentifiers"/>) that is responsible for maintaining 
    /// the list of Webcomponent's URL to be dispayed.
    /// </summary>
    public class ConnectorWebPanelForWebPlayerCustomIdentifiers : CustomTypeIdentifiers
    {
        /// <summary>
        /// Name of the CustomTypeIdentifier used by ConnectorWebPanelForWebPlayer
        /// </summary>
        public static readonly string ConnectorWebPanelForWebPlayerIdentifierName = $"{typeof(ConnectorWebPanelForWebPlayer)}";

        /// <summary>
        /// Used to identify custom components of type ConnectorWebPanelForWebPlayer
        /// </summary>
        public static readonly CustomTypeIdentifier ConnectorWebPanelForWebPlayer =
            CreateTypeIdentifier(ConnectorWebPanelForWebPlayerIdentifierName,MashupWebPanelApplicationContext.GetPanelTitle(),
                MashupWebPanelApplicationContext.GetPanelTitle());

        /// <summary>
        /// Registering by the full type name lets the shared library map the saved identifier back
        /// to this panel type.
        /// </summary>
        static ConnectorWebPanelForWebPlayerCustomIdentifiers()
        {
            // This runs on the first access to the class, after the static fields above have been
            // initialised, so ConnectorWebPanelForWebPlayer is never null here.
            TypeIdentifierRegistryService.RegisterTypeIdentifier(ConnectorWebPanelForWebPlayerIdentifierName, ConnectorWebPanelForWebPlayer);
        }
    }
}
