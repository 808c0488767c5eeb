// Stands in for the host API: what an opened document holds in place of a saved panel whose
// add-in is not loaded (or whose licensed function is not granted); it names the panel's type.
using Spotfire.Dxp.Application.Extension;

namespace Spotfire.Dxp.Application
{
    public sealed class PanelStandIn : CustomPanel
    {
        internal PanelStandIn(string missingExtensionName)
        {
            MissingExtensionName = missingExtensionName;
        }

        internal string MissingExtensionName { get; }
    }
}
