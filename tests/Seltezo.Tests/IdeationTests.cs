/*
 * Tests for the Ideation panel's SDF export route. xUnit creates a new instance for each test, so
 * each test gets its own temp folder, a HostRunner with the Ideation add-in whose preferences and
 * library live there, and a three-column table opened as Molecules. The panel is put on the active
 * page and wrapped in a view, and the tests call its exportDataTableDataToSdf route with a JSON
 * request, just as its page does. Dispose closes the host before it deletes the folder, so the
 * host no longer holds files in it.
 */
using System;
using System.IO;
using System.Linq;
using MashupWebPanel.Core.Views.Data;
using Newtonsoft.Json;
using Seltezo.Ideation;
using Seltezo.Ideation.Panels;
using Seltezo.Ideation.Preferences;
using Seltezo.Ideation.Views;
using Spotfire.Dxp.Data.Formats.Sbdf;
using Spotfire.Dxp.Framework.Preferences;
using SpotfireHost;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The Ideation panel's routes on a table opened in the host runner. The host refuses the
    /// panel's licensed function, so the tests start behind that check: the panel is joined to the
    /// page the way the host joins a licensed one, and its view is called the way its page calls it.
    /// </summary>
    public sealed class IdeationTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps each instance's folder apart from other tests' folders.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ideation-" + Guid.NewGuid().ToString("N"));
        private readonly HostRunner m_host;
        private readonly IdeationPanelView m_view;

        public IdeationTests()
        {
            Directory.CreateDirectory(m_folder);
            m_host = new HostRunner(new[] { typeof(IdeationAddin).Assembly }, Path.Combine(m_folder, "preferences.json"),
                Path.Combine(m_folder, "Library"), 0, TextWriter.Null);
            m_host.Execute("open-data \"" + WriteSbdf() + "\" Molecules");
            IdeationPanel panel = new IdeationPanel();
            m_host.Application.Document.ActivePageReference.Panels.AddItem(panel);
            m_view = new IdeationPanelView(panel);
        }

        /// <summary>
        /// Structure (SMILES), Libellé (text with accents), Score > 1 (real); two rows.
        /// </summary>
        private string WriteSbdf()
        {
            SbdfTableMetadataBuilder builder = new SbdfTableMetadataBuilder();
            SbdfColumnMetadata structure = new SbdfColumnMetadata("Structure", SbdfValueType.String);
            // The property marks the column's content as SMILES.
            structure.AddProperty("ContentType", "chemical/x-daylight-smiles");
            builder.AddColumn(structure);
            builder.AddColumn(new SbdfColumnMetadata("Libellé", SbdfValueType.String));
            builder.AddColumn(new SbdfColumnMetadata("Score > 1", SbdfValueType.Double));
            SbdfTableMetadata table = builder.Build();
            string file = Path.Combine(m_folder, "molecules.sbdf");
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                SbdfFileHeader.WriteCurrentVersion(writer);
                table.Write(writer);
                using (SbdfTableWriter rows = new SbdfTableWriter(writer, table))
                {
                    // Values fill rows in column order: row 0 is CCO, éthanol, 1.5 and row 1 is
                    // c1ccccc1, benzène, 2.25.
                    foreach (object value in new object[] { "CCO", "éthanol", 1.5, "c1ccccc1", "benzène", 2.25 })
                        rows.AddValue(value);
                }
            }
            return file;
        }

        private string Export(string table, string structureColumn)
        {
            // The request is serialized to JSON, and the answer is JSON as well: a string of SDF
            // text, or false.
            return m_view.Read("exportDataTableDataToSdf", JsonConvert.SerializeObject(
                new GetDataTableDataSdfRequest { DataTableName = table, StructureColumnName = structureColumn }));
        }

        [Fact]
        public void ExportHoldsEachRowsMoleculeWithItsOtherColumnsAsProperties()
        {
            PreferenceManager preferences = m_host.Application.GetService<PreferenceManager>();
            IdeationPreferences ideation = preferences.GetPreference<IdeationPreferences>();
            // The escape list is saved before the export, which reads the preference.
            ideation.ExtraCharactersToEscape = new[] { 'é', 'è', '>' };
            ideation.Save();

            // The JSON string holds the SDF text; splitting on the $$$$ record end and dropping
            // blank pieces leaves one record per row.
            string[] records = JsonConvert.DeserializeObject<string>(Export("Molecules", "Structure"))
                .Split(new[] { "$$$$" }, StringSplitOptions.RemoveEmptyEntries).Where(r => r.Trim().Length > 0).ToArray();

            Assert.Equal(2, records.Length);
            // CCO has 3 heavy atoms and 2 bonds; the benzene ring has 6 atoms and 6 bonds.
            Assert.Contains("M  V30 COUNTS 3 2", records[0]);
            Assert.Contains("M  V30 COUNTS 6 6", records[1]);
            // é stays as it is in the field name even though it is in the escape list.
            Assert.All(records, r => Assert.Contains("<Libellé>", r));
            // An escaped '>' stays escaped, as it would end the field name.
            Assert.All(records, r => Assert.Contains("<Score \\u003E 1>", r));
            // Values keep their accents and sit on lines of their own under their field names.
            Assert.Contains("\néthanol\n", records[0]);
            Assert.Contains("\n1.5\n", records[0]);
            Assert.Contains("\nbenzène\n", records[1]);
            Assert.Contains("\n2.25\n", records[1]);
        }

        [Theory]
        [InlineData("NoSuchTable", "Structure")]
        [InlineData("Molecules", "NoSuchColumn")]
        public void ExportOfAnUnknownTableOrStructureColumnAnswersFalse(string table, string structureColumn)
        {
            // An unknown table and an unknown structure column both give the literal false instead
            // of throwing.
            Assert.Equal("false", Export(table, structureColumn));
        }

        public void Dispose()
        {
            m_host.Dispose();
            // The recursive delete also removes the SBDF file, the preferences and the library
            // folder.
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
        }
    }
}
