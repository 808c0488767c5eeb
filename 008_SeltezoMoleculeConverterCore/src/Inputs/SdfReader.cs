/*
 * Reads molecules from an SDF file into a list of ROMol, exported to MEF under the contract name
 * "SDF" and created fresh per lookup. Arguments arrive either as JSON, deserialized into
 * SdfReaderInputArg, or as the typed object; both paths meet in the typed ReadMolecules. That
 * method validates the arguments, resolves the path, pre-scans the text line by line to count
 * records, then parses it with SDMolSupplier while raising throttled progress events. Validation
 * and read failures go to the Notifier and are rethrown. SdfReaderInputArg carries the path and
 * validation rules.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using GraphMolWrap;


namespace Seltezo.MoleculeConverter.Core.Inputs
{
    /// <summary>
    /// Exported twice: once with a type-only contract and once with the contract name "SDF", which
    /// is the name Factory resolves and lists; NonShared gives each lookup a new reader.
    /// </summary>
    [Export(typeof(IMoleculesReader))]
    [Export("SDF", typeof(IMoleculesReader))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SdfReader : MoleculesReader
    {
        /// <summary>
        /// Matches SDF data header lines such as "&gt;  &lt;MolWeight&gt;", capturing MolWeight; at
        /// least one whitespace character must sit between &gt; and &lt;.
        /// </summary>
        static readonly Regex ColumnNameRegex = new Regex(
            @">[\s]+<(?<columnName>.+)>",
            RegexOptions.Compiled
            );

        /// <summary>
        /// Replaces any existing DefaultArgFile with an indented JSON dump of a default
        /// SdfReaderInputArg (ReaderType "SDF", no path) as a template to fill in.
        /// </summary>
        public override void CreateArgFile()
        {
            if (File.Exists(DefaultArgFile))
            {
                File.Delete(DefaultArgFile);
            }
            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new SdfReaderInputArg(),
                Newtonsoft.Json.Formatting.Indented));
        }

        public override async Task<List<ROMol>> ReadMolecules(IReaderInputArg input)
        {
            // Any other IReaderInputArg type falls through to the ArgumentException at the end.
            if (input is SdfReaderInputArg sdfReaderInputArg)
            {
                var result = new List<ROMol>();

                if (sdfReaderInputArg.TryValidate(out var ex))
                {
                    try
                    {
                        // Uses the path as given or relative to the assembly folder; if neither
                        // exists, the FileNotFoundException is reported and rethrown by the catch
                        // below.
                        string sdfFilePath = GetFilePath(sdfReaderInputArg.SdfFilePath);

                        // Streaming pre-scan: count entities and collect column names via ColumnNameRegex
                        var (sdfStreamTotal, discoveredColumns) = StreamingSdfPreScan(sdfFilePath);

                        using (var supplier = new SDMolSupplier(sdfFilePath))
                        {
                            int processed = 0;
                            int sinceLastProgress = 0;
                            int total = sdfStreamTotal;
                            // Progress fires every progressSteps records, kept between 1 and 10:
                            // total 5 gives max(1,0)=1, total 50 gives 5, total 500 gives
                            // min(10,50)=10.
                            int progressSteps = Math.Min(10, Math.Max(1, total / 10));

                            while (!supplier.atEnd())
                            {
                                var mol = supplier.next();

                                // A null from the supplier is dropped but still counted in
                                // processed, so Done counts records read, not molecules kept.
                                if (mol != null)
                                    result.Add(mol);

                                processed++;
                                sinceLastProgress++;

                                if (sinceLastProgress >= progressSteps)
                                {
                                    RaiseOnProgressEvent(new ProgressEventArg
                                    {
                                        StepLabel = "Reading Molecules",
                                        Total = total,
                                        Done = processed
                                    });
                                    sinceLastProgress = 0;
                                }
                            }

                            // A final event covers records after the last full step, so Done ends
                            // at processed even when it isn't a multiple of progressSteps.
                            if (sinceLastProgress > 0)
                            {
                                RaiseOnProgressEvent(new ProgressEventArg
                                {
                                    StepLabel = "Reading Molecules",
                                    Total = total,
                                    Done = processed,
                                });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Notifier.NotifyError("An error occured during reading of " + sdfReaderInputArg.SdfFilePath, e);
                        throw;
                    }
                }
                else
                {
                    // TryValidate returned false, so ex is set here and is both reported and
                    // thrown.
                    Notifier.NotifyError("Input args is invalid. No Molecules Read", ex);
                    throw ex;
                }

                return result;
            }

            throw new ArgumentException($"Argument is not of type {nameof(SdfReaderInputArg)}");
        }

        /// <summary>
        /// Counts records by lines starting with "$$$$", the SDF record terminator, and gathers
        /// distinct data field names from other lines; reading one line at a time keeps the whole
        /// text out of memory.
        /// </summary>
        private static (int TotalCount, HashSet<string> ColumnNames) StreamingSdfPreScan(string filePath)
        {
            int count = 0;
            var columns = new HashSet<string>();
            using (var reader = new System.IO.StreamReader(filePath))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("$$$$"))
                    {
                        count++;
                    }
                    else
                    {
                        var match = ColumnNameRegex.Match(line);
                        if (match.Success
                            && match.Groups["columnName"] != null
                            && !string.IsNullOrWhiteSpace(match.Groups["columnName"].Value))
                        {
                            columns.Add(match.Groups["columnName"].Value);
                        }
                    }
                }
            }
            return (count, columns);
        }

        private string GetFilePath(string originFilePath) {
            if (File.Exists(originFilePath))
                return originFilePath;

            // Fallback: the path taken relative to the folder of the assembly containing this
            // reader.
            string localPath = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), originFilePath);

            if (File.Exists(localPath))
                return localPath;

            throw new FileNotFoundException("SDF file doesn't exists with search path : " + originFilePath + ", " + localPath);
        }

        /// <summary>
        /// Blank input throws; JSON such as "null" that deserializes to null throws
        /// ArgumentException; otherwise the typed overload does the work.
        /// </summary>
        public override async Task<List<ROMol>> ReadMolecules(string argumentsJsonStringified)
        {
            if (string.IsNullOrWhiteSpace(argumentsJsonStringified))
                throw new ArgumentNullException($"{nameof(argumentsJsonStringified)} must not be empty and a {nameof(SdfReaderInputArg)} serialized");

            var args = JsonConvert.DeserializeObject<SdfReaderInputArg>(argumentsJsonStringified);
            if (args == null)
                throw new ArgumentException($"Argument file for reader {argumentsJsonStringified} is not a valid {nameof(SdfReaderInputArg)}. Please correct.");
            return await ReadMolecules(args);

        }
    }

    /// <summary>
    /// The parameterless constructor fixes ReaderType to "SDF" and starts an empty escape list; the
    /// DTO constructor runs it first, then copies the DTO's values.
    /// </summary>
    public class SdfReaderInputArg : ReaderInputArg, ISdfReaderInputArg
    {
        public SdfReaderInputArg()
        {
            ReaderType = "SDF";
            ExtraCharactersToEscape = new List<char>();
        }

        public SdfReaderInputArg(SdfReaderInputArgDto sdfReaderInputArgDto) : this()
        {
            SdfFilePath = sdfReaderInputArgDto.SdfFilePath;
            // Takes the DTO's list as is, so it is null whenever the DTO's list is.
            ExtraCharactersToEscape = sdfReaderInputArgDto.ExtraCharactersToEscape;
        }

        public string SdfFilePath { get; set; }

        public List<char> ExtraCharactersToEscape { get; set; }

        /// <summary>
        /// Checks ReaderType, then that the file exists as given or beside the assembly; when both
        /// checks fail, the file error overwrites the type error and is the one returned.
        /// </summary>
        public override bool TryValidate(out Exception ex)
        {
            ex = null;

            if (ReaderType != "SDF")
            {
                ex = new WrongReaderTypeException("SDF");
            }

            // A null SdfFilePath combines to the assembly folder itself, which File.Exists reports
            // false for, so a missing path fails validation.
            string behindDll = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), SdfFilePath ?? string.Empty);
            if (!File.Exists(SdfFilePath) && !File.Exists(behindDll))
            {
                ex = new FileNotFoundException("The SDF file " + SdfFilePath + " doesn't exists. Search Paths : " + SdfFilePath + ", " + behindDll);
            }

            return ex == null;
        }
    }

    public class WrongReaderTypeException : ApplicationException {
        public WrongReaderTypeException(string readerTypeLabel) : base("ReaderType expected to be " + readerTypeLabel)
        {

        }
    }

}
