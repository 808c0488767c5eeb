/*
 * Exports a LiveDesign report to a temporary SD file, loads its records into RDKit molecules held
 * in memory, and writes those molecules as an SBDF table file. ReadMoleculesSync has to run before
 * WriteMoleculesSync, because writing walks the shared _molecules list that reading fills. Writing
 * makes two passes. The first builds the column list from the column generators plus one column
 * per molecule property, with its type inferred from the property text. The second fills rows in
 * parallel on a background thread while the calling thread reports progress, then converts each
 * cell to its column type and streams it out. Failures in either operation are caught and returned
 * in the result object, with IsOk false and the exception text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Diagnostics;
using log4net;
using Seltezo.Framework.Path;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.LiveDesign.Client;
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;
using Seltezo.DataSource.LiveDesign.Sbdf.ColumnGenerators;

namespace Seltezo.DataSource.LiveDesign.Sbdf
{
    /// <summary>
    /// Derives from MarshalByRefObject, so an instance created in another AppDomain is used through
    /// a proxy. Calls, events and the CustomLogger then cross the domain boundary by reference.
    /// </summary>
    public class InMemoryMoleculeConverter : MarshalByRefObject, IMoleculeConverterProcess, IDisposable
    {
        /// <summary>
        /// Fallback log4net logger, used whenever no CustomLogger is set; for debug messages it is
        /// also used when the CustomLogger has debug disabled.
        /// </summary>
        internal static readonly ILog Logger = LogManager.GetLogger(typeof(InMemoryMoleculeConverter));

        private readonly LiveDesignReaderInputArgDto _input;

        private readonly LiveDesignSbdfWriterOutputArgDto _output;

        /// <summary>
        /// Filled by ReadMoleculesSync and read by WriteMoleculesSync. Nothing here clears it, so a
        /// second read appends to the molecules already held. The write pass skips any null entry.
        /// </summary>
        private readonly List<ROMol> _molecules;

        /// <summary>
        /// Handlers registered through SubscribeToProgress, kept so Dispose can remove them.
        /// Handlers passed directly to the sync methods are not stored here.
        /// </summary>
        private readonly List<EventHandler<ProgressEventArg>> _onProgressEventHandlers;

        private readonly List<EventHandler<NotificationEventArg>> _onNotificationEventHandlers;

        /// <summary>
        /// Passed through TempPathUtils.ValidateAndGetTempFolder each time a folder is needed, both
        /// for the export file and for the LiveDesign model.
        /// </summary>
        private readonly string _tempPath;

        /// <summary>
        /// Event raised to report the progress of the operation.
        /// </summary>
        public event EventHandler<ProgressEventArg> OnProgress;

        /// <summary>
        /// Event provoqué par le connecteur permettant, en y souscrivant, de répercuter un message dans Spotfire.
        /// </summary>
        public event EventHandler<NotificationEventArg> OnNotification;

        /// <summary>
        /// Gets or sets the custom logger.
        /// </summary>
        public CrossDomainLogger CustomLogger { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryMoleculeConverter"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        /// <param name="tempPath">The temp path.</param>
        public InMemoryMoleculeConverter(LiveDesignReaderInputArgDto input, LiveDesignSbdfWriterOutputArgDto output, string tempPath)
        {
            _input = input;
            _output = output;
            _molecules = new List<ROMol>();
            _onProgressEventHandlers = new List<EventHandler<ProgressEventArg>>();
            _onNotificationEventHandlers = new List<EventHandler<NotificationEventArg>>();
            _tempPath = tempPath;
        }

        /// <summary>
        /// Unsubscribes the registered event handlers and releases the custom logger.
        /// </summary>
        public void Dispose()
        {
            // Only handlers added through the Subscribe methods are removed here. Per-call
            // handlers are already removed in the finally blocks of the sync methods.
            foreach (var eventHandler in _onProgressEventHandlers)
            {
                this.OnProgress -= eventHandler;
            }

            foreach (var eventHandler in _onNotificationEventHandlers)
            {
                this.OnNotification -= eventHandler;
            }

            CustomLogger = null;
        }

        /// <summary>
        /// The asynchronous method to write the molecules in SBDF format.
        /// </summary>
        /// <param name="timeout">The timeout in ms</param>
        /// <returns>The async task corresponding to the called method.</returns>
        public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360000)
        {
            // Runs the sync method on a thread-pool thread with only the timeout, so no per-call
            // handlers are attached. Progress reaches only subscribers already registered on the
            // events.
            return await Task.Run(() => this.WriteMoleculesSync(timeout));
        }

        /// <summary>
        /// The asynchronous method to read the molecules in rdkit format.
        /// </summary>
        /// <param name="timeout">The timeout in ms</param>
        /// <returns>The async task corresponding to the called method.</returns>
        public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360000)
        {
            return await Task.Run(() => this.ReadMoleculesSync(timeout));
        }

        /// <summary>
        /// The sync method to write the molecules in SBDF format.
        /// </summary>
        /// <param name="timeout">The timeout in ms</param>
        /// <param name="notifHandler">The notification event handler</param>
        /// <param name="progressHandler">The progress event handler</param>
        public WriteMoleculesResult WriteMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notifHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            var result = new WriteMoleculesResult();

            try
            {
                // Combining a null delegate into an event leaves the event unchanged, so the
                // default null handlers are harmless. The matching removals are in the finally
                // block.
                this.OnProgress += progressHandler;
                this.OnNotification += notifHandler;
                
                // Any previous output at the same path is removed before a new file is opened for
                // the table.
                if (File.Exists(_output.SbdfFilePath))
                {
                    File.Delete(_output.SbdfFilePath);
                }

                using (var writer = new BinaryWriter(File.Open(_output.SbdfFilePath, FileMode.Create)))
                {
                    var builder = new SbdfTableMetadataBuilder();
                    SbdfTableWriter tableWriter = null;
                    SbdfTableMetadata metadata = null;
                    var columns = new List<SbdfColumnMetadata>();
                    var rows = new List<List<string>>();
                    // The generator columns come first in the list, ahead of any property column.
                    // Each generator's column metadata can carry the generator's type name as a
                    // property, and the row pass uses it to route values back to that generator.
                    var columnGenerators = ColumnGeneratorFactory.Instance.GetColumnGenerators(_output);

                    foreach (var columnGenerator in columnGenerators)
                    {
                        columns.Add(columnGenerator.CreateColumn());
                    }

                    // First pass: schema inference. For example, a property "pIC50" with value
                    // "6.5" creates a Double column, "Count" with value "3" creates an Int column,
                    // and "Name" with value "abc" creates a String column. Later molecules can
                    // change the type of a column that already exists.
                    foreach (var molecule in _molecules)
                    {
                        if (molecule == null) continue;
                        foreach (var columnName in molecule.getPropList(false, false))
                        {
                            // Matches digits, one run of '.' or ',' characters, then digits, with
                            // any number of leading '-'. "3.14" and "-2,5" match. "1,000.5" does
                            // not match, because it has two separator groups, so it falls through
                            // to the integer test and then to String.
                            var floatRegex = new Regex("^-*[0-9]+[\\.,]+[0-9]+$");
                            // One or more digits with any number of leading '-' match as an
                            // integer, e.g. "7", "12" or "-3".
                            var intRegex = new Regex("^-*[0-9]+$");

                            var propValue = molecule.getProp(columnName);
                            // Columns are looked up by exact, case-sensitive name. The same name
                            // can come from a generator column as well as from a molecule
                            // property.
                            var existingColumn = columns.FirstOrDefault(c => c.Name == columnName);

                            if (floatRegex.IsMatch(propValue))
                            {
                                //This is a float
                                if (existingColumn == null)
                                {
                                    existingColumn = new SbdfColumnMetadata(columnName, SbdfValueType.Double);
                                    columns.Add(existingColumn);
                                }

                                // Replacing the column at the same index keeps the column order
                                // stable. The row pass later relies on that order to pair each
                                // cell with its column.
                                if (!existingColumn.DataType.Equals(SbdfValueType.Double))
                                {
                                    //If we already created the column but in an other data type, we must recreate it in the good data type
                                    //We will trigger an error if we try to add a value with a wrong data type in the column
                                    int indexToInsert = columns.IndexOf(existingColumn);
                                    columns.Remove(existingColumn);
                                    existingColumn = new SbdfColumnMetadata(columnName, SbdfValueType.Double);
                                    columns.Insert(indexToInsert, existingColumn);
                                }
                            }
                            else if (intRegex.IsMatch(propValue))
                            {
                                //This is a integer
                                if (existingColumn == null)
                                {
                                    existingColumn = new SbdfColumnMetadata(columnName, SbdfValueType.Int);
                                    columns.Add(existingColumn);
                                }

                                // An integer value keeps any numeric column as it is. For example,
                                // "3" arriving after "6.5" leaves the column Double. Any other
                                // type, such as a column created as String by an earlier molecule,
                                // is replaced by Int at the same position.
                                if (!existingColumn.DataType.Equals(SbdfValueType.Float) &&
                                    !existingColumn.DataType.Equals(SbdfValueType.Double) &&
                                    !existingColumn.DataType.Equals(SbdfValueType.Decimal) &&
                                    !existingColumn.DataType.Equals(SbdfValueType.Int))
                                {
                                    int indexToInsert = columns.IndexOf(existingColumn);
                                    columns.Remove(existingColumn);
                                    existingColumn = new SbdfColumnMetadata(columnName, SbdfValueType.Int);
                                    columns.Insert(indexToInsert, existingColumn);
                                }
                            }
                            else
                            {
                                //This is a string
                                if (existingColumn == null)
                                {
                                    // A non-numeric value only creates a column. It never changes
                                    // the type of a column that already exists.
                                    existingColumn = new SbdfColumnMetadata(columnName, SbdfValueType.String);
                                    columns.Add(existingColumn);
                                }
                            }
                        }
                    }

                    // Progress is reported in batches of at least 10 processed molecules.
                    int restock = 10;
                    int step = 0;
                    int total = _molecules.Count;
                    int done = 0;
                    Stopwatch sw = Stopwatch.StartNew();
                    // Indexed by the molecule's position, so rows keep the input order even though
                    // they are filled in parallel. A null molecule leaves a null slot, and the
                    // write loop skips it.
                    var orderedRows = new List<string>[_molecules.Count];
                    Exception workerException = null;

                    // Uses half the processor count, rounded down, with a minimum of 1. For
                    // example, 8 processors give 4 and 1 processor gives 1.
                    int maxDegreeOfParallelism = (int)Math.Max(Math.Floor(Environment.ProcessorCount * 0.5), 1);
                    // Parallel.ForEach runs on a separate background thread so the calling thread
                    // is free to poll the step counter and raise progress events. Any exception,
                    // including the AggregateException from Parallel.ForEach, is stored rather
                    // than lost on the worker thread.
                    var worker = new Thread(() =>
                    {
                        try
                        {
                            Parallel.ForEach(
                                _molecules,
                                new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism },
                                (molecule, state, index) =>
                                {
                                    if (molecule != null)
                                    {
                                        var currentRow = new List<string>();
                                        orderedRows[index] = currentRow;

                                        foreach (var column in columns)
                                        {
                                            // A column whose metadata names a known generator type
                                            // gets its cell from that generator. Every other
                                            // column takes the molecule's property of the same
                                            // name, or an empty string when the molecule lacks it.
                                            if (column.TryGetProperty(BaseColumnGenerator.StructureColumnOriginTypeColumnPropertyName, out SbdfMetadataProperty value) && value.Value != null)
                                            {
                                                if (value.Value is string columnGeneratorTypeName && !string.IsNullOrWhiteSpace(columnGeneratorTypeName) && columnGenerators.Any(cg => cg.GetType().FullName == columnGeneratorTypeName))
                                                {
                                                    var targetColumnGenerator = columnGenerators.FirstOrDefault(cg => cg.GetType().FullName == columnGeneratorTypeName);
                                                    currentRow.Add(targetColumnGenerator != null ? targetColumnGenerator.GetColumnValueForMolecule(molecule) : BaseColumnGenerator.GetDefaultValue());
                                                    continue;
                                                }
                                            }

                                            if (molecule.hasProp(column.Name))
                                            {
                                                string assay = molecule.getProp(column.Name);
                                                currentRow.Add(assay);
                                            }
                                            else
                                            {
                                                currentRow.Add(string.Empty);
                                            }
                                        }
                                    }

                                    // The counter is incremented for every item, including null
                                    // molecules, and atomically, because several iterations run at
                                    // once.
                                    Interlocked.Increment(ref step);
                                });
                        }
                        catch (Exception ex)
                        {
                            workerException = ex;
                        }
                    })
                    { IsBackground = true };

                    worker.Start();

                    // The calling thread loops until the worker ends, publishing a progress event
                    // whenever at least 10 new items have finished. With 25 molecules, events are
                    // typically raised at about 10 and 20, and the final one after the loop.
                    while (worker.IsAlive)
                    {
                        if (step >= restock)
                        {
                            done += step;
                            this.RaiseProgressEvent(new ProgressEventArg { StepLabel = "Write molecule(s) step", Done = done, Total = total });
                            step = 0;
                        }
                    }

                    // The worker has ended at this point, so every slot it will fill has been
                    // filled. Null slots remain for null molecules.
                    rows = orderedRows.ToList();

                    // The stored worker exception is thrown on the calling thread, where the outer
                    // catch turns it into a failed result.
                    if (workerException != null)
                    {
                        throw workerException;
                    }

                    // If items remain that were not yet reported, a last event reports Done equal
                    // to Total.
                    if (step > 0)
                    {
                        done = total;
                        this.RaiseProgressEvent(new ProgressEventArg { StepLabel = "Write molecule(s) step", Done = done, Total = total });
                    }

                    sw.Stop();
                    // Integer division truncates, so 1999 ms is logged as 1 second.
                    this.LogDebug(string.Format("Step 1 : {0} second(s)", sw.ElapsedMilliseconds / 1000));

                    sw.Restart();

                    // The columns are added in the same order used to build each row. The columns
                    // list is not changed after inference, so cell positions still match.
                    foreach (SbdfColumnMetadata column in columns)
                    {
                        builder.AddColumn(column);
                    }

                    // A boolean table-level property marking the table's origin is added to the
                    // metadata.
                    builder.AddProperty(new SbdfMetadataProperty("OriginatedFromLiveDesign", SbdfValueType.Bool, true));

                    // The SBDF layout requires the file header, then the table metadata, then the
                    // row values through a table writer built from that same metadata.
                    SbdfFileHeader.WriteCurrentVersion(writer);
                    metadata = builder.Build();
                    metadata.Write(writer);

                    tableWriter = new SbdfTableWriter(writer, metadata);

                    try
                    {
                        foreach (var row in rows)
                        {
                            if (row == null)
                            {
                                continue;
                            }

                            int columnIndex = 0;

                            // A cell's column is found by its position in the row, which follows
                            // the position in the columns list.
                            foreach (var cellValue in row)
                            {
                                object newValue = null;
                                SbdfColumnMetadata correspondingColumn = columns[columnIndex];

                                //Convert the value to the correct datatype
                                if (correspondingColumn.DataType.Equals(SbdfValueType.Double))
                                {
                                    //Remove potential thousand separator and replace the local decimal separator by the invariant culture one before trying to parse the value.
                                    var doubleSeparatedRegex = new Regex("^(?<sign>-*)(?<first>[0-9]+)([\\.,]+(?<second>[0-9]+))*$");
                                    // For example, "-2,5" gives sign "-", first "2" and second
                                    // "5". These are rebuilt with the current culture's decimal
                                    // separator and parsed with that culture, giving -2.5.
                                    var regexDoubleMatch = doubleSeparatedRegex.Match(cellValue);

                                    if (regexDoubleMatch.Success)
                                    {
                                        double doubleValue;

                                        if (double.TryParse($"{regexDoubleMatch.Groups["sign"]}{regexDoubleMatch.Groups["first"]}{CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator}{regexDoubleMatch.Groups["second"]}", out doubleValue))
                                        {
                                            newValue = doubleValue;
                                        }
                                        else
                                        {
                                            newValue = SbdfValueType.Double.InvalidValue;
                                            this.LogError("A wrong conversion for a value has been tried for column " + correspondingColumn.Name);
                                        }
                                    }
                                    else
                                    {
                                        // Values that do not match the pattern, such as an empty
                                        // string from a missing property, are parsed as they are.
                                        // If parsing fails, the column's invalid value is stored
                                        // and an error is logged.
                                        double doubleValue;

                                        if (double.TryParse(cellValue, out doubleValue))
                                        {
                                            newValue = doubleValue;
                                        }
                                        else
                                        {
                                            newValue = SbdfValueType.Double.InvalidValue;
                                            this.LogError("A wrong conversion for a value has been tried for column " + correspondingColumn.Name);
                                        }
                                    }

                                    newValue = newValue ?? SbdfValueType.Double.InvalidValue;
                                }
                                else if (correspondingColumn.DataType.Equals(SbdfValueType.Int))
                                {
                                    int intValue;

                                    // The value is parsed with the current culture. An empty cell,
                                    // or a number outside the Int32 range, becomes the Int invalid
                                    // value and logs an error.
                                    if (int.TryParse(cellValue, out intValue))
                                    {
                                        newValue = intValue;
                                    }
                                    else
                                    {
                                        newValue = SbdfValueType.Int.InvalidValue;
                                        this.LogError("A wrong conversion for a value has been tried for column " + correspondingColumn.Name);
                                    }
                                }
                                else if (correspondingColumn.DataType.Equals(SbdfValueType.Binary))
                                {
                                    // Inference produces only Double, Int and String columns, so a
                                    // Binary column comes from a column generator. Its ContentType
                                    // property decides the encoding: image content is decoded from
                                    // base64, and anything else is stored as UTF-8 bytes. Any
                                    // failure, including a missing property or bad base64, stores
                                    // the invalid value.
                                    try
                                    {
                                        var contentType = correspondingColumn.GetProperty<string>("ContentType").ToLower();
                                        
                                        if (contentType.Contains("image"))
                                        {
                                            newValue = Convert.FromBase64String(cellValue);
                                        }
                                        else
                                        {
                                            newValue = System.Text.Encoding.UTF8.GetBytes(cellValue);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        newValue = SbdfValueType.Binary.InvalidValue;
                                        this.LogError("A wrong conversion for a value has been tried for column " + correspondingColumn.Name, ex);
                                    }
                                }
                                else if (correspondingColumn.DataType.Equals(SbdfValueType.String))
                                {
                                    try
                                    {
                                        // An empty or null cell is written as the String invalid
                                        // value rather than as an empty string.
                                        newValue = !string.IsNullOrEmpty(cellValue) ? cellValue : SbdfValueType.String.InvalidValue;
                                    }
                                    catch (Exception ex)
                                    {
                                        newValue = SbdfValueType.String.InvalidValue;
                                        this.LogError("A wrong conversion for a value has been tried for column " + correspondingColumn.Name, ex);
                                    }
                                }
                                else
                                {
                                    // Any other column type receives the raw string.
                                    newValue = cellValue;
                                }

                                try
                                {
                                    tableWriter.AddValue(newValue);
                                }
                                catch (Exception ex)
                                {
                                    // A value that fails to be written is logged and replaced by
                                    // the column's invalid value, so the row keeps one cell per column.
                                    tableWriter.AddValue(correspondingColumn.DataType.InvalidValue);
                                    this.LogError(string.Format("Error while setting value for {0} with type {1} and for row {2} new value : {3} with type {4}", correspondingColumn.Name, correspondingColumn.DataType, rows.IndexOf(row), newValue, newValue.GetType()), ex);
                                }
                                
                                columnIndex++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while writing rows are logged and rethrown, so the caller
                        // receives the error message.
                        this.LogError("Error while generating SBDF export file", ex);
                        throw;
                    }
                    finally
                    {
                        // The table writer is disposed before the using block closes the
                        // BinaryWriter and its file stream.
                        if (tableWriter != null)
                        {
                            tableWriter.Dispose();
                        }
                    }

                    sw.Stop();
                    this.LogDebug(string.Format("Step 2 : {0} second(s)", sw.ElapsedMilliseconds / 1000));
                }
            }
            catch (Exception ex)
            {
                // A failure in any step, including file access, a worker exception or a write
                // error, ends here as a failed result with the full exception text.
                result.IsOk = false;
                result.ErrorMessage = ex.ToString();
            }
            finally
            {
                // The per-call handlers are removed whether the write succeeded or failed, so they
                // are never left attached to the instance.
                this.OnProgress -= progressHandler;
                this.OnNotification -= notifHandler;
            }            

            return result;
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        private void LogError(string message, Exception exception = null)
        {
            // The CustomLogger accepts only a string, so the exception text is appended to the
            // message. log4net receives the exception as a separate argument.
            string messageToLog = message;

            if (CustomLogger != null)
            {
                if (exception != null)
                {
                    messageToLog = string.Format("{0}\n{1}", messageToLog, exception);
                }

                CustomLogger.Error(messageToLog);
            }
            else
            {
                Logger.Error(message, exception);
            }
        }
        /// <summary>
        /// Logs the debug.
        /// </summary>
        /// <param name="message">The message.</param>
        private void LogDebug(string message)
        {
            // If the CustomLogger exists but has debug disabled, the message goes to log4net
            // instead of being dropped.
            if (CustomLogger != null && CustomLogger.IsDebugEnabled)
            {
                CustomLogger.Debug(message);
            }
            else
            {
                Logger.Debug(message);
            }
        }

        /// <summary>
        /// The synchronous method to read the molecule in rdkit format.
        /// </summary>
        /// <param name="timeout">The time of operation before timeout</param>
        /// <param name="notifHandler">The notification event handler</param>
        /// <param name="progressHandler">The progress event handler</param>
        public ReadMoleculesResult ReadMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notifHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            var result = new ReadMoleculesResult();

            try
            {
                this.OnProgress += progressHandler;
                this.OnNotification += notifHandler;

                // The report is exported to a new randomly named .sdf file in the validated temp
                // folder.
                string exportFilePath = this.GetExportFilePath();
                string exportResult = string.Empty;
                // Signalled in the worker's finally block, so the wait ends whether the export
                // returned or threw.
                ManualResetEvent semaphore = new ManualResetEvent(false);
                Exception runEx = null;
                var worker = new Thread(() =>
                {
                    try
                    {
                        LiveDesignModel model = new LiveDesignModel("3.9", TempPathUtils.ValidateAndGetTempFolder(_tempPath), false);

                        // Blocking on Result keeps the whole export on the worker thread. A failed
                        // task surfaces as an exception that is stored in runEx.
                        exportResult = model.ExportLiveDesignReport(
                            _input.ReportId.ToString(),
                            exportFilePath,
                            _input.LiveDesignServerUrl,
                            _input.LiveDesignLogin,
                            _input.LiveDesignPassword,
                            _input.LiveDesignSessionId,
                            _input.LiveDesignSessionId,
                            _input.PythonVersion,
                            _input.ExportTimeOut,
                            _input.UsePython
                            ).Result;
                    }
                    catch (Exception ex)
                    {
                        runEx = ex;
                    }
                    finally
                    {
                        semaphore.Set();
                    }
                })
                { IsBackground = true };

                worker.Start();

                // The return value of the wait is not checked. If the timeout elapses while
                // exportResult is still empty, the else branch below throws the
                // ApplicationException.
                semaphore.WaitOne(timeout);

                if (runEx != null)
                {
                    // An export failure caught on the worker thread is thrown here, on the calling
                    // thread, and recorded in the result by the outer catch.
                    throw runEx;
                }

                // The export returns the path of the SD file it produced, and that path is opened
                // with RDKit's SDMolSupplier.
                if (!string.IsNullOrWhiteSpace(exportResult))
                {
                    using (var sdSupplier = new SDMolSupplier(exportResult))
                    {
                        int restock = 10;
                        int step = 0;
                        var total = sdSupplier.length();
                        // The supplier is rewound after its length is read, so reading starts from
                        // the first record.
                        sdSupplier.reset();

                        while (!sdSupplier.atEnd())
                        {
                            // Each record is added as returned, with no null check. The write pass
                            // skips null entries.
                            _molecules.Add(sdSupplier.next());
                            step++;

                            if (step >= restock)
                            {
                                // Done is the size of the whole molecule list. With 25 records
                                // read into an empty list, events report 10, 20 and then 25.
                                this.RaiseProgressEvent(new ProgressEventArg { StepLabel = "Read molecule(s) Step", Done = _molecules.Count, Total = (int)total });
                                step = 0;
                            }
                        }

                        if (step > 0)
                        {
                            this.RaiseProgressEvent(new ProgressEventArg { StepLabel = "Read molecule(s) Step", Done = _molecules.Count, Total = (int)total });
                        }

                        // The count is that of the whole list, which also includes molecules kept
                        // from any earlier read.
                        result.IsOk = true;
                        result.NumberOfMoleculesRead = _molecules.Count;
                    }
                }
                else
                {
                    throw new ApplicationException("Unknown Error when exporting from LiveDesign. ExportPath not obtained after export. Contact your administrator.");
                }
            }
            catch (Exception exc)
            {
                result.IsOk = false;
                result.ErrorMessage = exc.ToString();
            }
            finally
            {
                this.OnProgress -= progressHandler;
                this.OnNotification -= notifHandler;
            }

            return result;
        }

        /// <summary>
        /// Raises the progress event.
        /// </summary>
        /// <param name="progressEventArg">The progress event argument.</param>
        private void RaiseProgressEvent(ProgressEventArg progressEventArg)
        {
            try
            {
                // An exception thrown by a subscriber is logged and swallowed, so a failing
                // progress handler does not abort a read or write.
                this.OnProgress?.Invoke(this, progressEventArg);
            }
            catch (Exception ex)
            {
                this.LogError("Error while invoking progress event", ex);
            }
        }
        /// <summary>
        /// Subscribes to progress event.
        /// </summary>
        /// <param name="onProgress">The on progress handler.</param>
        public void SubscribeToProgress(EventHandler<ProgressEventArg> onProgress)
        {
            // The handler is attached now and recorded, so that Dispose can detach it later.
            this.OnProgress += onProgress;
            _onProgressEventHandlers.Add(onProgress);
        }

        /// <summary>
        /// Subscribes to notification event.
        /// </summary>
        /// <param name="onNotification">The on notification handler.</param>
        public void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification)
        {
            this.OnNotification += onNotification;
            _onNotificationEventHandlers.Add(onNotification);
        }

        /// <summary>
        /// Gets the export file path.
        /// </summary>
        /// <returns>The export file path</returns>
        private string GetExportFilePath()
        {
            string tempFolder = TempPathUtils.ValidateAndGetTempFolder(_tempPath);
            // Only the random part of the name is kept, with its extension replaced by ".sdf",
            // which makes a fresh file name inside the temp folder.
            string tempName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".sdf";
            string path = Path.Combine(tempFolder, tempName);
            LogDebug("Export will be done in " + path);

            return path;
        }
    }
}
