using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The 026 client's jobs against the LiveDesign stand-in, started on a free port over a copy of
    /// stubs/LiveDesignServer/SampleData.
    /// </summary>
    public class LiveDesignClientTests : IDisposable
    {
        private const string Login = "demo";
        private const string Password = "demo-password";
        private readonly LiveDesignServerFixture _server = new LiveDesignServerFixture();
        private readonly string _url;
        private readonly LiveDesignModel _model = new LiveDesignModel("");

        public LiveDesignClientTests()
        {
            _url = _server.Url + "/";
        }

        /// <summary>
        /// A temporary copy of stubs/LiveDesignServer/SampleData, which the stand-in writes to.
        /// </summary>
        public static string CopySampleData()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own folder
            // in the temp directory.
            string dataFolder = Path.Combine(Path.GetTempPath(), "ld-" + Guid.NewGuid().ToString("N"));
            string sample = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binaries' folder until it reaches an ancestor holding the
            // sample data. Trimming the trailing separator first makes GetDirectoryName go up one
            // level: "/repo/tests/bin/" becomes "/repo/tests/bin", and then "/repo/tests".
            while (!System.IO.Directory.Exists(Path.Combine(sample, "stubs", "LiveDesignServer", "SampleData")))
            {
                sample = Path.GetDirectoryName(sample.TrimEnd(Path.DirectorySeparatorChar));
            }
            sample = Path.Combine(sample, "stubs", "LiveDesignServer", "SampleData");
            foreach (string file in System.IO.Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // The "+ 1" skips the separator after the sample root, so
                // "SampleData/gadgets/a.json" is copied to "dataFolder/gadgets/a.json".
                string copy = Path.Combine(dataFolder, file.Substring(sample.Length + 1));
                // File.Copy does not create missing folders, so each file's folder is made first.
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return dataFolder;
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused loopback port; the listener is
            // stopped so the caller can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public async Task ReadsLiveReportMetadata()
        {
            var report = await _model.GetLiveReportMetadata(100, _url, Login, Password, "", "");
            var idColumn = await _model.GetIdColumnForLiveReport(100, _url, Login, Password, "", "");

            Assert.Equal("Kinase potency", report.Title);
            // The keys are sorted before comparing because the column dictionary's order is not
            // fixed.
            Assert.Equal(new[] { 1, 2, 3, 6, 7 }, report.Metadata.Columns.Keys.OrderBy(k => k));
            Assert.Equal(3, report.Metadata.Statistics.TotalRows);
            Assert.Equal(1, idColumn.Key);
            Assert.Equal("IC50 [nM]", _model.GetExportedColumnName(report.Metadata.Columns[3], (await _model.GetLiveReportColumnDescriptors(100, _url, Login, Password, "", "")).Single(d => d.AddableColumnId == "3")));
        }

        [Fact]
        public async Task ExportsHiddenRowsAndTheHiddenIdColumnToSdfThenHidesThemAgain()
        {
            string sdf = Path.Combine(_server.DataDir, "export.sdf");

            // Report 200 in the sample data hides row CPD-4 and the id column; exportAllHiddenRows
            // asks for them in the file.
            await _model.ExportLiveDesignReport("200", sdf, _url, Login, Password, "", "", exportAllHiddenRows: true);

            // SDF ends each record with "$$$$", and the first line of a record is its title, which
            // the next assertion reads.
            string[] records = File.ReadAllText(sdf).Split(new[] { "$$$$\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "CPD-3", "CPD-4" }, records.Select(r => r.Substring(0, r.IndexOf('\n'))));
            // Acetanilide has 10 heavy atoms and pyridine 6: the counts line of each molfile.
            Assert.Equal(new[] { " 10 10", "  6  6" }, records.Select(r => r.Split('\n')[3].Substring(0, 6)));
            Assert.Contains("> <ID>\nCPD-4\n", records[1]);
            Assert.Contains("> <MIC [ug/mL]>\n64\n", records[1]);
            // Read through a second call after the export, these show that the export hid again
            // what it had shown.
            var report = await _model.GetLiveReportMetadata(200, _url, Login, Password, "", "");
            Assert.Equal(new[] { "CPD-4" }, report.HiddenRows);
            Assert.True((await _model.GetLiveReportColumnDescriptors(200, _url, Login, Password, "", "")).Single(d => d.AddableColumnId == "1").Hidden);
        }

        /// <summary>
        /// Cancels the export the first time it checks whether the report is ready, as the user or
        /// the export's timeout would while it polls.
        /// </summary>
        private sealed class CancelledWhilePolling : LiveDesignModel
        {
            public readonly CancellationTokenSource Cancellation = new CancellationTokenSource();

            /// <summary>
            /// Cancels its own token and reports the report as not ready, so the export is
            /// cancelled during its first readiness check.
            /// </summary>
            protected override bool IsLiveReportReadyForExport(LiveReport metadata, List<LiveDesignColumnDescriptor> columnDescriptors, ref bool exportAllHiddenColumns, ref bool exportAllHiddenRows)
            {
                Cancellation.Cancel();
                return false;
            }
        }

        [Fact]
        public void ColumnFolderNodeKeepsACompoundAttributeTypeThroughItsWireName()
        {
            string json = JsonConvert.SerializeObject(new ColumnFolderNode { AddableColumnType = AddableColumnType.CompoundAttribute });

            Assert.Equal(AddableColumnType.CompoundAttribute, JsonConvert.DeserializeObject<ColumnFolderNode>(json).AddableColumnType);
        }

        [Fact]
        public async Task ExportCancelledWhilePollingHidesTheRowsAndTheIdColumnAgain()
        {
            var model = new CancelledWhilePolling();

            // ThrowsAnyAsync also accepts derived exceptions such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => model.ExportLiveDesignReport("200", Path.Combine(_server.DataDir, "export.sdf"),
                _url, Login, Password, "", "", exportAllHiddenRows: true, cancellationToken: model.Cancellation.Token));

            // The state is read with the plain _model, so the cancelling subclass plays no part in
            // the check.
            var report = await _model.GetLiveReportMetadata(200, _url, Login, Password, "", "");
            Assert.Equal(new[] { "CPD-4" }, report.HiddenRows);
            Assert.True((await _model.GetLiveReportColumnDescriptors(200, _url, Login, Password, "", "")).Single(d => d.AddableColumnId == "1").Hidden);
        }
    }
}
