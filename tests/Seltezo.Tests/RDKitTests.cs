using System;
using System.Drawing;
using System.IO;
using Seltezo.RDKit.Client;
using Seltezo.RDKit.Common;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// Molecule drawing: 027's proxy as the molecule renderer calls it (a new proxy, Init, then one
    /// From*ToPng call), running 029 in its worker domain over the GraphMolWrap stand-in, for the
    /// structure formats RendererTests does not draw.
    /// </summary>
    public class RDKitTests
    {
        private static Bitmap Render(Func<RdKitMoleculeToImageConverterProxy, ConverterOption, string> convert, ConverterOption options)
        {
            using (var proxy = new RdKitMoleculeToImageConverterProxy())
            {
                proxy.Init();
                return new Bitmap(new MemoryStream(Convert.FromBase64String(convert(proxy, options))));
            }
        }

        private static ConverterOption Options()
        {
            return new ConverterOption { ImageSize = new ImageSize { Width = 240, Height = 160 } };
        }

        internal static int CountPixels(Bitmap image, Func<Color, bool> match)
        {
            int count = 0;
            for (int x = 0; x < image.Width; x++)
                for (int y = 0; y < image.Height; y++)
                    if (match(image.GetPixel(x, y))) count++;
            return count;
        }

        /// <summary>
        /// The molfile drawing, its highlight and a SMILES error are RendererTests'.
        /// </summary>
        [Fact]
        public void SmilesAndInChiBecomePngDrawings()
        {
            var images = new[]
            {
                Render((p, o) => p.FromSmilesToPng("CC(=O)Oc1ccccc1C(=O)O", o), Options()),
                Render((p, o) => p.FromInChiToPng("InChI=1S/C8H10N4O2/c1-10-4-9-6-5(10)7(13)12(3)8(14)11(6)2/h4H,1-3H3", o), Options())
            };

            foreach (Bitmap image in images)
            {
                Assert.Equal(new Size(240, 160), image.Size);
                // Bonds and labels are drawn on a transparent background.
                Assert.True(CountPixels(image, c => c.A > 200 && c.GetBrightness() < 0.3) > 100);
                Assert.Equal(0, image.GetPixel(0, 0).A);
            }
        }

        [Fact]
        public void RgbHighlightColourIsReadAsThatColour()
        {
            Assert.Equal(Color.FromArgb(255, 255, 0, 255).ToArgb(), HighlightGroup.GetColorFromString("rgb(255, 0, 255)").ToArgb());
        }
    }
}
