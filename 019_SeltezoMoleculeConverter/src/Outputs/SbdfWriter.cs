/*
 * Writes a list of RDKit molecules to an SBDF table file, with optional structure columns
 * (MolFile, InChi, PNG, Smiles) made by column generators, plus one column per molecule property.
 * The typed WriteMolecules checks the arguments and then makes three passes over the molecules. A
 * serial pass infers each property column's SBDF type, a parallel pass builds one string row per
 * molecule in input order, and a serial pass converts each string to its column type and streams
 * it to the file. The shared columns dictionary is read by both the metadata step and the value
 * loop, so it must not change once metadata is written. Progress and messages go out through
 * RaiseOnProgressEvent and the inherited Notifier, alongside log4net logging.
 */
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Factories;
using Seltezo.MoleculeConverter.Outputs.ColumnGenerators;
using GraphMolWrap;
using Newtonsoft.Json;
using Spotfire.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Seltezo.MoleculeConverter.Outputs
{
    [Export(typeof(IMoleculesWriter))]
    [Export("SBDF", typeof(IMoleculesWriter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SbdfWriter: MoleculesWriter
    {
        /// <summary>
        /// Class-wide log4net logger, used alongside the Notifier for progress messages and errors.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SbdfWriter));

        /// <summary>
        /// Write <paramref name="molecules"/> into the designated output file, specified in <paramref name="output"/>
        /// </summary>
        /// <param name="molecules"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public override async Task WriteMolecules(List<ROMol>? molecules, IWriterOutputArg output)
        {
            // A null or empty list only raises a warning and returns, so no file is created and an
            // existing output file is left untouched.
            if(molecules == null || !molecules.Any())
            {
                var m = $"No molecules to write.";
                Logger.Warn(m);
                Notifier.NotifyWarning(m);
                return;
            }
            // Only SbdfWriterOutputArg carries the file path and the structure-column flags, so
            // any other argument type is rejected before anything touches the disk.
            if(output is not SbdfWriterOutputArg args)
            {
                var e = new ArgumentException($"Output is not of type {nameof(SbdfWriterOutputArg)}");
                Logger.Error("Argument for writer is not of good type", e);
                throw e;
            }
            string message = $"Start writing {molecules.Count} molecules in SBDF file";
            Logger.Debug(message);
            Notifier.NotifyInfo(message);
            // Validation fails on a wrong WriterType or a blank SbdfFilePath; in that case the
            // else branch reports the validation exception and throws it.
            if (args.TryValidate(out var ex))
            {
                try
                {
                    // File.OpenWrite does not truncate an existing file, so the old file is
                    // deleted first; otherwise bytes from a longer previous file would remain
                    // after the new content.
                    if (File.Exists(args.SbdfFilePath))
                    {
                        File.Delete(args.SbdfFilePath);
                    }
                    using (var fileStreamOutput = File.OpenWrite(args.SbdfFilePath))
                    {
                        using (BinaryWriter w = new BinaryWriter(fileStreamOutput))
                        {
                            message = $"Building structure and metadata of SBDF";
                            Logger.Debug(message);
                            Notifier.NotifyInfo(message);

                            // SBDF layout is header, then table metadata, then values. The header
                            // is written now, but the metadata only after all rows are built,
                            // because column types depend on every molecule.
                            SbdfFileHeader.WriteCurrentVersion(w);
                            SbdfTableMetadataBuilder tableMetadataBuilder = new SbdfTableMetadataBuilder();
                            // Records the assembly's file name under GeneratedBy in the table
                            // metadata.
                            tableMetadataBuilder.AddProperty("GeneratedBy", Path.GetFileName(this.GetType().Assembly.Location));

                            SbdfTableWriter writer = null;
                            SbdfTableMetadata metadata = null;

                            // Maps column name to metadata. Both the metadata step and the value
                            // loop enumerate this same dictionary, which keeps the columns and
                            // their values aligned.
                            Dictionary<string, SbdfColumnMetadata> columns = new Dictionary<string, SbdfColumnMetadata>();
                            List<Dictionary<string, string>> rowValues = new List<Dictionary<string, string>>();

                            message = "Getting structure column generators";
                            Logger.Debug(message);
                            Notifier.NotifyInfo(message);

                            // One generator per enabled flag; the same list is later matched by
                            // type name to fill the generator columns.
                            var columnGenerators = GetColumnsGenerator(args);

                            message = $"Generate structure columns from column generators";
                            Logger.Debug(message);
                            Notifier.NotifyInfo(message);

                            foreach(ISbdfMoleculesColumnGenerator columnGenerator in columnGenerators)
                            {
                                var structureColumn = columnGenerator.CreateColumn();
                                // Add throws ArgumentException if two generators yield the same
                                // column name; the outer catch logs that and rethrows it.
                                columns.Add(structureColumn.Name, structureColumn);
                            }

                            message = $"Reading molecules values to create all other columns with the righ type";
                            Logger.Debug(message);
                            Notifier.NotifyInfo(message);

                            // Type inference pass: every property of every molecule can create or
                            // retype its column, so the final type reflects all molecules, not
                            // just the first.
                            foreach (var molecule in molecules)
                            {
                                // RDKit property names, excluding private and computed properties.
                                var rdkitProps = molecule.getPropList(false, false);
                                foreach (var rdkitProp in rdkitProps)
                                {
                                    string propValue = molecule.getProp(rdkitProp);
                                    // Decimal form is digits, one or more '.' or ',' characters,
                                    // then more digits, as in "3.14" or "-2,5"; "5." and "7" do
                                    // not match.
                                    var decimalRegex = new Regex("^-*[0-9]+[\\.,]+[0-9]+$");
                                    // Matches one or more digits, optionally signed, such as "7",
                                    // "-3" or "12".
                                    var integerRegex = new Regex("^-*[0-9]+$");


                                    // Type rules: a decimal value makes the column Double; an
                                    // integer value makes it Int unless it is already numeric, so
                                    // Double is never narrowed; any other value creates a String
                                    // column only if none exists. Example with values "1", "2.5"
                                    // and "abc" on three molecules: Int, then Double, then still
                                    // Double, and "abc" is later written as an invalid double.
                                    SbdfColumnMetadata column = columns.ContainsKey(rdkitProp) ? columns[rdkitProp] : null;
                                    if (decimalRegex.IsMatch(propValue))
                                    {
                                        if (column == null)
                                        {
                                            column = new SbdfColumnMetadata(rdkitProp, SbdfValueType.Double);
                                            columns.Add(rdkitProp, column);
                                        }
                                        // A column made Int or String by an earlier molecule is
                                        // replaced by a new Double column under the same key.
                                        if (!column.DataType.Equals(SbdfValueType.Double))
                                        {
                                            column = new SbdfColumnMetadata(rdkitProp, SbdfValueType.Double);
                                            columns[rdkitProp] = column;
                                        }
                                    }
                                    else if (integerRegex.IsMatch(propValue))
                                    {
                                        if (column == null)
                                        {
                                            column = new SbdfColumnMetadata(rdkitProp, SbdfValueType.Int);
                                            columns.Add(rdkitProp, column);
                                        }
                                        // Only a column of a non-numeric type, such as String, is
                                        // switched to Int here; Float, Double, Decimal and Int
                                        // columns stay as they are.
                                        if (!column.DataType.Equals(SbdfValueType.Float)
                                            && !column.DataType.Equals(SbdfValueType.Double)
                                            && !column.DataType.Equals(SbdfValueType.Decimal)
                                            && !column.DataType.Equals(SbdfValueType.Int)
                                            )
                                        {
                                            column = new SbdfColumnMetadata(rdkitProp, SbdfValueType.Int);
                                            columns[rdkitProp] = column;
                                        }

                                    }
                                    else
                                    {
                                        // Text keeps whatever column already exists, so a numeric
                                        // column is never turned back into String.
                                        column = (column != null) ? column : new SbdfColumnMetadata(rdkitProp, SbdfValueType.String);
                                        columns[rdkitProp] = column;
                                    }
                                }
                            }
                            // Row-building time per molecule in milliseconds, indexed like the
                            // molecules list so that parallel iterations never share a slot.
                            long[] timesForGeneratingColumns = new long[molecules.Count];
                            int moleculesWritten = 0;
                            int stepWritten = 0;
                            // Progress interval is a tenth of the count, clamped to 1..10: 5
                            // molecules give 1, 50 give 5 and 1000 give 10, so large inputs report
                            // every ten molecules.
                            int step = Math.Min(10, Math.Max(1, molecules.Count / 10));
                            // Rows are stored at the molecule's index, so the output rows keep the
                            // input order even though they are built in parallel.
                            var orderedRows = new Dictionary<string, string>[molecules.Count];
                            Logger.Debug(message);
                            
                            // Uses half the logical processors, at least one: 8 gives 4, and 1
                            // gives floor(0.5) = 0, which is raised to 1.
                            int maxDegreeOfParallelism = (int)Math.Max(Math.Floor(Environment.ProcessorCount * 0.5), 1);
                            var rowGeneratingOptions = new ParallelOptions() { MaxDegreeOfParallelism = maxDegreeOfParallelism };
                            // Each iteration only reads the shared columns dictionary and
                            // generator list and writes its own array slot. A generator's
                            // GetColumnValueForMolecule therefore runs concurrently on different
                            // molecules and must tolerate that.
                            Parallel.ForEach(molecules, rowGeneratingOptions, (molecule, state, index) =>
                             {
                                 var row = new Dictionary<string, string>();
                                 orderedRows[index] = row;
                                 Stopwatch timer = Stopwatch.StartNew();
                                 Logger.Debug($"Extracting Data columns");
                                 // Every column gets an entry in every row, so the write loop
                                 // finds a value for each column key.
                                 foreach (var column in columns)
                                 {
                                     // A column whose origin-type property holds the full type
                                     // name of one of this run's generators is filled by that
                                     // generator instead of from molecule properties.
                                     if (column.Value.TryGetProperty(SbdfMoleculesColumnGeneratorBase.StructureColumnOriginTypeColumnPropertyName, out var prop) && prop.Value != null)
                                     {
                                         var val = prop.Value;
                                         if (val is string columnGeneratorTypeName && !string.IsNullOrWhiteSpace(columnGeneratorTypeName) && columnGenerators.Any(cg => cg.GetType().FullName == columnGeneratorTypeName))
                                         {
                                             var columnGenerator = columnGenerators.FirstOrDefault(cg => cg.GetType().FullName == columnGeneratorTypeName);
                                             row.Add(column.Key, columnGenerator != null ? columnGenerator.GetColumnValueForMolecule(molecule) : SbdfMoleculesColumnGeneratorBase.GetDefaultValue());
                                             
                                             continue;
                                         }
                                     }
                                     // A missing property becomes an empty string, which the write
                                     // pass turns into the invalid value for Double, Int and
                                     // String columns.
                                     if (molecule.hasProp(column.Key))
                                     {
                                         var value = molecule.getProp(column.Key);
                                         row.Add(column.Key, value);
                                     }
                                     else
                                     {
                                         row.Add(column.Key, string.Empty);
                                     }
                                 }
                                 // Interlocked keeps the counters exact across threads; Done in
                                 // the progress event is the number of rows built so far.
                                 Interlocked.Increment(ref moleculesWritten);
                                 Interlocked.Increment(ref stepWritten);
                                 if (stepWritten >= step)
                                 {
                                     RaiseOnProgressEvent(new Common.ProgressEventArg()
                                     {
                                         StepLabel = "Write Molecules to output",
                                         Done = moleculesWritten,
                                         Total = molecules.Count
                                     });
                                     stepWritten = 0;
                                 }
                                 timer.Stop();
                                 timesForGeneratingColumns[index] = timer.ElapsedMilliseconds;
                             });
                            // Reports the remainder left after the last full step; for example, 25
                            // molecules with a step of 2 leave 1.
                            if(stepWritten > 0)
                            {
                                RaiseOnProgressEvent(new Common.ProgressEventArg()
                                {
                                    StepLabel = "Write Molecules to output",
                                    Done = moleculesWritten,
                                    Total = molecules.Count
                                });
                            }
                            // Rows now follow the input order of the molecules.
                            rowValues = orderedRows.ToList();
                            if (timesForGeneratingColumns.Any())
                            {
                                // Timings are stored in milliseconds and divided by 1000 to show
                                // seconds.
                                message = $"Time to generate all columns : avg : {timesForGeneratingColumns.Average() / 1000} s | max : {timesForGeneratingColumns.Max() / 1000d} s | min : {timesForGeneratingColumns.Min() / 1000d} s";
                                Logger.Debug(message);
                                Notifier.NotifyInfo(message);
                            }
                            message = $"[STEP] Writing Metadata to SBDF";
                            Logger.Debug(message);
                            Notifier.NotifyInfo(message);
                            // Metadata columns are added in the dictionary's enumeration order,
                            // which is the same order the write loop uses for each row's values.
                            foreach (var column in columns)
                            {
                                tableMetadataBuilder.AddColumn(column.Value);
                            }
                            // Adding metadata to the table to mark it as originating from LiveDesign
                            tableMetadataBuilder.AddProperty(new SbdfMetadataProperty("OriginatedFromLiveDesign", SbdfValueType.Bool, true));
                            // Build fixes the metadata; it is written right after the header, and
                            // the table writer is created over this same metadata.
                            metadata = tableMetadataBuilder.Build();

                            metadata.Write(w);

                            // Values must go to AddValue row by row, one per column in metadata
                            // order.
                            writer = new SbdfTableWriter(w, metadata);
                            try
                            {
                                message = "[STEP] Writing data to SBDF";
                                Logger.Debug(message);
                                Notifier.NotifyInfo(message);
                                // Failures on single values are collected and reported once after
                                // all rows, so one bad value does not stop the remaining rows.
                                var errorList = new List<string>();
                                foreach (var valuesForRow in rowValues)
                                {
                                    foreach (var columnEntry in columns)
                                    {
                                        object outputValue = null;
                                        // Every row has every key, so this is normally the stored
                                        // string; the null branch only covers a row that lacks the
                                        // key.
                                        var value = valuesForRow.ContainsKey(columnEntry.Key) ? valuesForRow[columnEntry.Key] : null;
                                        var column = columnEntry.Value;
                                        // Double columns accept either '.' or ',' as the decimal
                                        // mark, whatever the machine culture.
                                        if (column.DataType.Equals(SbdfValueType.Double))
                                        {
                                            // Captures a run of '-' as the sign, the integer
                                            // digits, and optional fraction digits after '.' or
                                            // ','.
                                            var decRegex = new Regex("^(?<sign>-*)(?<first>[0-9]+)([\\.,]+(?<second>[0-9]+))*$");
                                            var match = decRegex.Match(value);
                                            if (match.Success)
                                            {
                                                // Rebuilds the number with the current culture's
                                                // separator; for example, "12.5" on a culture using
                                                // ',' becomes "12,5" and parses to 12.5 with that
                                                // same culture.
                                                if (double.TryParse($"{match.Groups["sign"]}{match.Groups["first"]}{CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator}{match.Groups["second"]}", out double doubleVal))
                                                {
                                                    outputValue = doubleVal;
                                                }
                                                else
                                                {
                                                    outputValue = SbdfValueType.Double.InvalidValue;
                                                    Logger.Warn($"A wrong conversion for a value has been tried for column {column.Name}");
                                                }
                                            }
                                            else
                                            {
                                                // Values outside the pattern, such as "1e5" or an
                                                // empty string, fall back to a plain
                                                // culture-dependent parse; empty text fails and
                                                // becomes the invalid value.
                                                if (double.TryParse(value, out double doubleVal))
                                                {
                                                    outputValue = doubleVal;
                                                }
                                                else
                                                {
                                                    outputValue = SbdfValueType.Double.InvalidValue;
                                                    Logger.Warn($"A wrong conversion for a value has been tried for column {column.Name}");
                                                }
                                            }
                                            outputValue = outputValue != null ? outputValue : SbdfValueType.Double.InvalidValue;
                                        }
                                        else if (column.DataType.Equals(SbdfValueType.Int))
                                        {
                                            // Numbers outside the Int32 range, such as
                                            // "3000000000", fail to parse and are written as the
                                            // invalid Int value.
                                            if (int.TryParse(value, out int intVal))
                                            {
                                                outputValue = intVal;
                                            }
                                            else
                                            {
                                                outputValue = SbdfValueType.Int.InvalidValue;
                                                Logger.Warn($"A wrong conversion for a value has been tried for column {column.Name}");
                                            }
                                        }
                                        else if (column.DataType.Equals(SbdfValueType.Binary))
                                        {
                                            try
                                            {
                                                // The column's ContentType property picks the
                                                // decoding: image content is held as base64 text and
                                                // decoded, and anything else is stored as UTF-8
                                                // bytes. Malformed base64 throws and lands in the
                                                // catch.
                                                var contentType = column.GetProperty<string>("ContentType").ToLower();
                                                if (contentType.Contains("image"))
                                                {
                                                    outputValue = Convert.FromBase64String(value);
                                                }
                                                else
                                                {
                                                    outputValue = Encoding.UTF8.GetBytes(value);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                outputValue = SbdfValueType.Binary.InvalidValue;
                                                Logger.Warn($"A wrong conversion for a value has been tried for column {column.Name}");
                                            }
                                        }
                                        else if (column.DataType.Equals(SbdfValueType.String))
                                        {
                                            try
                                            {
                                                // Empty text is written as the String invalid value
                                                // rather than as an empty string.
                                                outputValue = !string.IsNullOrEmpty(value) ? value : SbdfValueType.String.InvalidValue;
                                            }
                                            catch (Exception)
                                            {
                                                outputValue = SbdfValueType.String.InvalidValue;
                                                Logger.Warn($"A wrong conversion for a value has been tried for column {column.Name}");
                                            }

                                        }
                                        else
                                        {
                                            // Other types, such as Float, Decimal or Bool, get the
                                            // raw string; if AddValue rejects it, the error is
                                            // recorded below.
                                            outputValue = value;
                                        }


                                        try
                                        {
                                            writer.AddValue(outputValue);
                                        }
                                        catch(Exception exception)
                                        {
                                            // IndexOf searches rowValues for this row, so the
                                            // reported number is the row's position in input
                                            // order.
                                            errorList.Add($"Error while setting value for {column.Name} with type {column.DataType} and for row {rowValues.IndexOf(valuesForRow)}"
                                                + $" new value : {outputValue} with type {outputValue.GetType()}\n{exception}");
                                        }
                                    }
                                }
                                if (errorList.Any())
                                {
                                    // Value errors are reported but not thrown, so the method
                                    // still finishes normally.
                                    Notifier.NotifyError(string.Join("\n", errorList));
                                }
                                message = $"Finish writing data to SBDF";
                                Logger.Debug(message);
                            }
                            catch (Exception e)
                            {
                                // Failures while writing values are reported but not rethrown,
                                // unlike the outer catch, so the caller sees no exception and the
                                // file may be partial.
                                message = $"Error while generating SBDF export file";
                                Logger.Error(message, e);
                                Notifier.NotifyError(message, e);
                            }
                            finally
                            {
                                // Disposal of the table writer runs even after a failure; the
                                // BinaryWriter and file stream close afterwards through their
                                // using blocks.
                                writer?.Dispose();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures outside the value loop, such as deleting or opening the file,
                    // building metadata or building rows, are reported and rethrown.
                    message = $"An error occured during creation of {args.SbdfFilePath}";
                    Logger.Error(message, e);
                    Notifier.NotifyError(message, e);
                    throw;
                }
            }
            else
            {
                // ex holds the last failed validation check and is thrown after being reported.
                message = $"Output args is invalid. No Molecules written";
                Logger.Error(message, ex);
                Notifier.NotifyError(message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// That methods allows to use write directly with a json string containing all arguments
        /// </summary>
        /// <param name="molecules"></param>
        /// <param name="argumentsJsonStringified"></param>
        /// <returns></returns>
        public override async Task WriteMolecules(List<ROMol>? molecules, string argumentsJsonStringified)
        {
            // Convenience overload that deserializes the JSON into SbdfWriterOutputArg and
            // delegates to the typed overload.
            if (string.IsNullOrWhiteSpace(argumentsJsonStringified))
            {
                throw new ArgumentNullException($"{nameof(argumentsJsonStringified)} must not be empty and a {nameof(SbdfWriterOutputArg)} serialized");
            }
            var outputArgs = GetOutputArgs(argumentsJsonStringified);
            // DeserializeObject returns null for a JSON null literal, while malformed JSON throws
            // from Newtonsoft instead.
            if (outputArgs == null)
            {
                throw new ArgumentException($"Argument file for reader {argumentsJsonStringified} is not a valid {nameof(SbdfWriterOutputArg)}. Please correct.");
            }
            await WriteMolecules(molecules, outputArgs);
        }
        /// <summary>
        /// Virtual, so a subclass can supply the arguments another way.
        /// </summary>
        protected virtual SbdfWriterOutputArg GetOutputArgs(string argumentsJsonStringified)
        {
            return JsonConvert.DeserializeObject<SbdfWriterOutputArg>(argumentsJsonStringified);
        }

        /// <summary>
        /// Builds generators in a fixed order (MolFile, InChi, PNG, Smiles) for the enabled flags;
        /// with no flag set the list is empty and only property columns are written.
        /// </summary>
        protected virtual List<ISbdfMoleculesColumnGenerator> GetColumnsGenerator(SbdfWriterOutputArg outputOutputArgs)
        {
            var columnGenerators = new List<ISbdfMoleculesColumnGenerator>();
            if (outputOutputArgs.GenerateMolFile)
            {
                AddColumnGenerator("MolFile", columnGenerators);
            }
            if (outputOutputArgs.GenerateInChi)
            {
                AddColumnGenerator("InChi", columnGenerators);
            }
            if (outputOutputArgs.GeneratePng)
            {
                AddColumnGenerator("PNG", columnGenerators);
            }
            if(outputOutputArgs.GenerateSmiles)
            {
                AddColumnGenerator("Smiles", columnGenerators);
            }
            return columnGenerators;
        }
        /// <summary>
        /// Creates the generator by label through the factory (the label matches the name a
        /// generator exports under, such as "InChi"), gives it this writer's Notifier and appends
        /// it to the list.
        /// </summary>
        protected ISbdfMoleculesColumnGenerator AddColumnGenerator(string columnGeneratorLabel, List<ISbdfMoleculesColumnGenerator> generators)
        {
            var columnGenerator = Factory.Instance.CreateColumnGenerator(columnGeneratorLabel);
            columnGenerator.Notifier = Notifier;
            generators.Add(columnGenerator);
            return columnGenerator;
        }

        /// <summary>
        /// Writes a default argument file with WriterType "SBDF", an empty path and all flags
        /// false; that file fails TryValidate until a path is filled in.
        /// </summary>
        public override void CreateArgFile()
        {
            if (File.Exists(DefaultArgFile))
            {
                File.Delete(DefaultArgFile);
            }
            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new SbdfWriterOutputArg(), Newtonsoft.Json.Formatting.Indented));
        }
    }
}
