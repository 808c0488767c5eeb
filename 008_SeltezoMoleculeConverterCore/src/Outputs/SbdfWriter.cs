/*
 * Writes a list of ROMol molecules as a Spotfire SBDF table, either to the file path named in the
 * output arguments or to a stream the caller supplies, and MEF exports it as an IMoleculesWriter
 * with a new instance per import. Every entry point checks its arguments and then hands over to
 * WriteMoleculesToStream, which collects structure columns from the generators the argument flags
 * turn on, plus data columns whose types are guessed from a sample of molecule properties. Rows
 * are built in parallel, and any I/O-bound generators run in a second, throttled phase. The table
 * metadata is then written, followed by every row, with each raw string converted by
 * GetValueForColumn. Conversion failures become the column's invalid value and are reported
 * together at the end. Virtual hooks let derived writers change property naming, excluded columns,
 * argument parsing and generator selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Utils;
using Seltezo.MoleculeConverter.Core.Factories;
using Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators;
using GraphMolWrap;
using JetBrains.Annotations;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.MoleculeConverter.Core.Outputs
{
    /// <summary>
    ///     Writer for standard SBDF
    /// </summary>
    [Export(typeof(IMoleculesWriter))]
    [Export("SBDF", typeof(IMoleculesWriter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SbdfWriter : MoleculesWriter
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SbdfWriter));

        /// <summary>
        ///     The regex used to parse values of type double
        /// </summary>
        private static readonly Regex DoubleValueRegex =
            new Regex(@"(?<sign>-{0,1})(?<first>[0-9 ]+)([\.,]+(?<second>[0-9 ]+))*", RegexOptions.Compiled);

        /// <summary>
        /// Matches a whole value made of optional leading minus signs, digits, one or more '.' or
        /// ',' separators, then digits, so "3.14" and "-3,14" match but "3." and "1e5" do not;
        /// GetMoleculesColumns uses it to pick the Double type.
        /// </summary>
        private static readonly Regex RealNumberRegex = new Regex(@"^-*[0-9]+[\.,]+[0-9]+$", RegexOptions.Compiled);
        /// <summary>
        /// Matches a whole value made only of optional leading minus signs and digits, such as "42"
        /// or "-7"; it is checked only after RealNumberRegex fails, so it decides the Int type.
        /// </summary>
        private static readonly Regex IntegerRegex = new Regex(@"^-*[0-9]+$", RegexOptions.Compiled);

        /// <summary>
        ///     Maximum number of concurrent column-generation operators (due to SSL stuff).
        /// </summary>
        private const int MaxIOConcurrency = 10;
        /// <summary>
        /// With TypeSampleRatio, sets how many leading molecules GetMoleculesColumns inspects to
        /// infer column types: at least this many, or the ratio of the total if that is larger,
        /// capped at the molecule count.
        /// </summary>
        private const int MinTypeSampleSize = 20;
        private const double TypeSampleRatio = 0.05;

        /// <inheritdoc />
        public override async Task WriteMolecules(List<ROMol> molecules, IWriterOutputArg output)
        {
            // Only SbdfWriterOutputArg (or a derived type) carries the file path and column flags
            // this writer needs, so any other argument type is logged and rejected before any work
            // starts.
            if (!(output is SbdfWriterOutputArg outputArgs))
            {
                var ex = new ArgumentException("Output is not of type " + nameof(SbdfWriterOutputArg));
                Logger.Error("Argument for writer is not of good type", ex);
                throw ex;
            }

            var message = $"Start writing {molecules.Count} molecules in SBDF file";
            Logger.Debug(message);
            Notifier.NotifyInfo(message);

            // Validation runs before the file is touched, so an invalid argument set leaves any
            // existing output file in place.
            if (outputArgs.TryValidate(out Exception validationError))
            {
                try
                {
                    // The old file is deleted first because File.OpenWrite does not truncate;
                    // without this, a shorter new SBDF would keep trailing bytes from the previous
                    // file.
                    if (File.Exists(outputArgs.SbdfFilePath))
                    {
                        File.Delete(outputArgs.SbdfFilePath);
                    }

                    // The file stream is owned and closed here; WriteMoleculesToStream leaves it
                    // open, because its BinaryWriter is created with leaveOpen.
                    using (var sbdfFile = File.OpenWrite(outputArgs.SbdfFilePath))
                    {
                        await WriteMoleculesToStream(molecules, outputArgs, sbdfFile);
                    }
                }
                catch (Exception e)
                {
                    message = "An error occured during creation of " + outputArgs.SbdfFilePath;
                    Logger.Error(message, e);
                    Notifier.NotifyError(message, e);
                    // The error is logged and sent to the notifier, then rethrown unchanged, so
                    // callers still see the original exception and stack.
                    throw;
                }
            }
            else
            {
                message = "Output args is invalid. No Molecules written";
                Logger.Error(message, validationError);
                Notifier.NotifyError(message, validationError);
                // The exception returned by TryValidate is thrown as is, after being logged and
                // reported.
                throw validationError;
            }
        }

        /// <inheritdoc />
        public override async Task WriteMolecules(List<ROMol>           molecules,
                                                  IWriterOutputArg      output,
                                                  [NotNull] Stream      destination)
        {
            // Unlike the file overload, this one skips TryValidate and writes into a stream the
            // caller owns and must close.
            if (destination == null) throw new ArgumentNullException(nameof(destination));

            if (!(output is SbdfWriterOutputArg outputArgs))
            {
                var ex = new ArgumentException("Output is not of type " + nameof(SbdfWriterOutputArg));
                Logger.Error("Argument for writer is not of good type", ex);
                throw ex;
            }

            // The WriterType recorded in the arguments has to match the argument class:
            // "LiveDesign" for LiveDesignSbdfWriterOutputArg, and "SBDF" otherwise; a mismatch
            // throws before anything is written.
            var expectedWriter = outputArgs is LiveDesignSbdfWriterOutputArg ? "LiveDesign" : "SBDF";
            if (outputArgs.WriterType != expectedWriter)
                throw new WrongWriterTypeException(expectedWriter);

            var message = $"Start writing {molecules.Count} molecules to an in-memory SBDF stream";
            Logger.Debug(message);
            Notifier.NotifyInfo(message);

            try
            {
                // Nothing is written to the destination before this call, so a failure in the
                // checks above leaves the stream untouched.
                await WriteMoleculesToStream(molecules, outputArgs, destination);
            }
            catch (Exception e)
            {
                message = "An error occured during in-memory SBDF write";
                Logger.Error(message, e);
                Notifier.NotifyError(message, e);
                throw;
            }
        }

        /// <summary>
        /// Runs the whole write in a fixed order: file header, column discovery, row building,
        /// table metadata, then row data. The metadata must be built only after every column and
        /// type is known, because SbdfTableWriter expects values in the column order fixed by the
        /// metadata.
        /// </summary>
        private async Task WriteMoleculesToStream(List<ROMol>                                      molecules,
                                                  SbdfWriterOutputArg                              outputArgs,
                                                  Stream                                           destination)
        {
            // The UTF-8 encoder emits no byte-order mark and throws on invalid characters instead
            // of silently replacing them; leaveOpen keeps the caller's stream usable after the
            // writer is disposed.
            using (var binaryWriter = new BinaryWriter(destination, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true), leaveOpen: true))
            {
                var message = "Building structure and metadata of SBDF";
                Logger.Debug(message);
                Notifier.NotifyInfo(message);

                // Setup SBDF file metadata
                SbdfFileHeader.WriteCurrentVersion(binaryWriter);
                // Columns and table properties are collected here and turned into the table
                // metadata only after all rows have been built.
                var tableBuilder = new SbdfTableMetadataBuilder();
                // Records the file name of the assembly that defines the runtime type, so a
                // derived writer's assembly name is recorded instead of this one's.
                tableBuilder.AddProperty("GeneratedBy", Path.GetFileName(GetType().Assembly.Location));

                SbdfTableWriter                            writer         = null;
                SbdfTableMetadata                          table          = null;
                var                                        columns        = new Dictionary<string, SbdfColumnMetadata>();

                message = "Getting structure column generators";
                Logger.Debug(message);
                Notifier.NotifyInfo(message);

                // The generators come from the GenerateMolFile, GenerateInChi, GeneratePng and
                // GenerateSmiles flags, in that order, unless a derived writer overrides the
                // selection.
                var columnGenerators = GetColumnsGenerator(outputArgs);

                message = "Generate structure columns from column generators";
                Logger.Debug(message);
                Notifier.NotifyInfo(message);

                // Each generator creates its column metadata up front; Dictionary.Add throws if
                // two generators produce the same column name.
                foreach (var basicColumnGenerator in columnGenerators)
                {
                    var column = basicColumnGenerator.CreateColumn();
                    columns.Add(column.Name, column);
                }

                message = "Filling columns excluded collection if needed";
                // Runs before column discovery because GetMoleculesColumns skips every property
                // listed in ColumnsExcluded.
                await FillColumnsExcluded(outputArgs);

                message = "Reading molecules values to create all other columns with the righ type";
                Logger.Debug(message);
                Notifier.NotifyInfo(message);

                // Returns a new dictionary that holds the generator columns plus one column per
                // non-excluded property found in the sampled molecules.
                columns = GetMoleculesColumns(outputArgs, molecules, columns);

                // --- Dispatch generators into CPU-bound and I/O-bound ---
                var generatorByOrigin = new Dictionary<string, ISbdfMoleculesColumnGenerator>();
                // Generators are keyed by their type's full name, which is what the origin
                // property on a generator column is compared with below; two generators of the
                // same type would share one key, and the later one wins.
                foreach (var gen in columnGenerators)
                    generatorByOrigin[gen.GetType().FullName] = gen;

                // colGens pairs each generator column name with the generator that fills it;
                // dataColumnsList holds columns filled from molecule properties.
                var colGens = new List<(string Key, ISbdfMoleculesColumnGenerator Gen)>();
                var dataColumnsList = new List<KeyValuePair<string, SbdfColumnMetadata>>();

                // Each column goes to exactly one of the two lists, so every column of a row is
                // filled either by a generator or by a property lookup.
                foreach (var col in columns)
                {
                    // Generator columns have the StructureColumnOriginType property set
                    // by CreateColumn(); ordinary data columns do not.
                    if (col.Value.TryGetProperty(
                            SbdfMoleculesColumnGeneratorBase.StructureColumnOriginTypeColumnPropertyName,
                            out var originProp)
                        && originProp.Value is string originKey
                        && !string.IsNullOrWhiteSpace(originKey)
                        && generatorByOrigin.ContainsKey(originKey))
                    {
                        // This column came from a generator – move it to colGens
                        colGens.Add((col.Key, generatorByOrigin[originKey]));
                    }
                    else
                    {
                        // This also covers a column whose origin property names a generator type
                        // that was not selected in this run; such a column is read from molecule
                        // properties.
                        dataColumnsList.Add(col);
                    }
                }

                // IsIOBound decides the phase: CPU-bound generators run inside the parallel row
                // loop, while I/O-bound ones wait for the throttled second phase.
                var cpuGeneratorColumns = colGens.Where(g => !g.Gen.IsIOBound).ToList();
                var ioGeneratorColumns  = colGens.Where(g =>  g.Gen.IsIOBound).ToList();

                // Holds each molecule's CPU-phase time in milliseconds, by molecule index, for the
                // summary logged after all rows are built.
                var timesForGeneratingColumns = new long[molecules.Count];

                int moleculesWritten = 0;
                int stepWritten      = 0;
                // Progress is reported every step molecules, with step between 1 and
                // MaxIOConcurrency: 57 molecules give 57 / 10 = 5, 1000 give min(10, 100) = 10,
                // and 5 give max(1, 0) = 1.
                var step             = Math.Min(MaxIOConcurrency, Math.Max(1, molecules.Count / MaxIOConcurrency));
                // Array avoids a shared-collection race condition under Parallel.ForEach,
                // and the positional index drives the written order – no list sorting needed.
                var orderedRows       = new Dictionary<string, string>[molecules.Count];

                // When ALL generators are CPU-bound, the whole CPU phase is embarrassingly
                // parallel (each molecule row is independent) and we can go directly to Phase 3.
                // When at least one generator is IO-bound we keep the two-phase design:
                //   Phase 1 – CPU generators in parallel
                //   Phase 2 – IO generators with SemaphoreSlim(MaxIOConcurrency)
                // This prevents a large number of TCP connections being absorbed by the
                // pending-connection backlog of the server making subsequent connections
                // to be reset!
                var hasIOPhase = ioGeneratorColumns.Any();
                Logger.Debug(message);
                
                // Uses three quarters of the logical processors, rounded down, and at least one: 8
                // processors give 6 workers, and 1 processor gives floor(0.75) = 0, which is
                // raised to 1.
                var searchDegree = (int) Math.Max(Math.Floor(Environment.ProcessorCount * 0.75), 1);
                // The overload with a loop index is used so each row can be stored at its
                // molecule's position, which keeps the output rows in input order whatever order
                // the workers finish in.
                Parallel.ForEach(
                    molecules,
                    new ParallelOptions { MaxDegreeOfParallelism = searchDegree },
                    (ROMol molecule, ParallelLoopState state, long index) =>
                    {
                        // Each worker builds its own dictionary, so filling a row needs no
                        // locking.
                        var row  = new Dictionary<string, string>();

                        var perfRowWatch = Stopwatch.StartNew();
                        Logger.Debug($"Extracting Data columns");
                        // CPU-bound generator columns
                        foreach (var (key, gen) in cpuGeneratorColumns)
                            row.Add(key, gen.GetColumnValueForMolecule(molecule));

                        // Data columns.
                        foreach (var column in dataColumnsList)
                        {
                            // When the input came from an SDF file, the column key is sanitized
                            // before lookup, so the property name may differ from the column name.
                            var propName = GetMoleculePropertyName(column, outputArgs);
                            // A missing property becomes an empty string. For Int, Double, Bool
                            // and date columns this later parses as invalid and adds a row
                            // notification; for String columns it quietly becomes the invalid
                            // value.
                            if (molecule.hasProp(propName))
                                row.Add(column.Key, molecule.getProp(propName));
                            else
                                row.Add(column.Key, string.Empty);
                        }

                        // Store row at its original index (no shared-list lock needed).
                        orderedRows[index] = row;

                        // Progress is counted here only when there is no I/O phase; otherwise each
                        // molecule is counted once, at the end of its I/O task.
                        if (!hasIOPhase)
                        {
                            Interlocked.Increment(ref moleculesWritten);
                            Interlocked.Increment(ref stepWritten);
                            if (stepWritten >= step)
                            {
                                RaiseOnProgressEvent(new ProgressEventArg()
                                {
                                    StepLabel = "Write Molecules to output",
                                    Done      = moleculesWritten,
                                    Total     = molecules.Count
                                });
                                stepWritten = 0;
                            }
                        }

                        perfRowWatch.Stop();
                        // Only the CPU phase is timed, so the summary below leaves out the time
                        // spent in I/O-bound generators.
                        timesForGeneratingColumns[index] = perfRowWatch.ElapsedMilliseconds;
                    });

                // Flush the final partial CPU-only step.
                if (!hasIOPhase && stepWritten > 0)
                {
                    // Reports the remaining molecules that did not fill a complete step, so the
                    // final progress event shows the full count.
                    RaiseOnProgressEvent(new ProgressEventArg()
                    {
                        StepLabel = "Write Molecules to output",
                        Done      = moleculesWritten,
                        Total     = molecules.Count
                    });
                }

                // I/O-bound generator columns – Phase 2
                if (hasIOPhase)
                {
                    // Raise concurrent TCP connection limit for this application domain.
                    // The default is 2 on .NET Framework and would cause connection resets.
                    ServicePointManager.DefaultConnectionLimit = MinTypeSampleSize;

                    // At most MaxIOConcurrency molecules run their I/O-bound generators at the
                    // same time, and the rest wait asynchronously on the semaphore.
                    var semaphore = new SemaphoreSlim(MaxIOConcurrency);
                    // One task per molecule, indexed like molecules, so Task.WhenAll can wait for
                    // all of them and surface their failures.
                    var ioWork = new Task[molecules.Count];

                    for (int idx = 0; idx < molecules.Count; idx++)
                    {
                        // Copying into loop-local variables gives each task its own molecule and
                        // row; capturing idx instead would let the tasks see later values of the
                        // counter.
                        var mol = molecules[idx];
                        // Each task fills the row dictionary that the CPU phase already created at
                        // the same index, and no two tasks share a row.
                        var row = orderedRows[idx];
                        ioWork[idx] = Task.Run(async () =>
                        {
                            await semaphore.WaitAsync();
                            try
                            {
                                foreach (var (key, gen) in ioGeneratorColumns)
                                {
                                    // The I/O generators for one molecule run one after another,
                                    // so the semaphore caps requests at MaxIOConcurrency times
                                    // one, not times the number of generators.
                                    var value = await gen.GetColumnValueForMoleculeAsync(mol);
                                    row[key]  = value;
                                }
                            }
                            finally
                            {
                                // Releasing in finally keeps one failing generator from
                                // permanently taking up a semaphore slot and stalling the
                                // remaining molecules.
                                semaphore.Release();
                                var count = Interlocked.Increment(ref moleculesWritten);
                                Interlocked.Increment(ref stepWritten);
                                // The count == molecules.Count check makes the last molecule
                                // always raise a progress event, even when its step is not
                                // complete.
                                if (stepWritten >= step || count == molecules.Count)
                                {
                                    RaiseOnProgressEvent(new ProgressEventArg()
                                    {
                                        StepLabel = "Write Molecules to output",
                                        Done      = count,
                                        Total     = molecules.Count
                                    });
                                    stepWritten = 0;
                                }
                            }
                        });
                    }

                    // If any generator threw, WhenAll rethrows after all tasks finish, and the
                    // error escapes to the caller before any metadata or rows are written.
                    await Task.WhenAll(ioWork);
                }

                // Turns the array into a list that still follows molecule input order; this is the
                // order in which rows are written.
                var rows = orderedRows.ToList();

                // Average, Max and Min throw on an empty sequence, so the timing summary is
                // skipped when there are no molecules.
                if (timesForGeneratingColumns.Any())
                {
                    message = $"Time to generate all columns : avg : {timesForGeneratingColumns.Average() / 1000d} s | max : {timesForGeneratingColumns.Max() / 1000d} s | min : {timesForGeneratingColumns.Min() / 1000d} s";
                    Logger.Debug(message);
                    Notifier.NotifyInfo(message);
                }

                message = "[STEP] Writing Metadata to SBDF";
                Logger.Debug(message);
                Notifier.NotifyInfo(message);

                // Each column, generator and data alike, joins the table metadata; the row loop
                // below walks the same unchanged dictionary, so values are added in the order the
                // metadata declares.
                foreach (var column in columns)
                {
                    tableBuilder.AddColumn(column.Value);
                }
                // This table property is added by this writer for every output, whichever argument
                // type was used.
                tableBuilder.AddProperty(new SbdfMetadataProperty("OriginatedFromLiveDesign", SbdfValueType.Bool, true));

                table = tableBuilder.Build();

                // The table metadata must come before any row data in the stream, and
                // SbdfTableWriter is created against this same metadata.
                table.Write(binaryWriter);

                writer = new SbdfTableWriter(binaryWriter, table);

                // Conversion problems are collected here for the whole table and reported in a
                // single notification at the end.
                var rowErrors = new List<string>();
                try
                {
                    message = "[STEP] Writing data to SBDF";
                    Logger.Debug(message);
                    Notifier.NotifyInfo(message);

                    // Rows are written in molecule order, and each row supplies exactly one value
                    // per column in metadata order.
                    for (var index = 0; index < rows.Count; index++)
                    {
                        var row = rows[index];

                        foreach (var column in columns)
                        {
                            // A column missing from the row yields null, which GetValueForColumn
                            // either turns into an invalid value or lets fail into the catch
                            // below.
                            var value = row.TryGetValue(column.Key, out string columnValue) ? columnValue : null;
                            var colMetadata = column.Value;

                            try
                            {
                                // Besides the raw value, the full row and column set are passed
                                // along, so overrides can derive one column's value from others.
                                var valueToWrite = GetValueForColumn(colMetadata, value, outputArgs, index, rowErrors, row, columns);
                                writer.AddValue(valueToWrite);
                            }
                            catch (Exception e)
                            {
                                // Writing the column's invalid value on failure keeps every row at
                                // the same column count, so one bad cell never shifts later values
                                // into the wrong columns.
                                writer.AddValue(colMetadata.DataType.InvalidValue);
                                rowErrors.Add(
                                    $"Error while setting value for {colMetadata.Name} with type {colMetadata.DataType} and for row {index}, raw value: \"{value}\" :\n{e}");
                            }
                        }
                    }

                    // Row errors do not stop the write; the table is still completed, and the
                    // errors are only logged and sent to the notifier.
                    if (rowErrors.Any())
                    {
                        var messageBuilder = new StringBuilder();
                        rowErrors.ForEach(e => { messageBuilder.AppendLine(e); });
                        Logger.Error($"Some errors occured while writing data to SBDF:\n{messageBuilder}");
                        Notifier.NotifyError(messageBuilder.ToString(), null);
                    }

                    message = "Finish writing data to SBDF";
                    Logger.Debug(message);
                }
                catch (Exception e)
                {
                    message = "Error while generating SBDF export file";
                    Logger.Error(message, e);
                    Notifier.NotifyError(message, e);
                    throw;
                }
                finally
                {
                    // The table writer is disposed whether or not writing succeeded; it may be
                    // null if an error happened before it was created.
                    writer?.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps a column key to the molecule property to read: SDF input uses the sanitized field
        /// name built with ExtraCharactersToEscape, and other input uses the key unchanged.
        /// </summary>
        protected virtual string GetMoleculePropertyName(KeyValuePair<string, SbdfColumnMetadata> column, SbdfWriterOutputArg args)
        {
            return args.FromSdf
                ? SdfFile.SanitizeFieldName(column.Key, args.ExtraCharactersToEscape)
                : column.Key;
        }

        /// <summary>
        /// Converts one raw string to the CLR value that matches the column's SBDF type. A value
        /// that cannot be converted becomes that type's invalid value, and usually a notification
        /// is added to rowErrorsNotification and logged as a warning.
        /// </summary>
        protected virtual object GetValueForColumn(
            SbdfColumnMetadata colMetadata,
            string             colValue,
            SbdfWriterOutputArg       argument,
            int                rowIndex,
            List<string>       rowErrorsNotification,
            Dictionary<string, string> row,
            Dictionary<string, SbdfColumnMetadata> columns)
        {
            // Adds the message to the shared row error list and logs it as a warning; the list is
            // only reported after all rows are written.
            void AddRowNotification(string errorNotification, Exception ex = null)
            {
                rowErrorsNotification.Add(errorNotification);
                if (ex == null)
                {
                    Logger.Warn(errorNotification);
                }
                else
                {
                    Logger.Warn(errorNotification, ex);
                }
            }

            object valueToWrite;
            var notificationOnError = $"Error occured on column {colMetadata.Name} with original value \"{colValue}\" on row with index {rowIndex}";
            // The raw value is rebuilt from the regex groups, with the current culture's decimal
            // separator, so both '.' and ',' decimals parse: "-1,5" gives sign "-", first "1" and
            // second "5", which becomes -1.5.
            if (colMetadata.DataType.Equals(SbdfValueType.Double))
            {
                // A null value makes Regex.Match throw, and the caller's catch then writes the
                // column's invalid value.
                var match = DoubleValueRegex.Match(colValue);   
                if (match.Success)
                {
                    // Since the regex is not anchored, it reads the first numeric run it finds,
                    // and any text around that run is ignored.
                    if (double.TryParse(
                            string.Format("{0}{1}{2}{3}",
                                          match.Groups["sign"],
                                          match.Groups["first"],
                                          CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator,
                                          match.Groups["second"]),
                            out var parsed))
                    {
                        valueToWrite = parsed;
                    }
                    else
                    {
                        valueToWrite = SbdfValueType.Double.InvalidValue;
                        AddRowNotification($"{notificationOnError} : Can't parse the value as a double");
                    }
                }
                else
                {
                    // Reached only when the value contains no digit or space run; double.TryParse
                    // with the current culture gets one more chance before the value is marked
                    // invalid.
                    if (double.TryParse(colValue, out var parsed))
                    {
                        valueToWrite = parsed;
                    }
                    else
                    {
                        valueToWrite = SbdfValueType.Double.InvalidValue;
                        AddRowNotification($"{notificationOnError} : Can't parse the value as a double");
                    }
                }

                valueToWrite = valueToWrite ?? SbdfValueType.Double.InvalidValue;
            }
            else if (colMetadata.DataType.Equals(SbdfValueType.Int))
            {
                // Parsed with the current culture; values out of the Int32 range, or with a
                // decimal part, fail and are written as invalid.
                if (int.TryParse(colValue, out var parsed))
                {
                    valueToWrite = parsed;
                }
                else
                {
                    valueToWrite = SbdfValueType.Int.InvalidValue;
                    AddRowNotification($"{notificationOnError} : Can't parse the value as a int");
                }
            }
            else if (colMetadata.DataType.Equals(SbdfValueType.Binary))
            {
                try
                {
                    // When the column's ContentType property mentions "image", the value is read
                    // as Base64 image data, and otherwise its UTF-8 bytes are stored; a missing
                    // property or bad Base64 falls into the catch and gives an invalid value.
                    valueToWrite = colMetadata.GetProperty<string>("ContentType").ToLower().Contains("image")
                                    ? Convert.FromBase64String(colValue)
                                    : Encoding.UTF8.GetBytes(colValue);
                }
                catch (Exception e)
                {
                    valueToWrite = SbdfValueType.Binary.InvalidValue;
                    AddRowNotification($"{notificationOnError} : Can't parse the value as a binary:\n{e}", e);
                }
            }
            else if (colMetadata.DataType.Equals(SbdfValueType.Bool))
            {
                // Only "true" or "false" parse, and null makes TryParse return false, so a missing
                // value becomes invalid with a notification.
                if (bool.TryParse(colValue?.ToLower(), out var parsed))
                {
                    valueToWrite = parsed;
                }
                else
                {
                    valueToWrite = SbdfValueType.Bool.InvalidValue;
                    AddRowNotification($"{notificationOnError} : Can't parse the value as a boolean");
                }
            }
            else if (colMetadata.DataType.Equals(SbdfValueType.Date) || colMetadata.DataType.Equals(SbdfValueType.DateTime))
            {
                // Date and DateTime columns share one path that parses with the current culture;
                // only the invalid value written on failure depends on which type it is.
                if (DateTime.TryParse(colValue, out var parsed))
                {
                    valueToWrite = parsed;
                }
                else
                {
                    valueToWrite = colMetadata.DataType.InvalidValue;
                    AddRowNotification($"{notificationOnError} : Can't parse the value as a Date or DateTime");
                }
            }
            else if (colMetadata.DataType.Equals(SbdfValueType.String))
            {
                try
                {
                    // Null or empty strings are written as the invalid String value, with no row
                    // notification.
                    valueToWrite = !string.IsNullOrEmpty(colValue) ? colValue : SbdfValueType.String.InvalidValue;
                }
                catch (Exception e)
                {
                    valueToWrite = SbdfValueType.String.InvalidValue;
                    AddRowNotification($"{notificationOnError} : Can't parse the value as a string:\n{e}", e);
                }
            }
            else
            {
                // Any other column type receives the raw string unchanged.
                valueToWrite = colValue;
            }

            return valueToWrite;
        }

        /// <summary>  
        ///     Extract all columns from molecule WITHOUT the structure columns coming from column generators!
        ///     Also fix types coming from a SDF file which are all strings
        /// </summary>
        /// <param name="molecules"></param>
        /// <returns></returns>
        protected virtual Dictionary<string, SbdfColumnMetadata> GetMoleculesColumns(
            SbdfWriterOutputArg         outputArgs,
            List<ROMol>                 molecules,
            Dictionary<string, SbdfColumnMetadata> columns)
        {
            // Working on a copy leaves the caller's generator-only dictionary unchanged.
            var cols = new Dictionary<string, SbdfColumnMetadata>(columns);
            // Sample size is min(count, max(MinTypeSampleSize, count × TypeSampleRatio)): 1000
            // molecules give 50, 100 give max(20, 5) = 20, and 10 give 10. A property that appears
            // only after the sample gets no column and is not written.
            var moleculesToConsider = Math.Min(molecules.Count, Math.Max(MinTypeSampleSize, (int)(molecules.Count * TypeSampleRatio)));

            // Using "moleculesToConsider" to determine types may be inaccurate, the schema say
            // that a property may have a null value, maybe using a "for" loop going through the
            // entire collection is needed if that is the case
            for (var index = 0; index < moleculesToConsider; index++)
            {
                var        molecule = molecules[index];
                // The second argument passes WithComputedProperties through, so the arguments
                // decide whether computed properties become columns as well.
                foreach (var propertyName in molecule.getPropList(false, outputArgs.WithComputedProperties))
                {
                    if (!outputArgs.ColumnsExcluded.Contains(propertyName))
                    {
                        var propertyValue = molecule.getProp(propertyName);

                        // A null colMetadata means the property has not been seen yet in the
                        // sample and no generator column has that name.
                        if (!cols.TryGetValue(propertyName, out SbdfColumnMetadata colMetadata))
                        {
                            colMetadata = null;
                        }

                        // A real-looking value always makes the column Double, whatever type
                        // earlier samples gave it.
                        if (RealNumberRegex.IsMatch(propertyValue)) // impossible to see real number in a spotfire int column even if this is a number
                                                                    // while the number of digits is >= 6 we might consider casting it to int anyway...
                        {
                            if (colMetadata == null)
                            {
                                colMetadata = new SbdfColumnMetadata(propertyName, SbdfValueType.Double);
                                cols.Add(propertyName, colMetadata);
                            }

                            // Replaces an existing column of another type, such as Int after "5"
                            // and then "5.5", with a Double column under the same key.
                            if (!colMetadata.DataType.Equals(SbdfValueType.Double)) // if a value that is a real number is casted to a integer spotfire column type
                                                                                    // update the column metadata to a column with double type
                            {
                                colMetadata = new SbdfColumnMetadata(propertyName, SbdfValueType.Double);
                                cols[propertyName] = colMetadata;
                            }
                        }
                        else if (IntegerRegex.IsMatch(propertyValue))
                        {
                            // An integer-looking value creates an Int column, and an earlier
                            // Double or Int type is kept, so "5.5" then "5" stays Double.
                            if (colMetadata == null)
                            {
                                colMetadata = new SbdfColumnMetadata(propertyName, SbdfValueType.Int);
                                cols.Add(propertyName, colMetadata);
                            }

                            // A column already typed as something other than Double or Int, such
                            // as String from an earlier non-numeric sample, is switched to Int
                            // when an integer-looking value appears.
                            if (!colMetadata.DataType.Equals(SbdfValueType.Double) && !colMetadata.DataType.Equals(SbdfValueType.Int))
                            {
                                colMetadata = new SbdfColumnMetadata(propertyName, SbdfValueType.Int);
                                cols[propertyName] = colMetadata;
                            }
                        }
                        else
                        {
                            // Non-numeric values set String only for a column not yet seen; an
                            // existing numeric type is left as it is.
                            if (colMetadata == null)
                            {
                                colMetadata = new SbdfColumnMetadata(propertyName, SbdfValueType.String);
                                cols[propertyName] = colMetadata;
                            }
                        }
                    }
                }
            }

            return cols;
        }

        /// <summary>
        /// A hook for derived writers to fill outputArgs.ColumnsExcluded before column discovery;
        /// by default it excludes nothing and completes at once.
        /// </summary>
        protected virtual Task FillColumnsExcluded(SbdfWriterOutputArg outputArgs)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        ///     Define a JSON string that could be given as 2nd arg to the process <see cref="WriteMolecules(List{ROMol}, IWriterOutputArg)" />
        ///     method
        /// </summary>
        /// <example>
        ///     {
        ///     "SbdfFilePath":"testData\QC3_1081-1082-1074-907-1071_14_05_2018.sbdf",
        ///     "ColumnsToBreak":[],
        ///     "ColumnsPrefix":[],
        ///     "ColumnsSuffix":[],
        ///     "AdditionalClasses":[]
        ///     }
        /// </example>
        /// <param name="argumentsJsonStringified">
        ///     Serialized form of a <see cref="SbdfWriterOutputArg" /> or derived type.
        /// </param>
        public override async Task WriteMolecules(List<ROMol> molecules, string argumentsJsonStringified)
        {
            // Null, empty or whitespace-only JSON is rejected before any parsing is tried.
            if (string.IsNullOrWhiteSpace(argumentsJsonStringified))
            {
                throw new ArgumentNullException($"{nameof(argumentsJsonStringified)} must" +
                                                " not be empty and a " + nameof(SbdfWriterOutputArg) + " serialized");
            }

            // Deserialization goes through the virtual GetOutputArgs, so derived writers can read
            // their own argument subclass.
            var outputArg = GetOutputArgs(argumentsJsonStringified);

            // A JSON literal null deserializes to null and is rejected here instead of failing
            // later.
            if (outputArg == null)
            {
                throw new ArgumentException($"Argument file for reader {argumentsJsonStringified}" +
                                            " is not a valid " + nameof(SbdfWriterOutputArg) + ". Please correct.");
            }

            // Delegates to the file overload, which validates the arguments and writes to
            // SbdfFilePath.
            await WriteMolecules(molecules, outputArg);
        }

        /// <summary>
        /// Newtonsoft.Json throws on malformed JSON, so only a well-formed document reaches the
        /// null check in the caller.
        /// </summary>
        protected virtual SbdfWriterOutputArg GetOutputArgs(string argumentsJsonStringified)
        {
            return JsonConvert.DeserializeObject<SbdfWriterOutputArg>(argumentsJsonStringified);
        }

        /// <summary>
        /// Flags are checked in a fixed order (MolFile, InChi, PNG, Smiles), and that is the order
        /// in which the generators are returned and their columns created.
        /// </summary>
        protected virtual List<ISbdfMoleculesColumnGenerator> GetColumnsGenerator(SbdfWriterOutputArg outputOutputArgs)
        {
            var generators = new List<ISbdfMoleculesColumnGenerator>();
            //default column to produce
            if (outputOutputArgs.GenerateMolFile)
            {
                // The label is resolved by the factory; the same label string must be known to
                // Factory.Instance.CreateColumnGenerator.
                AddColumnGenerator("MolFile", generators);                
            }

            if (outputOutputArgs.GenerateInChi)
            {
                AddColumnGenerator("InChi", generators);
            }

            if (outputOutputArgs.GeneratePng)
            {
                AddColumnGenerator("PNG", generators);
            }

            if (outputOutputArgs.GenerateSmiles)
            {
                AddColumnGenerator("Smiles", generators);
            }

            return generators;
        }

        protected ISbdfMoleculesColumnGenerator AddColumnGenerator(string columnGeneratorLabel,
                                                                    List<ISbdfMoleculesColumnGenerator> generators)
        {
            // Each call creates a new generator, which is given this writer's notifier so its
            // messages reach the same listeners; the generator is returned so overrides can
            // configure it further.
            var columnGenerator = Factory.Instance.CreateColumnGenerator(columnGeneratorLabel);
            columnGenerator.Notifier = this.Notifier;
            generators.Add(columnGenerator);

            return columnGenerator;
        }

        /// <summary>
        /// Create a file named <see cref="MoleculesWriter.DefaultArgFile"/> in the executable folder which contains the default argument serialized to JSON.
        /// </summary>
        public override void CreateArgFile()
        {
            // Any existing default argument file is removed, and replaced by the indented JSON of
            // a default-constructed SbdfWriterOutputArg.
            if (File.Exists(DefaultArgFile))
                File.Delete(DefaultArgFile);

            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new SbdfWriterOutputArg(), Formatting.Indented));
        }
    }
}
