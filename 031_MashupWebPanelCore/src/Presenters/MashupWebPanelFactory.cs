/*
 * Registers how the host creates the docked web panel. The factory gives the base panel factory a
 * type identifier, a left-docked place at position 0 and a docked start state. Each panel it
 * builds is a fresh presenter, and the service provider passed in is not read.
 */
using System;
using System.Drawing;
using MashupWebPanel.Core.Context;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Layout;

namespace MashupWebPanel.Core.Presenters
{
    public sealed class MashupWebPanelFactory : CustomPanelFactory<MashupWebPanelPresenter>
    {
        public MashupWebPanelFactory(Image icon)
            : base(Identifiers.MashupWebPanel, icon, new DockingPlacement(PanelRegion.Left, 0), PanelState.Docked, null)
        {
        }

        protected override MashupWebPanelPresenter CreateCore(IServiceProvider context)
        {
            return new MashupWebPanelPresenter();
        }

        private sealed class Identifiers : CustomTypeIdentifiers
        {
            /// <summary>
            /// The presenter's full type name is the identifier's name, and the panel title serves
            /// as both its display name and its description.
            /// </summary>
            public static readonly CustomTypeIdentifier MashupWebPanel = CreateTypeIdentifier(typeof(MashupWebPanelPresenter).FullName,
                MashupWebPanelApplicationContext.GetPanelTitle(), MashupWebPanelApplicationContext.GetPanelTitle());
        }
    }
}
