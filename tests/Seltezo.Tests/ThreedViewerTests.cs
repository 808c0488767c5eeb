using System;
using System.IO;
using System.Linq;
using System.Net;
using LiveDesignStandIn;
using Newtonsoft.Json.Linq;
using Seltezo.DataSource.LiveDesign;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.ThreedViewer;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.RdkitWrapper;
using Spotfire.Dxp.Application.Tools;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Data;
using SpotfireHost;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The 3D viewer of the LiveDesign add-in in the host runner, against the LiveDesign
    /// stand-in (report 101 has a 3D column; CPD-1's pose pair is two .mae attachments). The
    /// licence is refused, so the pick-row tool is run the way the host runs it once its checks pass.
    /// </summary>
    public sealed class ThreedViewerTests : LiveDesignHostTest
    {
        private const string PanelId = "Seltezo.ThreedViewer.ThreedViewerCustomPanel";

        public ThreedViewerTests()
        {
            m_host.Application.OpenNew();
            LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(m_host.Application);
            preferences.LiveDesignServerUrl = m_url;
            preferences.Login = "demo";
            preferences.SavePassword = true;
            preferences.Password = "demo-password";
        }

        /// <summary>
        /// The cell tool as the host runs it once IsEnabledCore (licence, then the import lock) has passed.
        /// </summary>
        private sealed class PickRowPastItsCheck : ThreedViewerPickRowCustomTool
        {
            public void Run(TablePlotCellContext cell)
            {
                LockImportingMolecule.ReadDisabledImportingState(Environment.UserName);
                ExecuteCore(cell);
            }
        }

        private static string Call(string url, string method)
        {
            using (var client = new WebClient())
                return method == "GET" ? client.DownloadString(url) : client.UploadString(url, method, "{}");
        }

        [Fact]
        public void PickRowConvertsThePosePairAndTheViewerPageReceivesIt()
        {
            DataTable table = m_host.Application.Document.Data.Tables.Add("Docking", LicensedSource("101"));
            // The host refuses the panel's licensed function: the panel is put on the page as for a licensed one.
            m_host.Application.Document.ActivePageReference.Panels.AddItem(new ThreedViewerCustomPanel { TypeId = ThreedViewerTypeIdentifier.ThreedViewerCustomPanelTypeIdentifier });
            m_host.Serve();
            string page = m_host.BaseUrl + PanelId + "/";
            Call(page + "read/spotfireProxyReady", "POST");
            var plot = m_host.Application.Document.ActivePageReference.Visuals.AddNew(VisualTypeIdentifiers.Table).As<TablePlot>();
            plot.Data.DataTableReference = table;
            TableColumn poses = plot.TableColumns.Single(c => c.DataColumn.Properties.ContentType == "image/seltezo-livedesign-threed");

            new PickRowPastItsCheck().Run(new TablePlotCellContext(plot, poses, poses.DataColumn.ValueAt(0)));

            Assert.Equal("updateViewer", (string)JArray.Parse(Call(page + "events", "GET")).Single()["name"]);
            JObject action = JObject.Parse(Call(page + "read/getActionOnStart", "POST"));
            var mols = JObject.Parse((string)action["molecules"])["mols"].ToDictionary(m => (string)m["format"], m => (string)m["mol"]);
            Assert.Contains("  2  1  0  0  0  0  0  0  0  0999 V2000", mols["sdf"]);
            Assert.Contains("OXT GLY  A   1", mols["pdb"]);
        }
    }

    /// <summary>
    /// 030's MAE conversion on its own; it needs neither the host nor the LiveDesign stand-in.
    /// </summary>
    public sealed class RdkitWrapperTests
    {
        [Fact]
        public void UnreadableMaeFailsTheSanitizerBeforeAnyConversion()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mae-" + Guid.NewGuid().ToString("N"));
            string mae = Path.Combine(folder, "LIGAND_1.mae");
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(mae, "{\n  not maestro\n}\n");

                var error = Assert.Throws<Exception>(() => new RdkitPythonWrapper().ConvertMaeToMol(mae));

                Assert.Equal("An error occured during the sanitazation of the Maestro file.", error.Message);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
