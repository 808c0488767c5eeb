// Stands in for the host API: where a panel is docked.
namespace Spotfire.Dxp.Application.Layout
{
    public enum PanelRegion
    {
        Right
    }

    public enum PanelState
    {
        Docked
    }

    public sealed class DockingPlacement
    {
        public DockingPlacement(PanelRegion region, int position)
        {
        }
    }
}
