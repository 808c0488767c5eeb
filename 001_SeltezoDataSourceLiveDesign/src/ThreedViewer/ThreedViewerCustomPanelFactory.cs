/*
 * Registers the 3D viewer panel type with its identifier, icon, top-left docking placement,
 * popover state and license function, and builds a new panel whenever the host asks for one.
 */
using System;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Application.Extension;
using Seltezo.DataSource.LiveDesign.Properties;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    /// <summary>
    /// LiveDesignDataSource panel factory
    /// </summary>
    public class ThreedViewerCustomPanelFactory : CustomPanelFactory<ThreedViewerCustomPanel>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ThreedViewerCustomPanelFactory() : base(ThreedViewerTypeIdentifier.ThreedViewerCustomPanelTypeIdentifier, Resources._3dViz, new DockingPlacement(PanelRegion.TopLeft, 0), PanelState.Popover, LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction)
        {
        }

        /// <summary>
        /// Uses the default constructor, so the new panel resolves its notification service at
        /// creation.
        /// </summary>
        protected override ThreedViewerCustomPanel CreateCore(IServiceProvider context)
        {
            return new ThreedViewerCustomPanel();
        }
    }
}
