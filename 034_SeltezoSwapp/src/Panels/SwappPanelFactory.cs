/*
 * Registers the SWAPP panel type with the host. The private constructor ties an identifier, named
 * after the panel's full type name, to the tool icon, a left-docked place at position 0 and the
 * web panel licence function. Register is the only place an instance is made.
 */
using System;
using MashupWebPanel.Core.Context;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Layout;

namespace Seltezo.Swapp.Panels
{
    public sealed class SwappPanelFactory : CustomPanelFactory<SwappPanel>
    {
        private SwappPanelFactory()
            : base(SwappIdentifiers.SwappPanel, MashupWebPanelApplicationContext.GetToolIcon(), new DockingPlacement(PanelRegion.Left, 0),
                  PanelState.Docked, MashupWebPanelLicense.Functions.seltezoWPLicense)
        {
        }

        protected override SwappPanel CreateCore(IServiceProvider context)
        {
            return new SwappPanel();
        }

        public static void Register(AddIn.PanelRegistrar registrar)
        {
            registrar.Register(new SwappPanelFactory());
        }

        private sealed class SwappIdentifiers : CustomTypeIdentifiers
        {
            /// <summary>
            /// The display name "SWAPP" and the description are fixed here, not taken from the
            /// application context.
            /// </summary>
            public static readonly CustomTypeIdentifier SwappPanel = CreateTypeIdentifier(typeof(SwappPanel).FullName, "SWAPP", "The SWAPP web application");
        }
    }
}
