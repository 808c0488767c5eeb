/*
 * Renders each molecule to SVG with RDKit, parses it as XML, rasterises it with the Svg library
 * and returns the PNG bytes as base64. Unlike the server-image generator, it does not catch parse
 * or render failures, so they reach the caller.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using GraphMolWrap;
using Svg;

namespace Seltezo.DataSource.LiveDesign.Sbdf.ColumnGenerators
{
	public class PNGColumnGeneratorFromRDKit : BaseColumnGenerator
	{
		public PNGColumnGeneratorFromRDKit() : base("Structure <PNG>", "image/png"){}
		public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
		{
			string svg = rdKitmolecule.ToSVG();
			var xml = new XmlDocument();
			xml.LoadXml(svg);

			using (Bitmap doc = SvgDocument.Open(xml).Draw())
			using (MemoryStream memoryStream = new MemoryStream())
			{
				doc.Save(memoryStream, ImageFormat.Png);
				return System.Convert.ToBase64String(memoryStream.ToArray());
			}

		}
	}
}
