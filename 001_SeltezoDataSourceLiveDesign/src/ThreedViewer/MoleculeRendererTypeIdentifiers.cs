/*
 * Declares one custom type identifier for the 3D molecule renderer, with its internal name,
 * display name and description.
 */
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    public class MoleculeRendererTypeIdentifiers : CustomTypeIdentifiers
    {
        /// <summary>
        /// Identifier for the Molecule Renderer.
        /// </summary>
        public static readonly CustomTypeIdentifier MoleculeRenderer =
            CreateTypeIdentifier(
                "Seltezo.Renderers.MoleculeRendererForThreed", "Seltezo 3D", "Renders 3D id from LiveDesign into images.");
    }
}
