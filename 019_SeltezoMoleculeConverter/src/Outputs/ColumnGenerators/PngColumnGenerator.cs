namespace Seltezo.MoleculeConverter.Outputs.ColumnGenerators
{
    using System.ComponentModel.Composition;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Xml;

    using GraphMolWrap;

    using global::Svg;

    /// <summary>
    /// sbdf Column generator that returns Images as PNG
    /// </summary>
    [Export("PNG", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PngColumnGenerator : SbdfMoleculesColumnGeneratorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PngColumnGenerator"/> class
        /// generating a picture column (image/png)
        /// </summary>
        public PngColumnGenerator()
            : base("Structure <PNG>", "image/png")
        {
        }

        /// <summary>
        /// Gets the png
        /// </summary>
        /// <param name="rdKitmolecule">The molecule</param>
        /// <returns>The png</returns>
        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
        {
            // The RDKit SVG text is parsed into XML so the Svg library can render it. Malformed
            // output throws to the caller, because this method catches nothing.
            var svg = rdKitmolecule.ToSVG();
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(svg);

            // Renders at the SVG document's own size, and the bitmap is disposed once it is
            // encoded.
            using (var result = SvgDocument.Open(xmlDocument).Draw())
            {
                using (var ms = new MemoryStream())
                {
                    result.Save(ms, ImageFormat.Png);
                    // The binary column takes its value as a base64 string.
                    return System.Convert.ToBase64String(ms.ToArray());
                }
            }
        }
    }
}
