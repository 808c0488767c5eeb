/*
 * Runs the molecule converter in two ways and checks its results. Some tests start the converter
 * program under mono as a child process, with m_dir as its working directory, and pass it JSON
 * argument files written into m_dir. Others call its readers, the worker factory, the pipe-driven
 * MoleculeConverterProcess and the assembly resolvers inside the test process. SBDF output is read
 * back with the Spotfire SBDF reader and checked by content type and values. Each test instance
 * starts with its own temporary folder holding a copy of two.sdf, and disposing the instance
 * deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Seltezo.Ideation.MoleculeConverter.Core;
using Seltezo.MoleculeConverter.Client;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Core.Factories;
using Seltezo.MoleculeConverter.Core.Inputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;
using Spotfire.Dxp.Data.Formats.Sbdf;
using Xunit;

namespace Seltezo.Tests
{
    /// <summary>
    /// The converter program, run from its command line and driven over named pipes.
    /// </summary>
    public class MoleculeConverterTests : IDisposable
    {
        /// <summary>
        /// The converter program is looked for in a Seltezo.MoleculeConverter folder under the test
        /// output directory.
        /// </summary>
        private static readonly string ConverterFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Seltezo.MoleculeConverter");
        /// <summary>
        /// The Guid makes the folder unique to each instance, so tests never read or overwrite each
        /// other's files.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "conv-" + Guid.NewGuid().ToString("N"));
        private readonly string m_sdf;

        public MoleculeConverterTests()
        {
            Directory.CreateDirectory(m_dir);
            // The tests treat this sample as two molecules, named ethanol and benzene.
            m_sdf = Path.Combine(m_dir, "two.sdf");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "two.sdf"), m_sdf);
        }

        public void Dispose()
        {
            // The recursive delete also removes every output a test wrote into the folder.
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Serialises the two argument objects into i.json and o.json. The bare file names on the
        /// command line resolve because the child process runs in m_dir.
        /// </summary>
        private string RunConverter(object input, object output)
        {
            File.WriteAllText(Path.Combine(m_dir, "i.json"), JsonConvert.SerializeObject(input));
            File.WriteAllText(Path.Combine(m_dir, "o.json"), JsonConvert.SerializeObject(output));
            return RunConverter("-i i.json -o o.json");
        }

        /// <summary>
        /// Returns what the converter printed. Its exit code is not checked, so tests judge success
        /// by the files it leaves and the text it prints.
        /// </summary>
        private string RunConverter(string arguments)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(ConverterFolder, "Seltezo.MoleculeConverter.exe") + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = m_dir
            };
            using (var process = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit. Waiting first could hang
                // if the child filled the redirected pipe and blocked.
                string printed = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return printed;
            }
        }

        /// <summary>
        /// Reads the file header, then the table metadata, then every row value as one flat array.
        /// Tests only search that array, so column order does not matter. The metadata is returned
        /// so column properties can be inspected.
        /// </summary>
        private static SbdfTableMetadata ReadSbdf(string file, out object[] values)
        {
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                SbdfFileHeader.Read(reader);
                var table = SbdfTableMetadata.Read(reader);
                var tableReader = new SbdfTableReader(reader, table);
                values = tableReader.Values.ToArray();
                return table;
            }
        }

        [Fact]
        public void ConvertsSdfToSbdfWithGeneratedColumnsAndBack()
        {
            string sbdf = Path.Combine(m_dir, "two.sbdf"), back = Path.Combine(m_dir, "back.sdf");
            RunConverter(new SdfReaderInputArgDto { SdfFilePath = m_sdf },
                new SbdfWriterOutputArgDto { SbdfFilePath = sbdf, FromSdf = true, GenerateSmiles = true, GenerateInChi = true, GeneratePng = true, GenerateMolFile = true });

            var table = ReadSbdf(sbdf, out object[] values);
            // A column with no ContentType property contributes null, so the list stays one entry
            // per column.
            var contentTypes = table.Columns.Select(c => c.TryGetProperty("ContentType", out string type) ? type : null).ToList();
            Assert.Contains("chemical/x-mdl-molfile", contentTypes);
            Assert.Contains("image/png", contentTypes);
            Assert.Contains("CCO", values);
            Assert.Contains("c1ccccc1", values);
            Assert.Contains("InChI=1S/C6H6/c1-2-4-6-5-3-1/h1-6H", values);
            Assert.Contains("benzene", values);

            // The first molfile column made by the forward conversion is fed back as the molecule
            // column for the round trip.
            string molColumn = table.Columns.First(c => c.TryGetProperty("ContentType", out string type) && type == "chemical/x-mdl-molfile").Name;
            RunConverter(new SbdfReaderInputArgDto { SbdfFilePath = sbdf, MoleculeColumnName = molColumn },
                new SdfWriterOutputArgDto { SdfFilePath = back, UseV2000 = true });
            string sdf = File.ReadAllText(back);
            // Splitting on the $$$$ record separator and counting pieces that contain M  END
            // counts molfile records. Two means both molecules survived SDF to SBDF to SDF. A
            // trailing piece without M  END is not counted.
            Assert.Equal(2, sdf.Split(new[] { "$$$$" }, StringSplitOptions.RemoveEmptyEntries).Count(s => s.Contains("M  END")));
            Assert.Contains("ethanol", sdf);
        }

        [Fact]
        public void ConvertsLiveReportToTypedSbdf()
        {
            using (var server = new LiveDesignServerFixture())
            {
                string sbdf = Path.Combine(m_dir, "report.sbdf");
                var connection = new LiveDesignReaderInputArgDto { LiveDesignServerUrl = server.Url, LiveReportId = 100, LiveDesignLogin = "demo", LiveDesignPassword = "demo-password", ExportTimeOut = 60000 };
                RunConverter(connection, new LiveDesignSbdfWriterOutputArgDto { SbdfFilePath = sbdf, LiveDesignServerUrl = connection.LiveDesignServerUrl, LiveReportId = 100, ProjectId = 1, LiveDesignLogin = "demo", LiveDesignPassword = "demo-password" });

                var table = ReadSbdf(sbdf, out object[] values);
                // The table property must exist and also be true.
                Assert.True(table.TryGetProperty("OriginatedFromLiveDesign", out bool fromLiveDesign) && fromLiveDesign);
                Assert.Contains(table.Columns, c => c.DataType == SbdfValueType.Double);
                Assert.Contains(table.Columns, c => c.TryGetProperty("ContentType", out string type) && type == "image/seltezo-livedesign-url");
                Assert.Contains(values, v => v is string url && url.StartsWith(server.Url + "/livedesign/api/"));
            }
        }

        /// <summary>
        /// Structure (SMILES) and Name columns, filled row by row from cells.
        /// </summary>
        private string WriteSmilesSbdf(params object[] cells)
        {
            // Cells fill Structure and then Name for each row in turn. For example, four cells
            // make two rows, and no cells make an empty table with both columns.
            var builder = new SbdfTableMetadataBuilder();
            var structure = new SbdfColumnMetadata("Structure", SbdfValueType.String);
            structure.AddProperty("ContentType", "chemical/x-daylight-smiles");
            builder.AddColumn(structure);
            builder.AddColumn(new SbdfColumnMetadata("Name", SbdfValueType.String));
            SbdfTableMetadata table = builder.Build();
            // A random name lets one test write several tables side by side.
            string file = Path.Combine(m_dir, Guid.NewGuid().ToString("N") + ".sbdf");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // The header must come before the metadata, and the metadata before the rows,
                // matching the order ReadSbdf expects.
                SbdfFileHeader.WriteCurrentVersion(writer);
                table.Write(writer);
                using (var rows = new SbdfTableWriter(writer, table))
                    cells.ToList().ForEach(rows.AddValue);
            }
            return file;
        }

        [Fact]
        public void SbdfReaderReadsAnEmptyTableAndSkipsARowWhoseStructureDoesNotParse()
        {
            var reader = new SbdfReader();
            // With no rows nothing is read. In the second table the unparsable first row is
            // dropped and only CCO remains, so exactly one molecule comes back.
            Assert.Empty(reader.ReadMolecules(new SbdfReaderInputArg { SbdfFilePath = WriteSmilesSbdf(), MoleculeColumnName = "Structure" }).Result);
            Assert.Single(reader.ReadMolecules(new SbdfReaderInputArg { SbdfFilePath = WriteSmilesSbdf("not a smiles", "bad", "CCO", "ethanol"), MoleculeColumnName = "Structure" }).Result);
        }

        [Fact]
        public void IdeationSbdfReaderParsesAStructureHoldingAnEscapedCharacter()
        {
            // Listing '#' as a character to escape lets the C#N row parse, so both rows yield
            // molecules.
            var input = new IdeationSbdfReaderInputArg { SbdfFilePath = WriteSmilesSbdf("C#N", "hydrogen cyanide", "CCO", "ethanol"), MoleculeColumnName = "Structure", ExtraCharactersToEscape = new List<char> { '#' } };
            Assert.Equal(2, new IdeationSbdfReader().ReadMolecules(input).Result.Count);
        }

        [Fact]
        public void GeneratedNotifierArgFileNamesThePassThroughNotifier()
        {
            // The arg file is generated in the converter's working directory, m_dir, which is
            // where the next line reads it.
            RunConverter("--generateNotifierArgFileFor PassThrough");

            Assert.Equal("PassThrough", JsonConvert.DeserializeObject<NotifierArg>(File.ReadAllText(Path.Combine(m_dir, NotifierBase.DefaultArgFile))).NotifierType);
        }

        [Fact]
        public void AutomaticFromFilesWorkerGivenNoPathsReadsTheDefaultArgFiles()
        {
            string sbdf = Path.Combine(m_dir, "default.sbdf");
            // These relative paths are resolved against the test process's current directory, not
            // m_dir.
            File.WriteAllText(MoleculesReader.DefaultArgFile, JsonConvert.SerializeObject(new SdfReaderInputArgDto { SdfFilePath = m_sdf }));
            File.WriteAllText(MoleculesWriter.DefaultArgFile, JsonConvert.SerializeObject(new SbdfWriterOutputArgDto { SbdfFilePath = sbdf, FromSdf = true }));
            // The notifiers' assembly is added as the converter program adds it.
            Factory.Instance.AddCatalog(typeof(ConsoleNotifier).Assembly);
            try
            {
                // Null paths leave the worker to fall back to the default arg files written above.
                // Wait blocks until the conversion task ends.
                Factory.Instance.CreateWorker("SDF", "SBDF").Process(null, (string)null).Wait();
            }
            finally
            {
                // Removing the default files in finally stops them being picked up by a later run
                // even if the worker throws.
                File.Delete(MoleculesReader.DefaultArgFile);
                File.Delete(MoleculesWriter.DefaultArgFile);
            }

            ReadSbdf(sbdf, out object[] values);
            Assert.Contains("benzene", values);
        }

        [Fact]
        public void ConverterErrorPaths()
        {
            // A missing input must produce no output file, and the printed text must name the
            // missing file.
            string missing = RunConverter(new SdfReaderInputArgDto { SdfFilePath = Path.Combine(m_dir, "none.sdf") },
                new SdfWriterOutputArgDto { SdfFilePath = Path.Combine(m_dir, "out.sdf") });
            Assert.False(File.Exists(Path.Combine(m_dir, "out.sdf")));
            Assert.Contains("none.sdf", missing);

            // An unknown reader type likewise must leave no output file.
            RunConverter(new SdfReaderInputArgDto { ReaderType = "NoSuchReader", SdfFilePath = m_sdf },
                new SdfWriterOutputArgDto { SdfFilePath = Path.Combine(m_dir, "out.sdf") });
            Assert.False(File.Exists(Path.Combine(m_dir, "out.sdf")));
        }

        [Fact]
        public void ProcessReadsAndWritesOverNamedPipes()
        {
            string output = Path.Combine(m_dir, "piped.sdf");
            using (var process = new MoleculeConverterProcess(new SdfReaderInputArgDto { SdfFilePath = m_sdf },
                       new SdfWriterOutputArgDto { SdfFilePath = output }))
            {
                process.Start().Wait();
                // A timeout of 1 is too short for the read to finish, so the synchronous read is
                // expected to throw rather than return.
                Assert.Throws<TimeoutException>(() => process.ReadMoleculesSync(1));
            }
            using (var process = new MoleculeConverterProcess(new SdfReaderInputArgDto { SdfFilePath = m_sdf },
                       new SdfWriterOutputArgDto { SdfFilePath = output, UseV2000 = true }))
            {
                process.Start().Wait();
                // Reading must complete before writing on the same process. Each result carries
                // its own ErrorMessage, which is shown if the assertion fails.
                var read = process.ReadMoleculesSync(60000);
                Assert.True(read.IsOk, read.ErrorMessage);
                var written = process.WriteMoleculesSync(60000);
                Assert.True(written.IsOk, written.ErrorMessage);
                Assert.Equal(2, written.NumberOfMoleculesWritten);
            }
            // The file from the second run, written in V2000 format, must hold the benzene record.
            Assert.Contains("benzene", File.ReadAllText(output));
        }

        [Fact]
        public void WorkerDomainResolversFindAFileNamedWithCapitalsInASearchFolder()
        {
            // A real assembly is copied under a capitalised name that matches the requested
            // assembly name. Each resolver, given m_dir as its search folder, must load it and
            // return a non-null assembly.
            File.Copy(typeof(DataSource.LiveDesign.Utils.DomainAssemblyResolver).Assembly.Location, Path.Combine(m_dir, "Seltezo.NotLoaded.dll"));
            var request = new ResolveEventArgs("Seltezo.NotLoaded, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
            using (var utils = new DataSource.LiveDesign.Utils.DomainAssemblyResolver(new[] { m_dir }))
            using (var ideation = new Ideation.MoleculeConverters.DomainAssemblyResolver(new[] { m_dir }))
            {
                Assert.NotNull(utils.OnAssemblyResolveForInnerDomain(null, request));
                Assert.NotNull(ideation.OnAssemblyResolveForInnerDomain(null, request));
            }
        }
    }
}
