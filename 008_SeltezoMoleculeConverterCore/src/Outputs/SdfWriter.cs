/*
 * Writes lists of RDKit molecules as SDF text, either to a file named in the output arguments or
 * to a caller-supplied stream. The JSON entry point deserializes an SdfWriterOutputArg and hands
 * it to the file overload. Both the file and stream overloads reject empty input with a warning,
 * check the argument type, and share WriteMoleculesToStream. That method first settles which
 * property names become SDF data fields, dropping values that look like mol blocks and copying
 * properties to sanitized names. It then emits each molecule's block and reports progress in
 * batches, sending errors to Notifier before rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Utils;
using GraphMolWrap;
using Newtonsoft.Json;

namespace Seltezo.MoleculeConverter.Core.Outputs
{
    [Export(typeof(IMoleculesWriter))]
    [Export("SDF", typeof(IMoleculesWriter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SdfWriter : MoleculesWriter
    {
        /// <summary>
        /// Blank JSON is rejected before parsing. A JSON literal null deserializes to null and is
        /// rejected next.
        /// </summary>
        public override async Task WriteMolecules(List<ROMol> molecules, string argumentsJsonStringified)
        {
            if (string.IsNullOrWhiteSpace(argumentsJsonStringified))
                throw new ArgumentNullException($"{nameof(argumentsJsonStringified)} must not be empty and a {nameof(SdfWriterOutputArg)} serialized");
            var output = GetOutputArgs(argumentsJsonStringified);
            if (output == null)
                throw new ArgumentException($"Argument file for reader {argumentsJsonStringified} is not a valid {nameof(SdfWriterOutputArg)}. Please fix this.");
            await WriteMolecules(molecules, output);
        }

        /// <summary>
        /// Virtual so that a subclass can deserialize into a derived argument type.
        /// </summary>
        protected virtual SdfWriterOutputArg GetOutputArgs(string argumentsJsonStringified)
        {
            return JsonConvert.DeserializeObject<SdfWriterOutputArg>(argumentsJsonStringified);
        }

        /// <summary>
        /// Writes a default-initialized argument object (WriterType "SDF", empty path,
        /// KnownProperties null) as indented JSON, replacing any earlier file.
        /// </summary>
        public override void CreateArgFile()
        {
            if (File.Exists(DefaultArgFile))
                File.Delete(DefaultArgFile);

            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new SdfWriterOutputArg(), Formatting.Indented));
        }

        public override Task WriteMolecules(List<ROMol> molecules, IWriterOutputArg output)
        {
            // An empty or null list returns before the path is touched, so an existing output file
            // is left as it was.
            if (molecules == null || !molecules.Any())
            {
                Notifier.NotifyWarning("No molecules to write.");
                return Task.CompletedTask;
            }
            SdfWriterOutputArg sdfOutput = output as SdfWriterOutputArg;
            if (sdfOutput == null)
                throw new ArgumentException($"Output is not of type {nameof(SdfWriterOutputArg)}");

            Notifier.NotifyInfo($"Start writing {molecules.Count} molecules in SDF file {sdfOutput.SdfFilePath}");
            // Validation checks WriterType and that SdfFilePath is not blank. On failure, the
            // validation exception itself is thrown.
            if (sdfOutput.TryValidate(out var ex))
            {
                if (File.Exists(sdfOutput.SdfFilePath))
                    File.Delete(sdfOutput.SdfFilePath);

                try
                {
                    // WriteMoleculesToStream leaves the stream open, so this using is what closes
                    // the file.
                    using (var fs = new FileStream(sdfOutput.SdfFilePath, FileMode.Create, FileAccess.Write))
                    {
                        WriteMoleculesToStream(molecules, sdfOutput, fs);
                    }
                }
                catch (Exception newEx)
                {
                    Notifier.NotifyError("An error occured during creation of " + sdfOutput.SdfFilePath, newEx);
                    throw;
                }
            }
            else
            {
                var message = $"Output args is invalid. No Molecules written";
                Notifier.NotifyError(message, ex);
                throw ex;
            }
            return Task.CompletedTask;
        }

        public override Task WriteMolecules(List<ROMol> molecules, IWriterOutputArg output, Stream destination)
        {
            // Stream-first: caller owns destination lifetime, we never dispose.
            if (destination == null) throw new ArgumentNullException(nameof(destination));
            if (molecules == null || !molecules.Any())
            {
                Notifier.NotifyWarning("No molecules to write.");
                return Task.CompletedTask;
            }
            SdfWriterOutputArg sdfOutput = output as SdfWriterOutputArg;
            if (sdfOutput == null)
                throw new ArgumentException($"Output is not of type {nameof(SdfWriterOutputArg)}");
            // Only the writer type is checked here, not SdfFilePath, because no file is opened.
            if (sdfOutput.WriterType != "SDF")
                throw new WrongWriterTypeException("SDF");

            Notifier.NotifyInfo($"Start writing {molecules.Count} molecules to an in-memory SDF stream");
            try
            {
                WriteMoleculesToStream(molecules, sdfOutput, destination);
            }
            catch (Exception newEx)
            {
                Notifier.NotifyError("An error occured during in-memory SDF write", newEx);
                throw;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Mutates the molecules: a property with a name that needs sanitizing gets a copy under
        /// the sanitized name. The original property stays on the molecule but is not listed for
        /// writing.
        /// </summary>
        private void WriteMoleculesToStream(List<ROMol> molecules, SdfWriterOutputArg outputArgs, Stream destination)
        {
            HashSet<string> fieldNamesHolder = new HashSet<string>();
            HashSet<string> excludedFields = new HashSet<string>();

            // Use known properties if available
            if (outputArgs.KnownProperties != null && outputArgs.KnownProperties.Count > 0)
            {
                // Pre-compute sanitized names and check for collisions/renames
                // Dictionary: sanitized name -> original name
                var sanitizedToOriginal = new Dictionary<string, string>();
                foreach (var originalName in outputArgs.KnownProperties)
                {
                    // Each known name is sanitized once with the configured extra escape
                    // characters, rather than once per molecule.
                    string sanitizedName = SdfFile.SanitizeFieldName(originalName, outputArgs.ExtraCharactersToEscape);

                    // Sample molecules to check if this is a molblock property
                    bool isMolblock = false;
                    // Only the first non-empty value among up to five leading molecules decides
                    // the type. The empty catch skips any molecule where the read fails, and a
                    // name with no value in the sampled molecules counts as ordinary.
                    int checkCount = Math.Min(5, molecules.Count);
                    for (int i = 0; i < checkCount; i++)
                    {
                        try
                        {
                            string val = molecules[i].getProp(originalName);
                            if (!string.IsNullOrEmpty(val))
                            {
                                if (IsMolBlock(val))
                                    isMolblock = true;
                                break;
                            }
                        }
                        catch { }
                    }

                    if (isMolblock)
                    {
                        excludedFields.Add(originalName);
                    }
                    else
                    {
                        // If two original names sanitize to the same name, the later one
                        // overwrites the earlier here, so only one of them is copied under that
                        // name.
                        sanitizedToOriginal[sanitizedName] = originalName;
                    }
                }

                // Build rename map: only keep entries where sanitized != original
                // (entries where they're the same are handled by direct access via sanitizedToOriginal)
                var renameMap = new Dictionary<string, string>();
                foreach (var kvp in sanitizedToOriginal)
                {
                    string sanitized = kvp.Key;
                    string original = kvp.Value;

                    // Field names are the sanitized forms, so the writer reads the renamed copies
                    // set below.
                    fieldNamesHolder.Add(sanitized);

                    if (original != sanitized)
                    {
                        // This property needs renaming - add to rename map
                        renameMap[original] = sanitized;
                    }
                    // else: sanitized == original, no rename needed
                }

                // Apply renames only if there are any (parallel for large batches)
                if (renameMap.Count > 0)
                {
                    // Above 50 molecules the copies run in parallel. Each iteration touches a
                    // single molecule and only reads renameMap.
                    if (molecules.Count > 50)
                    {
                        Parallel.For(0, molecules.Count, i =>
                        {
                            var m = molecules[i];
                            foreach (var rename in renameMap)
                            {
                                // The empty catch skips any molecule where reading the property
                                // fails, so that molecule gets no copy.
                                try
                                {
                                    string val = m.getProp(rename.Key);
                                    m.setProp(rename.Value, val);
                                }
                                catch { }
                            }
                        });
                    }
                    else
                    {
                        foreach (var m in molecules)
                        {
                            foreach (var rename in renameMap)
                            {
                                try
                                {
                                    string val = m.getProp(rename.Key);
                                    m.setProp(rename.Value, val);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            else
            {
                // Fallback: scan molecules for properties (slow path)
                foreach (var m in molecules)
                {
                    // The false argument leaves out private properties, and WithComputedProperties
                    // decides whether computed ones are listed.
                    string[] propertyNames = m.getPropList(false, outputArgs.WithComputedProperties);
                    foreach (var propertyName in propertyNames)
                    {
                        string currentProperty = propertyName;

                        // Skip already excluded properties
                        if (excludedFields.Contains(currentProperty))
                            continue;

                        // Check if molblock
                        string propertyValue = m.getProp(currentProperty);
                        // Once a name holds a mol block on any molecule, it goes into
                        // excludedFields and is skipped for every later molecule.
                        if (IsMolBlock(propertyValue))
                        {
                            excludedFields.Add(currentProperty);
                            continue;
                        }

                        string sanitizedName = SdfFile.SanitizeFieldName(currentProperty, outputArgs.ExtraCharactersToEscape);

                        // When sanitizing changes the name, the value is copied to the new name,
                        // and the new name is the one recorded as a field.
                        if (currentProperty != sanitizedName)
                        {
                            string currentValue = m.getProp(currentProperty);
                            m.setProp(sanitizedName, currentValue);
                            currentProperty = sanitizedName;
                        }

                        fieldNamesHolder.Add(currentProperty);
                    }
                }
            }
            // Built once and shared by every getText call below.
            List<string> fieldNames = fieldNamesHolder.ToList();

            int progressDone = 0;
            int progressBatch = 0;
            // Progress fires about every tenth of the list, at least every molecule and at most
            // every 10. For example, 5 molecules gives 5/10 = 0, raised to 1, so every molecule;
            // 60 gives every 6; 1000 gives 100, capped at 10.
            int progressCount = Math.Min(10, Math.Max(1, molecules.Count / 10));

            // Encoding.Default depends on the runtime and the system, so the output bytes follow
            // the machine that writes them.
            var effectiveEncoding = System.Text.Encoding.Default;

            using (var fieldNamesVec = new Str_Vect(fieldNames))
            // Construct the StreamWriter once and write per molecule.
            using (var moleculeWriter = new StreamWriter(destination, effectiveEncoding, 1024, leaveOpen: true))
            {
                int molBlockNumber = 0;
                foreach (var molecule in molecules)
                {
                    // The getText arguments are: default conformer (-1), kekulized output, V3000
                    // forced unless UseV2000 is set, the running index as the molecule id, and
                    // only the listed field names as data items.
                    string molBlok = SDWriter.getText(molecule, -1, true, !outputArgs.UseV2000, molBlockNumber, fieldNamesVec);
                    // getText separates lines with "\n", and these become the platform newline,
                    // for example CRLF on Windows.
                    moleculeWriter.Write(molBlok.Replace("\n", Environment.NewLine));
                    molBlockNumber++;
                    progressDone++;
                    progressBatch++;
                    if (progressBatch >= progressCount)
                    {
                        RaiseOnProgressEvent(new Common.ProgressEventArg()
                        {
                            StepLabel = "Write Molecules to output",
                            Done = progressDone,
                            Total = molecules.Count
                        });
                        progressBatch = 0;
                    }
                }
                // A final event reports the leftover partial batch, so the last Done reported
                // equals the molecule count.
                if (progressBatch > 0)
                {
                    RaiseOnProgressEvent(new Common.ProgressEventArg()
                    {
                        StepLabel = "Write Molecules to output",
                        Done = progressDone,
                        Total = molecules.Count
                    });
                }

                // Flush the StreamWriter so all bytes are in `destination`.
                // leaveOpen=true above keeps the destination stream open past this `using`.
                moleculeWriter.Flush();
            }
        }

        private bool IsMolBlock(string propertyValue)
        {
            // A molBlock has at least 3 header lines, followed by a counts line
            // that holds V2000 or V3000
            if (string.IsNullOrEmpty(propertyValue))
                return false;

            // Locate the start of the counts line, right after the third newline
            int newlineCount = 0;
            int countsLineStart = 0;
            // Example: "name\nprogram\ncomment\n  3  2 ... V2000\n..." has its third newline just
            // before the counts line, which is then searched.
            for (int i = 0; i < propertyValue.Length; i++)
            {
                if (propertyValue[i] == '\n')
                {
                    newlineCount++;
                    if (newlineCount == 3)
                    {
                        countsLineStart = i + 1;
                        break;
                    }
                }
            }

            // Need at least 3 lines before the counts line
            if (newlineCount < 3)
            {
                return false;
            }

            // Find the end of the counts line (might not have newline if it's the last line)
            int countsLineEnd = propertyValue.IndexOf('\n', countsLineStart);
            if (countsLineEnd < 0)
            {
                countsLineEnd = propertyValue.Length;
            }

            string countsLine = propertyValue.Substring(countsLineStart, countsLineEnd - countsLineStart);

            // Only the counts line is searched, so V2000 in the header or in later lines does not
            // count.
            return countsLine.Contains("V2000") || countsLine.Contains("V3000");
        }
    }
}
