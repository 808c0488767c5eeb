using Spotfire.Dxp.Application.Extension;

namespace Seltezo.Renderers
{
    ///<summary>
    /// Identifiers for renderers
    ///</summary>
    public class MoleculeRendererTypeIdentifiers : CustomTypeIdentifiers
    {
        ///<summary>
        /// Ot descripe extension.
        ///</summary>
        public static readonly CustomTypeIdentifier MoleculeRenderer = CreateTypeIdentifier("Seltezo.Renderers.MoleculeRenderer", "Seltezo Molecule Renderer",
            "Renders molecules as SVG images showing atoms/bonds or HELM representation.");
    }
}
