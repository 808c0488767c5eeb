/*
 * Tests the molecule renderer add-in through the host runner. Render writes a one-row, one-column
 * SBDF file whose column carries a ContentType property and opens it as table "cells". It then has
 * the runner draw the Structure column with the registered renderer, and reads back 0.png, or null
 * when no PNG was written. The runner's printed output is captured in m_output, where each row's
 * tooltip can be checked. Three tests pass the licence by writing a per-user status first, and the
 * last test leaves it unset to see the refused path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Seltezo.Renderers;
using Seltezo.Renderers.Utils;
using Spotfire.Dxp.Data.Formats.Sbdf;
using SpotfireHost;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The molecule renderer add-in as the host runner joins it: a one-cell table opened from
    /// an SBDF file, drawn through the registered factory and renderer (RenderCore).
    /// </summary>
    public sealed class RendererTests : IDisposable
    {
        /// <summary>
        /// The runner's render command uses this name to find the renderer.
        /// </summary>
        private const string RendererId = "Seltezo.Renderers.MoleculeRenderer";
        /// <summary>
        /// The Guid makes each test instance use its own temporary folder.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "renderer-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The captured output holds the runner's "row N: ..." lines that the tooltip assertions
        /// search.
        /// </summary>
        private readonly StringWriter m_output = new StringWriter();
        private readonly HostRunner m_host;

        public RendererTests()
        {
            // Render writes cells.sbdf into this folder, so the folder must exist first.
            Directory.CreateDirectory(m_folder);
            m_host = new HostRunner(new[] { typeof(RendererAddin).Assembly }, Path.Combine(m_folder, "preferences.json"),
                Path.Combine(m_folder, "Library"), 0, m_output);
        }

        /// <summary>
        /// Behind the licence check: the status its start-up check stores when it passes.
        /// </summary>
        private static void PassLicenceCheck()
        {
            // The status is keyed by Environment.UserName, the same key under which the start-up
            // check stores it.
            RendererContext.LicenseStatusByUser[Environment.UserName] = new LicenseStatus { IsOk = true };
        }

        private static string Benzene()
        {
            // Splitting on the "$$$$\n" terminator and taking index 1 gives the second record of
            // two.sdf. The split only matches "\n" line endings.
            string record = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "two.sdf")).Split(new[] { "$$$$\n" }, StringSplitOptions.None)[1];
            // This keeps the molblock up to "M  END", drops any SD data fields after it, and ends
            // it with a newline.
            return record.Substring(0, record.IndexOf("M  END", StringComparison.Ordinal)) + "M  END\n";
        }

        /// <summary>
        /// Renders the cell; returns the image of row 0, or null when the renderer gave none.
        /// </summary>
        private Bitmap Render(string contentType, SbdfValueType type, object value)
        {
            string file = Path.Combine(m_folder, "cells.sbdf");
            // The SBDF is written in the required order: file header, then table metadata, then
            // rows. Disposing SbdfTableWriter finishes the row data.
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                var column = new SbdfColumnMetadata("Structure", type);
                // The ContentType decides how the renderer reads the cell's value.
                column.AddProperty("ContentType", contentType);
                var builder = new SbdfTableMetadataBuilder();
                builder.AddColumn(column);
                SbdfTableMetadata table = builder.Build();
                SbdfFileHeader.WriteCurrentVersion(writer);
                table.Write(writer);
                using (var rows = new SbdfTableWriter(writer, table))
                    rows.AddValue(value);
            }
            string images = Path.Combine(m_folder, "images");
            // The render command then draws column Structure of table "cells" into
            // images/<row>.png.
            m_host.Execute("open-data " + file + " cells");
            m_host.Execute("render cells Structure " + RendererId + " " + images);
            string png = Path.Combine(images, "0.png");
            // When no file exists the renderer gave no image, but its tooltip is still printed in
            // m_output.
            return File.Exists(png) ? new Bitmap(new MemoryStream(File.ReadAllBytes(png))) : null;
        }

        [Fact]
        public void MolfileCellBecomesThePngOfItsMolecule()
        {
            PassLicenceCheck();

            Bitmap image = Render("chemical/x-mdl-molfile", SbdfValueType.Binary, Encoding.UTF8.GetBytes(Benzene()));

            Assert.Equal(new Size(300, 200), image.Size);
            Assert.True(RDKitTests.CountPixels(image, c => c.A > 200 && c.GetBrightness() < 0.3) > 100);
        }

        [Fact]
        public void HighlightedSeltezoMoleculeIsDrawnInItsHighlightColour()
        {
            PassLicenceCheck();
            // A chemical/x-seltezo-mol cell is JSON: a molBlock plus highlight groups of atom
            // indexes, a colour and an opacity.
            var molecule = new JObject
            {
                ["molBlock"] = Benzene(),
                ["highlightedAtoms"] = new JArray(new JObject { ["indexes"] = new JArray(1, 2, 3), ["color"] = "#FF00FF", ["opacity"] = 1.0 })
            };

            Bitmap image = Render("chemical/x-seltezo-mol", SbdfValueType.String, molecule.ToString());

            // Near-magenta pixels can only come from the highlight of atoms 1, 2 and 3, drawn in
            // #FF00FF at opacity 1.
            Assert.True(RDKitTests.CountPixels(image, c => c.A > 200 && c.R > 230 && c.G < 40 && c.B > 230) > 50);
        }

        [Fact]
        public void UnreadableSmilesCellGetsTheErrorTooltip()
        {
            PassLicenceCheck();

            // "C1CC(" leaves a ring and a branch open, so no image is drawn and the error tooltip
            // is printed instead.
            Assert.Null(Render("chemical/x-daylight-smiles", SbdfValueType.String, "C1CC("));
            Assert.Contains("row 0: no image (Error rendering molecule. See Spotfire log for details.)", m_output.ToString());
        }

        [Fact]
        public void WhileTheLicenceIsRefusedCellsGetTheLicenceTooltip()
        {
            // PassLicenceCheck is not called here, so even valid SMILES gets no image, only the
            // licence tooltip.
            Assert.Null(Render("chemical/x-daylight-smiles", SbdfValueType.String, "CCO"));
            Assert.Contains("row 0: no image (Seltezo Renderers license has expired or is invalid.", m_output.ToString());
        }

        public void Dispose()
        {
            m_host.Dispose();
            Directory.Delete(m_folder, true);
        }
    }
}
