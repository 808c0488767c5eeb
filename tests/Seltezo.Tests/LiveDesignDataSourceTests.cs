using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LiveDesignStandIn;
using Newtonsoft.Json.Linq;
using Seltezo.DataSource.LiveDesign;
using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Exceptions;
using SpotfireHost;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The LiveDesign data source and its refresh handler and export tool, in the host
    /// runner with the LiveDesign add-in, against the LiveDesign stand-in. The licence is refused,
    /// so the jobs past the check are called the way the code calls them once it has passed.
    /// </summary>
    public sealed class LiveDesignDataSourceTests : LiveDesignHostTest
    {

        public LiveDesignDataSourceTests()
            : base(data =>
            {
                // The freeform column of report 100 becomes a pick list, i.e. a tags column.
                string freeform = Path.Combine(data, "freeform_columns.json");
                JArray columns = JArray.Parse(File.ReadAllText(freeform));
                columns[0]["picklist"] = true;
                // These two values come back as the tag values of the refresh test, in this order.
                columns[0]["values"] = new JArray(new JObject { ["id"] = "1", ["value"] = "resynthesise" }, new JObject { ["id"] = "2", ["value"] = "drop" });
                File.WriteAllText(freeform, columns.ToString());
            })
        {
            // Every test adds its tables to the document that this opens.
            m_host.Application.OpenNew();
        }

        /// <summary>
        /// As add-data connects it: prompting always, the dialog answered with report 100 and the
        /// server and credentials of the preferences.
        /// </summary>
        [Fact]
        public void ImportsTheLiveReportRowsWithStructureAndImageColumns()
        {
            // ConnectCore in LicensedLiveDesignDataSource starts the prompt from these
            // preferences, so only the report id has to be typed into the dialog.
            LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(m_host.Application);
            preferences.LiveDesignServerUrl = m_url;
            preferences.Login = "demo";
            preferences.SetPasswordForSession("demo-password");
            DataTable table;
            // Tables.Add with DataSourcePromptMode.Always blocks in the modal dialog. A WinForms
            // timer, ticking every 100 ms on the dialog's message loop, is what fills in the
            // dialog and accepts it.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // This is null until the dialog is shown, and the tick then waits for the next
                    // one.
                    LiveDesignDataSourceDialog dialog = Application.OpenForms.OfType<LiveDesignDataSourceDialog>().SingleOrDefault();
                    if (dialog == null)
                        return;
                    // The timer is stopped before the click, so a later tick cannot act on the
                    // dialog again.
                    timer.Stop();
                    ((TextBox)typeof(LiveDesignDataSourceDialog).GetField("_reportId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = "100";
                    ((Button)dialog.AcceptButton).PerformClick();
                };
                timer.Start();
                // The call returns only after the dialog is accepted and the import has run.
                table = m_host.Application.Document.Data.Tables.Add("LiveReport Data", new LicensedLiveDesignDataSource(), DataSourcePromptMode.Always);
            }

            // Report 100 has three rows, and the content types show that both a molfile structure
            // column and a LiveDesign image URL column were created.
            Assert.Equal(3, table.RowCount);
            Assert.Contains(table.Columns, c => c.Properties.ContentType == "chemical/x-mdl-molfile");
            Assert.Contains(table.Columns, c => c.Properties.ContentType == "image/seltezo-livedesign-url");
            Assert.True(table.IsLiveDesignRelatedDataTable());
        }

        [Fact]
        public void RefusedLicenceYieldsAnEmptyTable()
        {
            var source = new LiveDesignDataSource();
            // Valid credentials are given, but the base ConnectCore still runs the refused licence
            // check, so the table has neither rows nor columns.
            source.ApplyModel(new LiveDesignDataSourceModel(m_url, "100", ldLogin: "demo", ldPassword: "demo-password"));

            DataTable table = m_host.Application.Document.Data.Tables.Add("LiveReport Data", source);

            Assert.Equal(0, table.RowCount);
            Assert.Empty(table.Columns);
        }

        [Fact]
        public void WrongPasswordEndsInAnImportError()
        {
            // The failed sign-in shows up only when the query runs, and it comes back as an
            // ImportException with a message about credentials.
            var error = Assert.Throws<ImportException>(() => LicensedSource("100", "wrong", generateMolFile: true).Connect(m_host.Application, DataSourcePromptMode.None).ExecuteQuery2());

            Assert.Contains("Please check server status or credentials", error.Message);
        }

        [Fact]
        public void PreferenceExportToolWritesTheJsonProperty()
        {
            // ExecuteCore is the tool's work once its IsEnabled check is skipped. It stores the
            // preferences as JSON in a document property.
            new ExportToolPastItsCheck().Run(m_host.Application);

            JObject exported = JObject.Parse((string)m_host.Application.Document.Properties["LiveDesign.Extensions.Preferences"]);
            // The tool ran, but the licence is still refused, and the exported state records that.
            Assert.False((bool)exported["IsLicensed"]);
            Assert.Contains("disabled", (string)exported["LicenseMessage"]);
            Assert.Equal("LiveReport Data", (string)exported["DefaultExportDataTableName"]);
            Assert.True((bool)exported["GenerateMolFile"]);
        }

        /// <summary>
        /// The tool as a script runs it once its IsEnabled check (the licensed function) has passed.
        /// </summary>
        private sealed class ExportToolPastItsCheck : LiveDesignDataSourcePreferenceExportTool
        {
            public void Run(AnalysisApplication application)
            {
                // This exposes the protected ExecuteCore so that the test can call it without the
                // host's check.
                ExecuteCore(application);
            }
        }

        [Fact]
        public void RefreshTurnsFreeformColumnsIntoTags()
        {
            DataTable table = m_host.Application.Document.Data.Tables.Add("LiveReport Data", LicensedSource("100", generateMolFile: true, freeformToTags: true));

            table.ImportLiveDesignTags(1, 100, m_host.Application, m_url, "demo", "demo-password", "", "");

            // Single also asserts that exactly one column became a tags column.
            DataColumn tags = table.Columns.Single(c => c.IsTagsColumn());
            Assert.Equal(new[] { "resynthesise", "drop" }, tags.As<TagsColumn>().TagValues);
            // The tags column keeps the id of the freeform column it came from, here "6".
            Assert.True(tags.TryGetFreeformColumnId(out string id) && id == "6");
            DataColumn ids = table.Columns["ID"];
            // Each row's ID is paired with its tag by reading both columns' RowValues at that
            // row's index.
            var tagged = table.GetRows().Select(r => ((Spotfire.Dxp.Data.Columns.IDataColumn)ids).RowValues[r.Index] + "=" + ((Spotfire.Dxp.Data.Columns.IDataColumn)tags).RowValues[r.Index]);
            // Only CPD-1 carries a tag, so CPD-2 and CPD-3 give an empty tag value.
            Assert.Equal(new[] { "CPD-1=resynthesise", "CPD-2=", "CPD-3=" }, tagged);
        }
    }
}
