using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LiveDesignStandIn;
using Newtonsoft.Json.Linq;
using Seltezo.DataSource.LiveDesign;
using Seltezo.DataSource.LiveDesign.Diagnostics;
using Seltezo.DataSource.LiveDesign.Diagnostics.Workers;
using Seltezo.DataSource.LiveDesign.Preferences;
using SpotfireHost;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The checks of the LiveDesign Connector diagnostic tool for a user who is no administrator,
    /// run as its form's Run button runs them, against the LiveDesign stand-in; then the CSV export.
    /// </summary>
    public sealed class DiagnosticsTests : LiveDesignHostTest
    {

        public DiagnosticsTests()
        {
            // The host's own address is the server address the gadget must point at.
            m_host.Serve();
        }

        /// <summary>
        /// The connector's preferences, signed in as demo the way the connector panel stores it.
        /// </summary>
        private void Configure(string serverUrl)
        {
            LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(m_host.Application);
            preferences.License = "a key the licence stand-in refuses";
            preferences.DefaultLibraryPath = "/LiveDesign";
            preferences.LiveDesignServerUrl = serverUrl;
            preferences.Login = "demo";
            preferences.SetPasswordForSession("demo-password");
        }

        /// <summary>
        /// Runs every check and applies its result, as the form does on Run.
        /// </summary>
        private LiveDesignConnectorDiagnosticToolModel RunChecks()
        {
            var model = new LiveDesignConnectorDiagnosticToolModel(m_host.Application);
            using (var finished = new CountdownEvent(model.DiagnosticWorkers.Count))
            {
                foreach (DiagnosticWorker worker in model.DiagnosticWorkers)
                {
                    worker.WorkFinished += (sender, e) =>
                    {
                        e.Worker.ApplyResult(e.Result);
                        finished.Signal();
                    };
                    worker.Run(Guid.NewGuid());
                }
                Assert.True(finished.Wait(TimeSpan.FromMinutes(1)));
            }
            return model;
        }

        private static DiagnosticWorker Check(LiveDesignConnectorDiagnosticToolModel model, string name)
        {
            return model.DiagnosticWorkers.Single(w => w.Name == name);
        }

        [Fact]
        public void GoodConfigurationPassesThePreferenceAndGadgetChecks()
        {
            Configure(m_url);
            Directory.CreateDirectory(Path.Combine(m_folder, "Library", "LiveDesign", "Project 0"));
            string config = Path.Combine(m_data, "gadgets", "connector", "spotfire", "config", "config.json");
            JObject gadget = JObject.Parse(File.ReadAllText(config));
            gadget["visualizer"]["url"] = m_host.BaseUrl;
            gadget["data"]["liveDesignServerUrl"] = m_url;
            File.WriteAllText(config, gadget.ToString());

            LiveDesignConnectorDiagnosticToolModel model = RunChecks();

            Assert.Equal(4, model.DiagnosticWorkers.Count);
            Assert.All(model.DiagnosticWorkers, w => Assert.Equal(DiagnosticState.Run, w.CurrentState));
            Assert.Equal(ResultStatus.Ok, Check(model, "LiveDesign Preferences Check").ResultStatus);
            DiagnosticWorker gadgetCheck = Check(model, "LiveDesign gadget Check");
            Assert.Equal(ResultStatus.Ok, gadgetCheck.ResultStatus);
            Assert.Contains("Gadget Visualizer Url and Spotfire preferences match.", gadgetCheck.Message);
            Assert.Contains("Session endpoint available on LiveDesign server.", gadgetCheck.Message);
            // The host grants no licensed function.
            Assert.Equal(ResultStatus.Ko, Check(model, "LiveDesign User License check").ResultStatus);
            // The stand-in library's ids come from item paths, so the connector's fixed document is
            // never there; the folders are.
            DiagnosticWorker library = Check(model, "LiveDesign Library Check");
            Assert.Equal("Document with Id \"df7b5c3b-935c-4dde-b102-54f44b3b6a6b\" does not exist or you do not have to access to it. Please import or create it.\n", library.Message);
        }

        [Fact]
        public void GadgetSetUpForOtherServersFailsItsCheck()
        {
            Configure(m_url);

            string message = Check(RunChecks(), "LiveDesign gadget Check").Message;

            Assert.Contains("WARNING: Gadget is using an incorrect Spotfire url", message);
            Assert.Contains("WARNING: Gadget is using a different LiveDesign url (http://127.0.0.1:8090)", message);
        }

        [Fact]
        public void UnreachableServerFailsTheGadgetCheckAndTheExportListsEachCheck()
        {
            string unreachable = "http://127.0.0.1:" + LiveDesignClientTests.FreePort();
            Configure(unreachable);
            Directory.CreateDirectory(m_folder);
            // The export folder is read from TMP; it is put back so that processes started by later
            // tests keep the machine's temp folder, which their named pipes live in.
            string tmp = Environment.GetEnvironmentVariable("TMP");
            Environment.SetEnvironmentVariable("TMP", m_folder);
            CheckExportResult result;
            try
            {
                result = RunChecks().ExportResults();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TMP", tmp);
            }

            Assert.True(result.ExportDone);
            string csv = File.ReadAllText(Path.Combine(m_folder, "LDConnectorCheckExport.csv"));
            // Quotes inside a message are dropped.
            Assert.StartsWith("\"Name\";\"RunningState\";\"ResultState\";\"Message\"\n\"LiveDesign Preferences Check\";\"Run\";\"Ok\";\"License preference is set.\n"
                + "DefaultLibraryPath preference is set to /LiveDesign.\nLiveDesignServerUrl preference is set to " + unreachable + ".\";\n", csv);
            Assert.Equal(5, csv.Split(new[] { "\";\"Run\";\"" }, StringSplitOptions.None).Length);
            Assert.Contains("\n\"LiveDesign gadget Check\";\"Run\";\"Ko\";\"You are not authenticated", csv);
        }

        /// <summary>
        /// An administrator's web player config check, in an area that the server tool (not on this
        /// machine) does not list. The form takes a check's first result as its result.
        /// </summary>
        [Fact]
        public void WebPlayerConfigCheckReportsItsOwnResultOnce()
        {
            var check = new WebPlayerInAreaCheckConfigNotDefault(m_host.Application, new List<string> { "Seltezo.DataSource.LiveDesign.Web" }, "Production");
            using (var results = new BlockingCollection<string>())
            {
                check.WorkFinished += (sender, e) => results.Add(e.Result.Message);
                check.Run(Guid.NewGuid());

                Assert.True(results.TryTake(out string first, TimeSpan.FromMinutes(1)));
                Assert.Equal("Area \"Production\" does not exist.\n", first);
                Assert.False(results.TryTake(out string second, TimeSpan.FromSeconds(5)), second);
            }
        }
    }
}
