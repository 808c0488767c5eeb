/*
 * Declares the custom type identifier for the 3D viewer panel, built from an internal name, a
 * display name and a description.
 */
using Seltezo.DataSource.LiveDesign.Connector;
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    public class ThreedViewerTypeIdentifier : CustomTypeIdentifiers
    {
        public static readonly CustomTypeIdentifier ThreedViewerCustomPanelTypeIdentifier = CreateTypeIdentifier("Seltezo.ThreedViewer.ThreedViewerCustomPanel", "Seltezo 3D Viewer [Beta]", "LiveDesign 3D viewer for Spotfire by Seltezo");
    }
}
