/*
 * Renders each molecule as a 200 by 200 PNG with RDKit's Cairo drawer and stores it base64-encoded
 * in a binary SBDF column.
 */
using System;
using System.ComponentModel.Composition;
using GraphMolWrap;

namespace Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators
{
    [Export("PNG", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PngColumnGenerator : SbdfMoleculesColumnGeneratorBase
    {
        const int DefaultWidth = 200;
        const int DefaultHeight = 200;
        public PngColumnGenerator() : base("Structure <PNG>", "image/png", null)
        {}

        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
        {
            using (var drawer = new MolDraw2DCairo(DefaultWidth, DefaultHeight))
            {
                drawer.drawMolecule(rdKitmolecule);
                // finishDrawing must come before getImage, which then returns the completed PNG
                // bytes.
                drawer.finishDrawing();

                using (var image = drawer.getImage())
                {
                    // Both the image buffer and the drawer are disposed as the value returns.
                    return Convert.ToBase64String(image.ToArray());
                }
            }
        }
    }
}
