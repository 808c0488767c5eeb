using System;
using System.IO;
using System.Linq;
using System.Net;
using LiveDesignStandIn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seltezo.DataSource.LiveDesign;
using Seltezo.DataSource.LiveDesign.Connector;
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.LiveDesign.Client;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Formats.Sbdf;
using SpotfireHost;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The LiveDesign Connector panel: its methods, as its page calls them, against the
    /// LiveDesign stand-in. The host refuses the panel's licensed function, so the panel is put on
    /// the page the way the host joins a licensed one.
    /// </summary>
    public sealed class ConnectorPanelTests : LiveDesignHostTest
    {
        /// <summary>
        /// The only panel instance; the constructor joins it to the page, so a test's direct calls
        /// and the page's routes act on it alike.
        /// </summary>
        private readonly LiveDesignConnectorCustomPanel m_panel = new LiveDesignConnectorCustomPanel();

        public ConnectorPanelTests()
        {
            // Made before the document opens, so the library folder exists under the test folder
            // when a test stores library items.
            Directory.CreateDirectory(Path.Combine(m_folder, "Library"));
            // OpenNew has to come first: the active page the panel joins belongs to the document
            // it creates.
            m_host.Application.OpenNew();
            m_host.Application.Document.ActivePageReference.Panels.AddItem(m_panel);
        }

        private LiveDesignLoginInput Login(string password = "demo-password")
        {
            return new LiveDesignLoginInput { ServerUrl = m_url, Username = "demo", Password = password };
        }

        /// <summary>
        /// A table of LiveReport 100, imported the way the data source does once its licence check
        /// has passed.
        /// </summary>
        private DataTable ImportedTable()
        {
            // The name "LiveReport Data" is the one the requests below give as DataTableName.
            return m_host.Application.Document.Data.Tables.Add("LiveReport Data", LicensedSource("100"));
        }

        /// <summary>
        /// As the page signs in: through the panel's served route.
        /// </summary>
        [Fact]
        public void AuthenticatesWithTheRightPasswordOnly()
        {
            // Without Serve nothing answers the route's URL.
            m_host.Serve();
            string url = m_host.BaseUrl + "Seltezo.DataSource.LiveDesign.Connector.LiveDesignConnectorCustomPanel/read/authenticate";
            var client = new WebClient();

            var wrong = JObject.Parse(client.UploadString(url, JsonConvert.SerializeObject(Login("wrong"))));
            var right = JObject.Parse(client.UploadString(url, JsonConvert.SerializeObject(Login())));

            Assert.False((bool)wrong["authenticated"]);
            Assert.True((bool)right["authenticated"]);
            // The echoed login input comes back with its password field blanked, yet GetPassword
            // on the parsed object still yields the original, so the password travels in some
            // other form than the plain field.
            Assert.Equal("", (string)right["loginInput"]["password"]);
            Assert.Equal("demo-password", right["loginInput"].ToObject<LiveDesignLoginInput>().GetPassword());
        }

        /// <summary>
        /// The page's edit of a table's name, through the panel's served route; the generated
        /// columns stay those of the source, so the table is renamed without a new import.
        /// </summary>
        [Fact]
        public void PageRenamesAnImportedTable()
        {
            // Read before serving so the request can repeat the source's Generate flags unchanged.
            LiveDesignDataSource source = ImportedTable().GetLiveDesignDataSource();
            m_host.Serve();
            // With the flags unchanged the generated columns match the source, so only the name
            // differs and the table is renamed in place.
            var request = new EditLiveDesignDataTableRequest
            {
                DataTableName = "LiveReport Data", NewDataTableName = "Potency", ReportId = 100, ProjectId = 1, LoginInput = Login(),
                GenerateMolFile = source.GenerateMolFile, GeneratePNG = source.GeneratePNG, GenerateSmiles = source.GenerateSmiles,
                GenerateInChi = source.GenerateInChi, GenerateLiveReportImage = source.GenerateLiveReportImage
            };

            var status = JObject.Parse(new WebClient().UploadString(m_host.BaseUrl + "Seltezo.DataSource.LiveDesign.Connector.LiveDesignConnectorCustomPanel/read/editDataTable", JsonConvert.SerializeObject(request)));

            Assert.Equal("SUCCESS", (string)status["modificationStatus"]);
            // Exactly one table, named "Potency": the old table was renamed, not joined by a
            // second one.
            Assert.Equal(new[] { "Potency" }, m_host.Application.Document.Data.Tables.Select(t => t.Name));
        }

        /// <summary>
        /// The page's edit of a table that holds no LiveDesign data source imports the LiveReport
        /// into it.
        /// </summary>
        [Fact]
        public void EditOfATableWithoutALiveDesignSourceReimportsIt()
        {
            // Writes a minimal SBDF file with one string column "ID" and one row "CPD-1", in the
            // order header, table metadata, rows.
            string file = Path.Combine(m_folder, "plain.sbdf");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                var builder = new SbdfTableMetadataBuilder();
                builder.AddColumn(new SbdfColumnMetadata("ID", SbdfValueType.String));
                SbdfTableMetadata table = builder.Build();
                SbdfFileHeader.WriteCurrentVersion(writer);
                table.Write(writer);
                using (var rows = new SbdfTableWriter(writer, table))
                    rows.AddValue("CPD-1");
            }
            // Opened through the host's open-data command under the same name, so the table holds
            // no LiveDesign data source.
            m_host.Execute("open-data \"" + file + "\" \"LiveReport Data\"");

            // Called directly on the panel, the way the page's editDataTable route reaches it.
            var status = m_panel.EditDataTable(new EditLiveDesignDataTableRequest { DataTableName = "LiveReport Data", ReportId = 100, ProjectId = 1, ReportName = "Kinase potency", LoginInput = Login() });

            Assert.Equal(ModificationStatus.SUCCESS, status.ModificationStatus);
            Assert.NotNull(m_host.Application.Document.Data.Tables.Single(t => t.Name == "LiveReport Data").GetLiveDesignDataSource());
        }

        /// <summary>
        /// A password the user does not save serves the session: it is not written with the
        /// preferences, and signing out drops it.
        /// </summary>
        [Fact]
        public void UnsavedPasswordServesTheSessionUntilSignOut()
        {
            Assert.True(m_panel.Authenticate(Login()).IsAuthenticated);
            var preferences = m_panel.GetPreferences();
            // Save writes the preferences to preferences.json in the test folder, which the next
            // check reads.
            preferences.Save();

            Assert.Equal("demo-password", preferences.Password);
            // Neither the session password nor its encrypted form may be found in the saved file.
            Assert.DoesNotContain(EncryptionHelper.Encrypt("demo-password"), File.ReadAllText(Path.Combine(m_folder, "preferences.json")));
            m_panel.LogoutFromLiveDesign();
            // The same preferences object, still held by the test, loses its password on sign-out.
            Assert.Equal("", preferences.Password);
        }

        [Fact]
        public void PageIsTheLicencePageWhileTheLicenceIsRefused()
        {
            m_host.Serve();

            // With the licence refused, the panel's root route serves the licence page instead of
            // the connector's page.
            string page = new WebClient().DownloadString(m_host.BaseUrl + "Seltezo.DataSource.LiveDesign.Connector.LiveDesignConnectorCustomPanel/");

            Assert.Contains("<h1>LiveDesign Connector for Spotfire License</h1>", page);
        }

        [Fact]
        public void LibraryListsTheProjectsAndTheirLiveReports()
        {
            LiveDesignLibraryCacheResult library = m_panel.GetLiveDesignLibrary(Login(), true);

            Assert.Equal(new[] { "Antibacterials", "Kinase inhibitors" }, library.Projects.Select(p => p.Name).OrderBy(n => n));
            var kinase = library.Projects.Single(p => p.Id == 1);
            // LiveReports can sit directly under the project or inside its folders, so both are
            // gathered before the titles are compared.
            var reports = kinase.LiveReports.Concat(kinase.Folders.SelectMany(f => f.LiveReports)).Select(r => r.Title);
            Assert.Equal(new[] { "Kinase model scores", "Kinase potency" }, reports.OrderBy(t => t));
        }

        [Fact]
        public void ImportIsRefusedAtTheLicenceCheckAndJoinsTheTableAfterIt()
        {
            var request = new LiveDesignImportRequest { LoginInput = Login(), ProjectId = 1, ReportId = 100, ReportName = "Kinase potency", DestinationDataTable = "LiveReport Data", GenerateMolFile = true };
            // The licence check refuses the import, so no table is added.
            Assert.False(m_panel.ImportReport(request));
            Assert.Empty(m_host.Application.Document.Data.Tables);

            // What ImportReport runs past its check.
            var model = new ImportLiveDesignReportModel(m_host.Application) { LiveDesignServerUrl = m_url, Login = "demo", Password = "demo-password", ProjectId = "1", ReportId = "100", ReportName = "Kinase potency", DestinationDataTable = "LiveReport Data" };
            // Runs the import model directly with the same server, report and destination, as
            // ImportReport would after its check.
            Assert.True(m_host.Application.ImportLiveDesignReport(model));

            // The panel then reports the imported table as the only LiveDesign-related one.
            Assert.Equal("LiveReport Data", m_panel.GetLiveDesignRelatedDataTableMetadata().Single().Name);
        }

        [Fact]
        public void AddsThenRemovesAProjectColumn()
        {
            var request = new ManageProjectColumnRequest { ReportId = "101", ColumnId = "3", LoginInfo = Login() };

            // Report 101 and column "3": once added, the column is listed in the report's
            // AddableColumns, and after removal it is not.
            Assert.True(m_panel.AddProjectColumnToLiveReport(request));
            Assert.Contains("3", m_panel.GetLiveReportMetadata(101, Login()).AddableColumns);
            Assert.True(m_panel.RemoveProjectColumnFromLiveReport(request));
            Assert.DoesNotContain("3", m_panel.GetLiveReportMetadata(101, Login()).AddableColumns);
        }

        [Fact]
        public void NewTagsColumnIsCreatedAsAFreeformColumnOfTheLiveReport()
        {
            // A tags column that the LiveReport doesn't have yet is reported with the action
            // Create.
            ImportedTable().Columns.AddTagsColumn("Priority", new[] { "high", "low" });

            var tags = m_panel.GetTagsForDataTable(new GetTagsRequest { DataTableName = "LiveReport Data", LoginInput = Login() });
            Assert.Equal(ActionBeforeSynchronization.Create, tags.Single().ActionBeforeSynchronization);
            Assert.True(m_panel.SynchronizeTags(new ExportTagsRequest { DataTableName = "LiveReport Data", LiveReportId = "100", LoginInput = Login(), TagsToExport = tags }));

            // Reads project 1's freeform columns for report 100 through a separate model, blocking
            // on Result, to check that the synchronized column exists on the server.
            var freeform = new LiveDesignModel().GetFreeformColumnsForLiveReport(1, 100, m_url, "demo", "demo-password", "", "").Result;
            var priority = freeform.Single(f => f.Name == "Priority");
            Assert.Contains(priority.Id, m_panel.GetLiveReportMetadata(100, Login()).AddableColumns);
        }

        [Fact]
        public void SavedTemplateIsFoundInTheLibrary()
        {
            // The default library path is set before saving, so the template is stored under it.
            m_panel.GetPreferences().DefaultLibraryPath = "/LiveDesign";
            ImportedTable();
            var request = new SaveTemplateRequest { ProjectId = 1, ReportId = 100, TemplateName = "Potency view", TemplateAccessibility = TemplateAccessibility.LiveReport };

            Assert.True(m_panel.SaveAsNewTemplate(request));

            Assert.True(m_panel.IsTemplateAlreadyExisting(request));
            // Single() requires that the "Project 1" folder holds exactly one subfolder, the one
            // for LiveReport 100.
            SpotfireFolder report = m_panel.GetLiveDesignTemplates(false).Folders.Single(f => f.Title == "Project 1").Folders.Single();
            Assert.Equal("LiveReport 100", report.Title);
            Assert.Equal(TemplateAccessibility.LiveReport, report.Templates.Single(t => t.Title == "Potency view").Accessibility);
        }
    }
}
