/*
 * Panel factory for ConnectorWebPanelForWebPlayer. It uses the type identifier from
 * ConnectorWebPanelForWebPlayerCustomIdentifiers and places new panels docked in the left region
 * at position 0, under the seltezoWPLicense function. Register wraps registration in error
 * handling, so an exception from the registrar, such as a second registration, is logged instead
 * of breaking add-in startup.
 */
using System;
using log4net;
using MashupWebPanel.Core.Context;
using Spotfire.Dxp.Application.Extension;
using static Spotfire.Dxp.Application.Extension.AddIn;
using Spotfire.Dxp.Application.Layout;
using Seltezo.WebPanelForWebPlayer.Properties;

namespace Seltezo.WebPanelForWebPlayer.ConnectorWebPanel
{
    /// <summary>
    /// The factory for <see cref="ConnectorWebPanelForWebPlayer"/>.
    /// </summary>
    public class ConnectorWebPanelForWebPlayerFactory : CustomPanelFactory<ConnectorWebPanelForWebPlayer>
    {
        // Log initialization
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConnectorWebPanelForWebPlayer));
        /// <summary>
        /// Initializes an instance of <see cref="ConnectorWebPanelForWebPlayerFactory"/> class.
        /// </summary>
        public ConnectorWebPanelForWebPlayerFactory()
           : base(ConnectorWebPanelForWebPlayerCustomIdentifiers.ConnectorWebPanelForWebPlayer,
               Resources.panel_icon.ToBitmap(),
               new DockingPlacement(PanelRegion.Left, 0),
               PanelState.Docked,
               MashupWebPanelLicense.Functions.seltezoWPLicense)
        {
        }

        /// <inheritdoc />
        protected override ConnectorWebPanelForWebPlayer CreateCore(IServiceProvider context)
        {
            // Each call returns a new, unconfigured panel; no state is shared between panels.
            return new ConnectorWebPanelForWebPlayer();
        }

        public static void Register(PanelRegistrar registrar)
        {
            try
            {
                registrar.Register(new ConnectorWebPanelForWebPlayerFactory());
            }
            catch (Exception e)
            {
                // The exception is swallowed, so the caller goes on to register the remaining
                // panel factories.
                Logger.Warn($"Error while registering {typeof(ConnectorWebPanelForWebPlayerFactory)}. It may have already been registered", e);
            }
        }

    }
}
