// Stands in for the host API: where a panel is docked.
namespace Spotfire.Dxp.Application.Layout
{
    public enum PanelRegion
    {
        Right,
        Left,
        TopLeft,
        Center,
        LeftEdge
    }

    public enum PanelState
    {
        Docked,
        Popover
    }

    public sealed class DockingPlacement
    {
        public DockingPlacement(PanelRegion region, int position)
        {
            Region = region;
        }

        public PanelRegion Region { get; }

        public bool IsDocked
        {
            get { return true; }
        }
    }
}
