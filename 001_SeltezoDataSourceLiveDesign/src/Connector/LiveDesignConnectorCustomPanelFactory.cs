/*
 * Registers the LiveDesign Connector as a Spotfire custom panel. The base constructor receives its
 * type identifier, icon, left docking place, docked state and the licensed function it is tied to.
 * CreateCore returns a new LiveDesignConnectorCustomPanel each time it is called.
 */
using System;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Layout;
using Seltezo.DataSource.LiveDesign.Properties;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    /// <summary>
    /// Creates the LiveDesign Connector panel, docked on the left.
    /// </summary>
    public class LiveDesignConnectorCustomPanelFactory : CustomPanelFactory<LiveDesignConnectorCustomPanel>
    {
        public LiveDesignConnectorCustomPanelFactory()
            : base(LiveDesignDataSourceTypeIdentifier.LiveDesignConnectorCustomPanel, Resources._3dViz, new DockingPlacement(PanelRegion.Left, 0), PanelState.Docked, LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction)
        {
        }

        protected override LiveDesignConnectorCustomPanel CreateCore(IServiceProvider context)
        {
            return new LiveDesignConnectorCustomPanel();
        }
    }
}
