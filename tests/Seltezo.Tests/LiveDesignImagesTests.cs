using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using LiveDesignStandIn;
using Newtonsoft.Json.Linq;
using Seltezo.DataSource.LiveDesign;
using Seltezo.DataSource.LiveDesign.Images;
using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.LiveDesign.Client;
using Spotfire.Dxp.Application.Tools;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Data;
using SpotfireHost;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The LiveDesign image/attachment renderer and the attachment download tool on report
    /// 100 imported from the LiveDesign stand-in past the licence check, the user signed in
    /// by the data source. In the copy of the stand-in's data, CPD-2's plate image is a file the server lacks and
    /// CPD-1's "Chemist notes" cell holds attachment 1.
    /// </summary>
    public sealed class LiveDesignImagesTests : LiveDesignHostTest
    {
        private readonly DataTable m_table;

        public LiveDesignImagesTests()
            : base(data =>
            {
                string observations = Path.Combine(data, "observations.json");
                JArray values = JArray.Parse(File.ReadAllText(observations));
                values.Single(o => (string)o["entity_id"] == "CPD-2" && (string)o["addable_column_id"] == "7")["value"] = "missing.png";
                values.Single(o => (string)o["entity_id"] == "CPD-1" && (string)o["addable_column_id"] == "6")["value"] = "1";
                File.WriteAllText(observations, values.ToString());
            })
        {
            m_host.Application.OpenNew();
            var source = LicensedSource("100");
            // What its connection check does once the sign-in works: the user's session is kept.
            source.SetAuthenticationInformationForUser(m_host.Application, new LiveDesignModel(""));
            m_table = m_host.Application.Document.Data.Tables.Add("Report", source);
        }

        /// <summary>
        /// Draws the column's cells with the registered renderer; the image of each row, null where
        /// the renderer gave none.
        /// </summary>
        private Bitmap[] Render(string column)
        {
            string images = Path.Combine(m_folder, "images");
            m_host.Execute("render Report \"" + column + "\" Seltezo.DataSource.LiveDesign.Images.LiveDesignColumnImageRenderer " + images);
            return Enumerable.Range(0, m_table.RowCount).Select(row => Path.Combine(images, row + ".png"))
                .Select(png => File.Exists(png) ? new Bitmap(new MemoryStream(File.ReadAllBytes(png))) : null).ToArray();
        }

        [Fact]
        public void RendererDrawsThePngAndTheSvgImageOfTheReport()
        {
            Bitmap[] images = Render("Plate image");

            // CPD-1.png is one white pixel, scaled to the cell.
            Assert.Equal(Color.FromArgb(255, 255, 255, 255), images[0].GetPixel(150, 100));
            // CPD-3.svg: a blue and a red disc on a background the renderer leaves unfilled.
            Assert.True(RDKitTests.CountPixels(images[2], c => c.A > 200 && c.B > 150 && c.R < 80) > 1000);
            Assert.True(RDKitTests.CountPixels(images[2], c => c.A > 200 && c.R > 150 && c.B < 80) > 1000);
            Assert.Equal(0, images[2].GetPixel(2, 2).A);
            Assert.Contains("row 2: " + Path.Combine(m_folder, "images", "2.png") + " (" + m_url + "/livedesign/api/image/CPD-3.svg)", m_output.ToString());
        }

        [Fact]
        public void ImageTheServerLacksLeavesABlankCellWithTheNoImageTooltip()
        {
            Bitmap missing = Render("Plate image")[1];

            Assert.Equal(0, RDKitTests.CountPixels(missing, c => c.A > 0));
            Assert.Contains("row 1: " + Path.Combine(m_folder, "images", "1.png") + " (No valid image from LiveDesign)", m_output.ToString());
        }

        [Fact]
        public void AttachmentCellGetsTheDownloadIconAndItsFileNameAsTooltip()
        {
            Render("Chemist notes");

            Assert.Contains("(" + m_url + "/livedesign/api/attachment/1\nFilename: assay_protocol.txt)", m_output.ToString());
        }

        /// <summary>
        /// The tool as the host runs it once its licensed function is granted.
        /// </summary>
        private sealed class DownloadToolPastItsCheck : LiveDesignAttachmentDownloadTool
        {
            public IEnumerable<object> Run(TablePlotCellContext context)
            {
                return ExecuteAndPromptCore(context);
            }
        }

        /// <summary>
        /// The prompt model the tool yields for the "Chemist notes" cell of CPD-1.
        /// </summary>
        private LiveDesignAttachmentDownloadModel Download()
        {
            var plot = m_host.Application.Document.ActivePageReference.Visuals.AddNew(VisualTypeIdentifiers.Table).As<TablePlot>();
            plot.Data.DataTableReference = m_table;
            TableColumn column = plot.TableColumns.Single(c => c.DataColumn.Name == "Chemist notes");
            return (LiveDesignAttachmentDownloadModel)new DownloadToolPastItsCheck().Run(new TablePlotCellContext(plot, column, column.DataColumn.ValueAt(0))).First();
        }

        [Fact]
        public void DownloadToolHandsTheAttachmentBytesToItsPrompt()
        {
            LiveDesignAttachmentDownloadModel model = Download();

            Assert.Equal("assay_protocol.txt", model.FileName);
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_data, "attachments", "assay_protocol.txt")), model.DownloadedFile);
        }

        [Fact]
        public void AttachmentAboveTheWebSizeLimitIsHandedBackAsItsUrl()
        {
            LiveDesignDataSourceContext.GetPreferences<AdvancedConfigurationPreferences>(m_host.Application).MaximumAttachmentSizeInMegaBytesForDownloadThroughLiveDesignUrl = 0;

            LiveDesignAttachmentDownloadModel model = Download();

            Assert.Null(model.DownloadedFile);
            Assert.Equal(m_url + "/livedesign/api/attachment/1", model.DownloadUrl);
        }
    }
}
