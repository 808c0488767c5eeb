/*
 * Factory that lets Spotfire create the analyst connector panel. The base is given the panel's
 * type identifier, its icon, a docked placement in the left region at index 0, and the license
 * function. Register adds one factory to the registrar and turns any failure into a warning
 * instead of an exception.
 */
using log4net;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Presenters;
using MashupWebPanel.Core.Views;
using Seltezo.WebPanelForAnalyst.Properties;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using static Spotfire.Dxp.Application.Extension.AddIn;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Framework.Persistence;
using System;

namespace Seltezo.WebPanelForAnalyst.ConnectorWebPanel
{
    public class ConnectorWebPanelForAnalystFactory : CustomPanelFactory<ConnectorWebPanelForAnalyst>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConnectorWebPanelForAnalyst));

        public ConnectorWebPanelForAnalystFactory() : base(ConnectorWebPanelForAnalystCustomIdentifiers.ConnectorWebPanelForAnalyst
            , Resources.panel_icon.ToBitmap()
            , new DockingPlacement(PanelRegion.Left, 0)
            , PanelState.Docked
            , MashupWebPanelLicense.Functions.seltezoWPLicense
        )
        {

        }

        /// <summary>
        /// Returns a fresh panel each time; all configuration comes from the base constructor
        /// arguments.
        /// </summary>
        protected override ConnectorWebPanelForAnalyst CreateCore(IServiceProvider context)
        {
            return new ConnectorWebPanelForAnalyst();
        }

        public static void Register(PanelRegistrar registrar)
        {
            try
            {
                registrar.Register(new ConnectorWebPanelForAnalystFactory());
            }
            catch (Exception exc)
            {
                // Swallowing the exception lets the remaining add-in registrations go on when this
                // factory was already registered.
                Logger.Warn(string.Format("Error while registering {0}. It may have already been registered", typeof(ConnectorWebPanelForAnalystFactory)), exc);
            }
        }
    }
}
