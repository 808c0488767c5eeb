/*
 * Writes RDKit molecules to an SDF file through RDKit's SDWriter. The string overload deserializes
 * JSON into SdfWriterOutputArg and forwards to the typed overload. The typed overload checks the
 * arguments, replaces any existing file and writes the molecules in list order, raising progress
 * events as it goes. CreateArgFile writes a default argument file for the user to fill in.
 */
using Seltezo.MoleculeConverter.Common.Outputs;
using GraphMolWrap;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Seltezo.MoleculeConverter.Outputs
{
    [Export(typeof(IMoleculesWriter))]
    [Export("SDF", typeof(IMoleculesWriter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SdfWriter : MoleculesWriter
    {
        /// <summary>
        /// Blank input throws ArgumentNullException, and a JSON null literal deserializes to null
        /// and throws ArgumentException.
        /// </summary>
        public override async Task WriteMolecules(List<ROMol>? molecules, string argumentsJsonStringified)
        {
            if (string.IsNullOrWhiteSpace(argumentsJsonStringified))
            {
                throw new ArgumentNullException($"{nameof(argumentsJsonStringified)} must not be empty and a {nameof(SdfWriterOutputArg)} serialized");
            }
            var outputArgs = GetOutputArgs(argumentsJsonStringified);
            if(outputArgs == null)
            {
                throw new ArgumentException($"Argument file for reader {argumentsJsonStringified} is not a valid {nameof(SdfWriterOutputArg)}. Please fix this.");
            }
            await WriteMolecules(molecules, outputArgs);
        }  
        /// <summary>
        /// Virtual, so a subclass can supply the arguments another way.
        /// </summary>
        protected virtual SdfWriterOutputArg GetOutputArgs(string argumentsJsonStringified)
        {
            return JsonConvert.DeserializeObject<SdfWriterOutputArg>(argumentsJsonStringified);
        }

        /// <summary>
        /// The default arguments have an empty SdfFilePath, so the written file fails TryValidate
        /// until a path is set.
        /// </summary>
        public override void CreateArgFile()
        {
            if (File.Exists(DefaultArgFile))
            {
                File.Delete(DefaultArgFile);
            }
            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new SdfWriterOutputArg(), Newtonsoft.Json.Formatting.Indented));
        }

        /// <summary>
        /// Write molecules using SDWriter
        /// </summary>
        /// <param name="molecules"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public override async Task WriteMolecules(List<ROMol>? molecules, IWriterOutputArg output)
        {
            // Null or empty input only warns; no file is created or deleted.
            if(molecules == null || !molecules.Any())
            {
                Notifier.NotifyWarning($"No molecules to write.");
                return;
            }
            if(output is not SdfWriterOutputArg args)
            {
                throw new ArgumentException($"Output is not of type {nameof(SdfWriterOutputArg)}");
            }
            Notifier.NotifyInfo($"Start writing {molecules.Count} molecules in SDF file {args.SdfFilePath}");
            if (args.TryValidate(out var ex))
            {
                // The old file is removed before SDWriter opens the path.
                if (File.Exists(args.SdfFilePath))
                {
                    File.Delete(args.SdfFilePath);
                }
                try
                {
                    using (var writer = new SDWriter(args.SdfFilePath))
                    {
                        int molecunesNumber = 0;
                        // Same progress interval as the SBDF writer: a tenth of the count, clamped
                        // to 1..10.
                        int step = Math.Min(10, Math.Max(1, molecules.Count / 10));
                        int stepCount = 0;
                        // SDWriter writes only the property names set here, taken from the first
                        // non-null molecule, so properties that only later molecules carry are
                        // left out. If every molecule is null, First throws and the catch reports
                        // and rethrows.
                        writer.setProps(molecules.First(m => m != null).getPropList(false, false));
                        foreach (var molecule in molecules)
                        {
                            writer.write(molecule);
                            molecunesNumber++;
                            stepCount++;
                            if (stepCount >= step)
                            {
                                RaiseOnProgressEvent(new Common.ProgressEventArg()
                                {
                                    StepLabel = "Write Molecules to output",
                                    Done = molecunesNumber,
                                    Total = molecules.Count
                                });
                                stepCount = 0;
                            }
                        }
                        // Reports the remainder left after the last full step.
                        if (stepCount > 0)
                        {
                            RaiseOnProgressEvent(new Common.ProgressEventArg()
                            {
                                StepLabel = "Write Molecules to output",
                                Done = molecunesNumber,
                                Total = molecules.Count
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are reported and rethrown; any partly written file is left in place.
                    Notifier.NotifyError($"An error occured during creation of {args.SdfFilePath}", e);
                    throw;
                }
            }
            else
            {
                // ex holds the failed validation check and is thrown after being reported.
                string message = $"Output args is invalid. No Molecules written";
                Notifier.NotifyError(message, ex);
                throw ex;
            }
        }
    }
}
