/*
 * Creates sketcher panels, docked by default in the right region at position 0. Each CreateCore
 * call builds a new SketcherCustomPanel, whose constructor adds the default document properties.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Layout;

namespace Seltezo.Sketcher.Panel
{
    public sealed class SketcherCustomPanelFactory : CustomPanelFactory<SketcherCustomPanel>
    {
        public SketcherCustomPanelFactory()
          : base(SketcherCustomPanelIdentifiers.SketcherCustomPanel, Properties.Resources.Panel, new DockingPlacement(PanelRegion.Right, 0), PanelState.Docked, null)
        {
        }

        protected override SketcherCustomPanel CreateCore(System.IServiceProvider context)
        {
            return new SketcherCustomPanel();
        }
    }
}
