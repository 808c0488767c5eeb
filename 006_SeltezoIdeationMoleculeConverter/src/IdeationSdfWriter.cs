/*
 * Writes a list of RDKit molecules to an SDF file, using the path and options carried by an
 * IdeationSdfWriterOutputArg. Before writing, it classifies the properties of the first molecule.
 * Any property whose sampled value parses as a mol block is dropped. The rest are copied under
 * sanitized names onto every molecule, the first one inline and the others in parallel, and only
 * those sanitized names are handed to the SDWriter. Progress events are raised in batches while
 * writing, and errors are returned as a faulted Task instead of being thrown to the caller.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Utils;
using Seltezo.MoleculeConverter.Core.Outputs;
using GraphMolWrap;

namespace Seltezo.Ideation.MoleculeConverter.Core;

public class IdeationSdfWriter : SdfWriter
{
    /// <summary>
    /// The outer catch turns every exception raised inside into Task.FromException, so callers only
    /// see failures when they await the task. A null or empty list just raises a warning and never
    /// touches the output file.
    /// </summary>
    public override Task WriteMolecules(List<ROMol> molecules, IWriterOutputArg output)
    {
        try
        {
            if (molecules == null || !molecules.Any())
            {
                Notifier.NotifyWarning("No molecules to write.", null);
                return Task.CompletedTask;
            }

            // The pattern match both checks the runtime type and binds the typed variable used
            // below; any other IWriterOutputArg throws and ends up in a faulted task.
            if (output is not IdeationSdfWriterOutputArg ideationSdfWriterOutputArg)
                throw new ArgumentException("Output is not of type IdeationSdfWriterOutputArg");
            Notifier.NotifyInfo($"Start writing {molecules.Count} molecules in SDF file {ideationSdfWriterOutputArg.SdfFilePath}");
            if (ideationSdfWriterOutputArg.TryValidate(out var ex))
            {
                // Any existing file at the path is deleted first, so the writer starts from an
                // empty file.
                if (File.Exists(ideationSdfWriterOutputArg.SdfFilePath))
                {
                    File.Delete(ideationSdfWriterOutputArg.SdfFilePath);
                }

                try
                {
                    using var sdfWriter = new SDWriter(ideationSdfWriterOutputArg.SdfFilePath);
                    sdfWriter.setForceV3000(!ideationSdfWriterOutputArg.UseV2000);
                    var total = 0;
                    var last = 0;
                    // Progress is reported about every tenth of the list, clamped to between 1 and
                    // 10 molecules: 5 molecules give 5/10=0, raised to 1; 50 give 5; 1000 give
                    // 100, capped to 10.
                    var stepSize = Math.Min(10, Math.Max(1, molecules.Count / 10));

                    var propsToExclude = new HashSet<string>();
                    var propsToRename = new Dictionary<string, string>();
                    var propsToReport = new HashSet<string>();

                    if (molecules.Count > 0)
                    {
                        var firstMol = molecules[0];
                        // Property names are taken from the first molecule only, so a property
                        // that appears only on later molecules is not in the set reported to the
                        // writer.
                        var allProps = firstMol.getPropList(includePrivate: false, includeComputed: ideationSdfWriterOutputArg.WithComputedProperties);

                        foreach (var propName in allProps)
                        {
                            string propertyValue = null;
                            // The first non-blank value among at most the first five molecules
                            // decides how the property is treated. If all of them are blank or
                            // unreadable, propertyValue stays null, IsMolBlock returns false and
                            // the property is kept.
                            var checkCount = Math.Min(5, molecules.Count);
                            for (var i = 0; i < checkCount; i++)
                            {
                                try
                                {
                                    var val = molecules[i].getProp(propName);
                                    if (!string.IsNullOrWhiteSpace(val))
                                    {
                                        propertyValue = val;
                                        break;
                                    }
                                }
                                catch { /* ignore access errors */ }
                            }

                            var isMolBlock = IsMolBlock(propertyValue);
                            if (isMolBlock)
                            {
                                propsToExclude.Add(propName);
                            }
                            else
                            {
                                // The original-to-sanitized mapping is recorded for every kept
                                // property. When the name changes, molecule 0 gets the copy here,
                                // which is why the parallel loop below starts at index 1.
                                var sanitized = SdfFile.SanitizeFieldName(propName, ideationSdfWriterOutputArg.ExtraCharactersToEscape);
                                propsToRename[propName] = sanitized;
                                propsToReport.Add(sanitized);

                                if (propName != sanitized)
                                {
                                    var val = firstMol.getProp(propName);
                                    firstMol.setProp(sanitized, val);
                                }
                            }
                        }
                    }

                    // Only entries whose sanitized name differs from the original need copying on
                    // the remaining molecules.
                    var propNamesToRename = new List<KeyValuePair<string, string>>();
                    foreach (var kv in propsToRename)
                    {
                        if (kv.Key != kv.Value)
                        {
                            propNamesToRename.Add(kv);
                        }
                    }

                    if (propNamesToRename.Count > 0 && molecules.Count > 1)
                    {
                        var processorCount = Environment.ProcessorCount;
                        // One core is left free when there are more than two; for example, 8
                        // processors give 7 workers, while 2 processors give 2. Each iteration
                        // writes only to its own molecule and reads the shared rename list.
                        var maxDegreeOfParallelism = processorCount > 2 ? processorCount - 1 : processorCount;

                        var options = new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism };
                        Parallel.For(1, molecules.Count, options, i =>
                        {
                            var mol = molecules[i];
                            foreach (var kv in propNamesToRename)
                            {
                                try
                                {
                                    var value = mol.getProp(kv.Key);
                                    mol.setProp(kv.Value, value);
                                }
                                catch { /* ignore individual property renaming failures */ }
                            }
                        });
                    }

                    // The writer receives only the sanitized names of kept properties, so
                    // mol-block properties and the unsanitized originals are not listed.
                    sdfWriter.setProps(new Str_Vect(propsToReport.ToList()));

                    foreach (var roMol in molecules)
                    {
                        sdfWriter.write(roMol);
                        total++;
                        last++;

                        // last counts the molecules written since the previous progress event and
                        // is reset after each one.
                        if (last < stepSize) continue;

                        RaiseOnProgressEvent(new ProgressEventArg
                        {
                            StepLabel = "Write Molecules to output",
                            Done = total,
                            Total = molecules.Count
                        });
                        last = 0;
                    }

                    // This reports the remainder when the count is not a multiple of stepSize; for
                    // example, 25 molecules with step 2 give events at 2 through 24, then one at
                    // 25.
                    if (last > 0)
                    {
                        RaiseOnProgressEvent(new ProgressEventArg
                        {
                            StepLabel = "Write Molecules to output",
                            Done = total,
                            Total = molecules.Count
                        });
                    }
                }
                catch (Exception e)
                {
                    Notifier.NotifyError($"An error occurred during creation of {ideationSdfWriterOutputArg.SdfFilePath}", e);
                    // throw preserves the stack trace; the outer catch then converts the exception
                    // into the returned faulted task.
                    throw;
                }
            }
            else
            {
                var message = "Output args is invalid. No Molecules written";
                Notifier.NotifyError(message, ex);
                throw ex;
            }
            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            return Task.FromException(e);
        }
    }

    /// <summary>
    /// Detects if the property value looks like a molecule block (MOL or SDF).
    /// </summary>
    /// <param name="propertyValue">Property value to check</param>
    /// <returns>True if the property appears to contain a molecule block</returns>
    private bool IsMolBlock(string propertyValue)
    {
        if (string.IsNullOrWhiteSpace(propertyValue))
            return false;

        // Cheap checks come first: a length of at least 40, a newline, and a V2000 or V3000
        // marker. Only then is the costlier full parse attempted, and a parse exception counts as
        // not a mol block.
        if (propertyValue.Length < 40 || propertyValue.IndexOf('\n') < 0)
            return false;

        if (propertyValue.IndexOf("V2000", StringComparison.Ordinal) < 0 &&
            propertyValue.IndexOf("V3000", StringComparison.Ordinal) < 0)
            return false;

        try
        {
            return RWMol.MolFromMolBlock(propertyValue) != null;
        }
        catch
        {
            return false;
        }
    }
}
