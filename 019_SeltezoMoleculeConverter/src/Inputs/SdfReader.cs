/*
 * Reads molecules from an SDF file on disk with RDKit's SDMolSupplier. The JSON overload
 * deserializes an SdfReaderInputArg and delegates to the typed overload, which validates the
 * arguments, resolves the file path, counts records to pace progress events and returns every
 * molecule RDKit could parse. A path is looked up first as given and then relative to the
 * directory of the assembly holding the reader, both in validation and in GetFilePath. Errors
 * during reading go to the Notifier and are rethrown.
 */
namespace Seltezo.MoleculeConverter.Inputs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using Seltezo.MoleculeConverter.Common;
    using Seltezo.MoleculeConverter.Common.Inputs;

    using GraphMolWrap;

    using Newtonsoft.Json;

    /// <summary>
    /// The input reader needed for reading sdf file.
    /// </summary>
    [Export(typeof(IMoleculesReader)), Export("SDF", typeof(IMoleculesReader))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SdfReader : MoleculesReader
    {
        /// <inheritdoc/>
        public override void CreateArgFile()
        {
            if (File.Exists(DefaultArgFile))
            {
                File.Delete(DefaultArgFile);
            }

            // The default argument set has ReaderType "SDF" and an unset SdfFilePath for the user
            // to fill in.
            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new SdfReaderInputArg(), Formatting.Indented));
        }

        public override async Task<List<ROMol>> ReadMolecules(IReaderInputArg input)
        {
            // The as cast yields null both for a null input and for another argument type; both
            // end in the ArgumentException at the bottom.
            var inputArgs = input as SdfReaderInputArg;

            if (inputArgs != null)
            {
                var molecules = new List<ROMol>();
                if (inputArgs.TryValidate(out Exception ex))
                {
                    try
                    {
                        // The path is resolved again because validation only checks that it
                        // exists; if the file is gone by now, GetFilePath throws, and the catch
                        // below reports and rethrows.
                        var filepath = this.GetFilePath(inputArgs.SdfFilePath);
                        using (SDMolSupplier supp = new SDMolSupplier(filepath))
                        {
                            // Reads all the molecules
                            int done = 0;
                            // The text is read only to count lines starting with the "$$$$" record
                            // terminator, Multiline letting ^ match at each line start; that count
                            // is the progress total.
                            var sdfFileContent = File.ReadAllText(filepath);
                            var regexStartOfMolRecText = new Regex(@"^[$]{4}", RegexOptions.Multiline);
                            int total = regexStartOfMolRecText.Matches(sdfFileContent).Count;
                            int countOfEventsRaised = 0;
                            // For example, total 35 gives an interval of 3, so events fire after
                            // records 3, 6 and so on up to 33, and the event after the loop
                            // reports the last 2.
                            int nbEventToRaise = Math.Min(10, Math.Max(1, total / 10));
                            while (!supp.atEnd())
                            {
                                var mol = supp.next();
                                // Records RDKit cannot parse come back as null and are left out of
                                // the result, but they still advance done.
                                if (mol != null)
                                {
                                    molecules.Add(mol);
                                }
                                done++;
                                countOfEventsRaised++;
                                if (countOfEventsRaised >= nbEventToRaise)
                                {
                                    this.RaiseOnProgressEvent(new ProgressEventArg
                                    {
                                        StepLabel = "Reading Molecules",
                                        Total = total,
                                        Done = done
                                    });
                                    countOfEventsRaised = 0;
                                }
                            }

                            // raising a last progress to be sure the step is completed a bit before the ending of the whole task.
                            if (countOfEventsRaised > 0)
                            {
                                this.RaiseOnProgressEvent(new ProgressEventArg
                                {
                                    StepLabel = "Reading Molecules",
                                    Total = total,
                                    Done = done
                                });
                            }
                        }

                        return molecules;
                    }
                    catch (Exception operationEx)
                    {
                        // Notifies and then rethrows with throw; so the original exception and
                        // stack reach the caller.
                        this.Notifier.NotifyError("An error occured during reading of " + inputArgs.SdfFilePath, operationEx);
                        throw;
                    }
                }
                else
                {
                    this.Notifier.NotifyError("Input args is invalid. No Molecules Read", ex);
                    // ex is the exception TryValidate built; it is notified and then thrown.
                    throw ex;
                }
            }
            else
            {
                throw new ArgumentException("Argument is not of type SdfReaderInputArg");
            }
        }

        /// <summary>
        /// Returns the path unchanged if it exists, otherwise the path joined to the assembly's
        /// directory; Path.Combine returns a rooted second part as is, so an absolute path is
        /// simply tried twice.
        /// </summary>
        private string GetFilePath(string originFilePath)
        {
            if (File.Exists(originFilePath))
            {
                return originFilePath;
            }
            else
            {
                var filepath = Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), originFilePath);
                if (File.Exists(filepath))
                {
                    return filepath;
                }
            }

            throw new FileNotFoundException("SDF file doesn't exists with search path : " + originFilePath + ", " + Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), originFilePath));
        }

        /// <inheritdoc/>
        public override async Task<List<ROMol>> ReadMolecules(string argumentsJsonStringified)
        {
            if (string.IsNullOrWhiteSpace(argumentsJsonStringified))
            {
                throw new ArgumentNullException("argumentsJsonStringified must not be empty and a SdfReaderInputArg serialized");
            }

            // Malformed JSON throws from DeserializeObject, while the JSON literal null yields
            // null and the ArgumentException below.
            var args = JsonConvert.DeserializeObject<SdfReaderInputArg>(argumentsJsonStringified);
            if (args == null)
            {
                throw new ArgumentException("Argument file for reader " + argumentsJsonStringified + " is not a valid SdfReaderInputArg. Please correct.");
            }

            return await this.ReadMolecules(args);
        }
    }

    /// <summary>
    /// Parameters for the SDF Reader
    /// </summary>
    public class SdfReaderInputArg : ReaderInputArg, ISdfReaderInputArg
    {
        public SdfReaderInputArg()
        {
            this.ReaderType = "SDF";
        }

        public string SdfFilePath { get; set; }

        public override bool TryValidate(out Exception ex)
        {
            ex = null;
            // A ReaderType other than "SDF", as in an argument file written for another reader,
            // fails validation even when the file exists.
            if (this.ReaderType != "SDF")
            {
                ex = new WrongReaderTypeException("SDF");
            }

            // Both checks always run and this one overwrites ex, so when the type and the file are
            // both wrong the error returned is the FileNotFoundException.
            if (!File.Exists(this.SdfFilePath) && !File.Exists(Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), this.SdfFilePath)))
            {
                ex = new FileNotFoundException("The SDF file " + this.SdfFilePath + " doesn't exists. Search Paths : "
                + this.SdfFilePath + ", " + Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), this.SdfFilePath));
            }

            if (ex != null)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Inform that reader type is not valid
    /// </summary>
    public class WrongReaderTypeException : ApplicationException
    {
        public WrongReaderTypeException(string readerTypeLabel)
            : base($"ReaderType expected to be {readerTypeLabel}")
        {
        }
    }
}
