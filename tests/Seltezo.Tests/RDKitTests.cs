using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Seltezo.RDKit.Client;
using Seltezo.RDKit.Common;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// J14 drawing: 027's proxy as the molecule renderer calls it (a new proxy, Init, then one
    /// From*ToPng call), running 029 in its worker domain over the GraphMolWrap stand-in.
    /// </summary>
    public class RDKitTests
    {
        private const string Paracetamol = @"
     RDKit          2D

 11 11  0  0  0  0  0  0  0  0999 V2000
   -4.2313   -0.2780    0.0000 C   0  0
   -2.7824    0.1103    0.0000 C   0  0
   -2.3942    1.5592    0.0000 O   0  0
   -1.7218   -0.9504    0.0000 N   0  0
   -0.2729   -0.5622    0.0000 C   0  0
    0.1153    0.8867    0.0000 C   0  0
    1.5642    1.2750    0.0000 C   0  0
    2.6249    0.2143    0.0000 C   0  0
    4.0738    0.6025    0.0000 O   0  0
    2.2367   -1.2346    0.0000 C   0  0
    0.7878   -1.6228    0.0000 C   0  0
  1  2  1  0
  2  3  2  0
  2  4  1  0
  4  5  1  0
  5  6  2  0
  6  7  1  0
  7  8  2  0
  8  9  1  0
  8 10  1  0
 10 11  2  0
 11  5  1  0
M  END
";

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

        [Fact]
        public void MolfileSmilesAndInChiBecomePngDrawings()
        {
            var images = new[]
            {
                Render((p, o) => p.FromMolToPng(Paracetamol, o), Options()),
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
        public void HighlightedAtomsAreDrawnInTheirColour()
        {
            ConverterOption options = Options();
            options.HighlightedAtoms = new List<HighlightGroup> { new HighlightGroup(new[] { 5, 6, 7 }) { ColorAsArgb = Color.Magenta.ToArgb() } };

            Bitmap image = Render((p, o) => p.FromMolToPng(Paracetamol, o), options);

            Assert.True(CountPixels(image, c => c.A > 200 && c.R > 230 && c.G < 40 && c.B > 230) > 50);
            Assert.Equal(0, CountPixels(Render((p, o) => p.FromMolToPng(Paracetamol, o), Options()), c => c.R > 230 && c.G < 40 && c.B > 230));
        }

        [Fact]
        public void UnreadableSmilesEndsInAnError()
        {
            Assert.ThrowsAny<Exception>(() => Render((p, o) => p.FromSmilesToPng("C1CC(", o), Options()));
        }
    }
}
