/*
 * Downloads a LiveDesign report as an SDF file, loads its molecules into memory, and writes them
 * out as an SBDF table file. ReadMoleculesSync runs the export on a background thread, waits on an
 * event for up to the timeout, then appends every record from the exported file to _molecules.
 * WriteMoleculesSync works only on that list, so a read must come first. Writing builds generator
 * columns, infers a type for each molecule property from its text, and builds rows in parallel
 * while the calling thread reports progress. It then converts each text value to its column's type
 * as it streams rows into the SBDF writer. Both operations catch all errors and report them
 * through the result object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.DataSource.LiveDesign.ColumnGenerators;
using Seltezo.Framework.Path;
using Seltezo.LiveDesign.Client;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using GraphMolWrap;
using log4net;
using Spotfire.Dxp.Data.Formats.Sbdf;
using Path = System.IO.Path;

namespace Seltezo.DataSource.LiveDesign.Sbdf
{
    /// <summary>
    /// Stateful: the molecule list is shared between the read and write calls and is never cleared,
    /// so a second read appends to what the first one loaded.
    /// </summary>
    public class InMemoryMoleculeConverter : IMoleculeConverterProcess, IDisposable
    {
        /// <summary>
        /// Entries can be null; the type-inference pass, the row builder and the writer all skip
        /// them.
        /// </summary>
        private readonly List<ROMol> _molecules;
        /// <summary>
        /// Only handlers added through SubscribeToProgress are kept here, so Dispose can detach
        /// them; handlers passed to the Sync methods are detached by those methods themselves.
        /// </summary>
        private readonly List<EventHandler<ProgressEventArg>> _onProgressEventHandlers;
        private readonly LiveDesignReaderInputArgDto _input;
        private readonly List<EventHandler<NotificationEventArg>> _onNotificationEventHandlers;
        private readonly LiveDesignSbdfWriterOutputArgDto _output;
        private static readonly ILog Logger = LogManager.GetLogger(typeof (InMemoryMoleculeConverter));

        /// <summary>
        /// Fed both by the Subscribe methods and by the per-call handler parameters of the Sync
        /// methods.
        /// </summary>
        private event EventHandler<ProgressEventArg> OnProgress;

        private event EventHandler<NotificationEventArg> OnNotification;

        public InMemoryMoleculeConverter(LiveDesignReaderInputArgDto input, LiveDesignSbdfWriterOutputArgDto output)
        {
            _input = input;
            _output = output;
            _molecules = new List<ROMol>();
            _onProgressEventHandlers = new List<EventHandler<ProgressEventArg>>();
            _onNotificationEventHandlers = new List<EventHandler<NotificationEventArg>>();
        }
        
        /// <summary>
        /// Detaches only the subscribed handlers; the loaded molecules are left in the list.
        /// </summary>
        public void Dispose()
        {
            foreach (var h in _onProgressEventHandlers)
            {
                OnProgress -= h;
            }

            foreach (var h in _onNotificationEventHandlers)
            {
                OnNotification -= h;
            }
        }

        /// <summary>
        /// Runs the synchronous writer on the thread pool without per-call handlers, so only
        /// handlers added through SubscribeToProgress receive its progress.
        /// </summary>
        public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360000)
        {
            return await Task.Run(() => WriteMoleculesSync(timeout));
        }

        public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360000)
        {
            return await Task.Run(() => ReadMoleculesSync(timeout));
        }

        public WriteMoleculesResult WriteMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notifHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            var result = new WriteMoleculesResult();
            try
            {
                // Adding a null delegate to an event leaves it unchanged, so the default null
                // parameters are harmless here and in the finally block.
                OnProgress += progressHandler;
                OnNotification += notifHandler;

                if (File.Exists(_output.SbdfFilePath))
                {
                    File.Delete(_output.SbdfFilePath);
                }
                
                using (var writer = new BinaryWriter(File.Open(_output.SbdfFilePath, FileMode.Create)))
                {
                    var metadataBuilder = new SbdfTableMetadataBuilder();
                    SbdfTableWriter tableWriter = null;
                    SbdfTableMetadata tableMetadata = null;
                    var tableColumns = new List<SbdfColumnMetadata>();
                    var tableRows = new List<List<string>>();
                    
                    // Generator columns come first, so the first values of every row belong to
                    // them, one per generator.
                    var columnGenerators = ColumnGeneratorFactory.Instance.GetColumnGenerators(_output);
                    
                    foreach (var columnGenerator in columnGenerators)
                    {
                        tableColumns.Add(columnGenerator.CreateColumn());
                    }
                    
                    foreach (var molecule in _molecules)
                    {
                        if (molecule == null) continue;
                        // Infers each property column's type from the values across all molecules.
                        // A decimal value forces the column to Double. An integer value sets Int
                        // only when the column is not already numeric, and a non-numeric value
                        // creates a String column only if none exists. Example: values "abc", "5",
                        // "2.5" give String, then Int, then Double, and "abc" later fails the
                        // double parse. A replaced column keeps its index. The name lookup also
                        // covers generator columns, which can be replaced the same way.
                        foreach (var columnName in molecule.getPropList(false, false))
                        {
                            //We want to manage nulls in SBDF, therefore we need to manage column's type definitely and not optimistically.
                            var doubleRegexp = new Regex(@"^-*[0-9]+[\.,]+[0-9]+$");
                            // One or more digits (optionally preceded by '-' signs) match.
                            var intRegexp = new Regex(@"^-*[0-9]+$");
                            var val = molecule.getProp(columnName);
                            // Exact, case-sensitive name match against every column, generator
                            // columns included.
                            var column = tableColumns.FirstOrDefault(c => c.Name == columnName);
                            var isDoubleFormat = doubleRegexp.IsMatch(val);
                            var isIntFormat = intRegexp.IsMatch(val);
                            if (isDoubleFormat)
                            {
                                if (column == null)
                                {
                                    column = new SbdfColumnMetadata(columnName, SbdfValueType.Double);
                                    tableColumns.Add(column);
                                }
                                if (!column.DataType.Equals(SbdfValueType.Double))
                                {
                                    var index = tableColumns.IndexOf(column);
                                    tableColumns.Remove(column);
                                    column = new SbdfColumnMetadata(columnName, SbdfValueType.Double);
                                    tableColumns.Insert(index, column);
                                }
                            }
                            else if (isIntFormat)
                            {
                                if (column == null)
                                {
                                    column = new SbdfColumnMetadata(columnName, SbdfValueType.Int);
                                    tableColumns.Add(column);
                                }
                                if (!column.DataType.Equals(SbdfValueType.Float) 
                                    && !column.DataType.Equals(SbdfValueType.Double) 
                                    && !column.DataType.Equals(SbdfValueType.Decimal) 
                                    && !column.DataType.Equals(SbdfValueType.Int))
                                {
                                    var index = tableColumns.IndexOf(column);
                                    tableColumns.Remove(column);
                                    column = new SbdfColumnMetadata(columnName, SbdfValueType.Int);
                                    tableColumns.Insert(index, column);
                                }
                            }
                            else if (column == null)
                            {
                                column = new SbdfColumnMetadata(columnName, SbdfValueType.String);
                                tableColumns.Add(column);
                            }
                        }
                    }

                    var progressInterval = 10;
                    var step = 0;
                    var progressDone = 0;
                    var totalToDo = _molecules.Count;
                    var stopwatch = Stopwatch.StartNew();

                    // Indexed by each molecule's position in _molecules, so rows keep input order
                    // even though Parallel.ForEach finishes them in any order.
                    var orderedRows = new List<string>[_molecules.Count];
                    Exception workerException = null;

                    // Uses half the processor count, rounded down, but never less than one: 8
                    // cores give 4, and 1 core gives floor(0.5) = 0, which is raised to 1.
                    var maxDegreeOfParallelism = (int) Math.Max(Math.Floor(Environment.ProcessorCount * .5), 1);

                    // Runs the parallel loop on its own thread so the calling thread stays free to
                    // poll the shared step counter and raise progress events.
                    var workerThread = new Thread(() =>
                    {
                        try
                        {
                            Parallel.ForEach(_molecules, new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism }, (molecule, state, index) =>
                            {
                                // A null molecule leaves its slot null; the write loop later
                                // skips that null row.
                                if (molecule != null)
                                {
                                    var row = new List<string>();
                                    orderedRows[index] = row;
                                    foreach (var columnGenerator in columnGenerators)
                                    {
                                        // Generator values come first, then the molecule's own
                                        // properties, matching the order in which tableColumns was
                                        // built: generator columns, then property columns in
                                        // first-seen order. Property values are looked up by column
                                        // name; a missing property gives a null value.
                                        row.Add(columnGenerator.GetColumnValueForMolecule(molecule));
                                    }
                                
                                    // Starts after the generator values, so this assumes each
                                    // generator added exactly one value.
                                    for (var columnIndex = row.Count; columnIndex < tableColumns.Count; columnIndex++)
                                    {
                                        var propertyName = tableColumns[columnIndex].Name;
                                        var value = molecule.hasProp(propertyName) ? molecule.getProp(propertyName) : null;
                                        row.Add(value);
                                    }
                                }

                                // Counted for null molecules too, so the completed count can reach
                                // the total.
                                Interlocked.Increment(ref step);
                            });
                        }
                        catch (Exception e)
                        {
                            workerException = e;
                        }
                    }) {IsBackground = true};
                    
                    workerThread.Start();
                    // Busy-waits until the worker ends or records an exception. Each time at least
                    // 10 molecules have finished, the batch is added to progressDone, reported,
                    // and the counter is reset.
                    while (workerThread.IsAlive && workerException == null)
                    {
                        if (step >= progressInterval)
                        {
                            progressDone += step;
                            RaiseProgressEvent(new ProgressEventArg{StepLabel = "Write molecule(s) step", Done = progressDone, Total = totalToDo});
                            step = 0;
                        }
                    }
                    
                    // Null slots from null molecules stay in the list and are skipped when rows
                    // are written.
                    tableRows = orderedRows.ToList();
                    
                    // A worker failure is rethrown here, so the outer catch turns it into a failed
                    // result.
                    if (workerException != null)
                    {
                        throw workerException;
                    }
                    
                    //Round is needed to make sure there is a 100% state when all is done.
                    if (step > 0)
                    {
                        // Reports the full total rather than adding the remaining count, so the
                        // last event always shows completion.
                        progressDone = totalToDo;
                        RaiseProgressEvent(new ProgressEventArg{StepLabel = "Write molecule(s) step", Done = progressDone, Total = totalToDo});
                    }
                    
                    stopwatch.Stop();
                    // Whole seconds only, so 1999 ms is logged as 1.
                    Logger.Debug(String.Format("Step 1 : {0} second(s)", stopwatch.ElapsedMilliseconds / 1000));
                    stopwatch.Restart();
                    
                    foreach (var column in tableColumns)
                    {
                        metadataBuilder.AddColumn(column);
                    }
                    
                    // Table-level flag stored in the SBDF metadata alongside the columns.
                    metadataBuilder.AddProperty(new SbdfMetadataProperty("OriginatedFromLiveDesign", SbdfValueType.Bool, true));

                    // The order is required: file header, then table metadata, then a table writer
                    // built on that metadata that takes values one by one in column order.
                    SbdfFileHeader.WriteCurrentVersion(writer);
                    tableMetadata = metadataBuilder.Build();
                    tableMetadata.Write(writer);
                    
                    tableWriter = new SbdfTableWriter(writer, tableMetadata);
                    
                    try
                    {
                        foreach (var row in tableRows)
                        {
                            // Skips the empty slots left for null molecules.
                            if (row == null) continue;
                            var columnInd = 0;
                            foreach (var v in row)
                            {
                                var newValue = (object)null;
                                // Values are matched to columns by position in the row.
                                var column = tableColumns[columnInd];
                                // A missing property becomes the column type's invalid value,
                                // which SBDF stores as an empty cell.
                                if (v == null)
                                {
                                    newValue = column.DataType.InvalidValue;
                                }
                                else if (column.DataType.Equals(SbdfValueType.Double))
                                {
                                    // Splits the text into sign, integer part and fraction, then
                                    // rejoins them with the current culture's decimal separator,
                                    // so "1.5" and "1,5" parse the same under any culture.
                                    // Example: "-2,75" under a culture using "." gives "-", "2",
                                    // "75", which becomes "-2.75" and parses to -2.75.
                                    var doubleRegexp = new Regex(@"^(?<sign>-*)(?<first>[0-9]+)([\.,]+(?<second>[0-9]+))*$");
                                    var m = doubleRegexp.Match(v);
                                
                                    if(m.Success)
                                    {
                                        double d;
                                        if (double.TryParse(String.Format("{0}{1}{2}{3}", m.Groups["sign"], m.Groups["first"],
                                            CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, m.Groups["second"]), out d))
                                        {
                                            newValue = d;
                                        }
                                        else
                                        {
                                            newValue = SbdfValueType.Double.InvalidValue;
                                            Logger.Error("A wrong conversion for a value has been tried for column "+column.Name);
                                        }
                                    }
                                    else
                                    {
                                        // Text that does not match the pattern, such as "1e5",
                                        // falls back to a plain culture-dependent parse.
                                        double d;
                                        if (double.TryParse(v, out d))
                                        {
                                            newValue = d;
                                        }
                                        else
                                        {
                                            newValue = SbdfValueType.Double.InvalidValue;
                                            Logger.Error("A wrong conversion for a value has been tried for column "+column.Name);
                                        }
                                    }
                                    newValue = newValue ?? SbdfValueType.Double.InvalidValue;
                                }
                                else if (column.DataType.Equals(SbdfValueType.Int))
                                {
                                    int intVal;
                                    // Parsed with the current culture, so "3.0" fails and is
                                    // stored as invalid.
                                    if (int.TryParse(v, out intVal))
                                    {
                                        newValue = intVal;
                                    }
                                    else
                                    {
                                        newValue = SbdfValueType.Int.InvalidValue;
                                        Logger.Error("A wrong conversion for a value has been tried for column "+column.Name);
                                    }
                                }
                                else if (column.DataType.Equals(SbdfValueType.Binary))
                                {
                                    try
                                    {
                                        // Columns whose ContentType property mentions "image" hold
                                        // base64 text and are decoded; any other binary value is
                                        // stored as its UTF-8 bytes. A missing property or bad
                                        // base64 lands in the catch below.
                                        if (column.GetProperty<string>("ContentType").ToLower().Contains("image"))
                                        {
                                            newValue = Convert.FromBase64String(v);
                                        }
                                        else
                                        {
                                            newValue = Encoding.UTF8.GetBytes(v);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        newValue = SbdfValueType.Binary.InvalidValue;
                                        Logger.Error("A wrong conversion for a value has been tried for column " + column.Name, e);
                                    }
                                }
                                else
                                {
                                    // String columns, and any other type, receive the text
                                    // unchanged.
                                    newValue = v;
                                }
                                try
                                {
                                    // A rejected value is logged and skipped while columnInd still
                                    // advances, so later values keep their column positions.
                                    tableWriter.AddValue(newValue);
                                }
                                catch (Exception e)
                                {
                                    Logger.Error($"Error while setting value for {column.Name} with type {column.DataType} and for row {tableRows.IndexOf(row)} new value : {newValue} with type {newValue.GetType()}", e);
                                }

                                columnInd++;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Error while generating SBDF export file", e);
                        // Rethrown so the outer catch marks the result failed; the finally still
                        // disposes the table writer.
                        throw;
                    }
                    finally
                    {
                        if (tableWriter != null)
                        {
                            tableWriter.Dispose();
                        }
                    }
                    
                    stopwatch.Stop();
                    Logger.Debug(String.Format("Step 2 : {0} second(s)", stopwatch.ElapsedMilliseconds / 1000));
                    // Set only after both the row build and the SBDF write have finished.
                    result.IsOk = true;
                }
            }
            catch (Exception e)
            {
                result.IsOk = false;
                // Holds the whole exception text, stack trace included.
                result.ErrorMessage = e.ToString();
            }
            finally
            {
                // Detaches the per-call handlers on every path, so they never receive events from
                // later calls.
                OnProgress -= progressHandler;
                OnNotification -= notifHandler;
            }
            
            return result;
        }
        
        public ReadMoleculesResult ReadMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notifHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            var result = new ReadMoleculesResult();
            try
            {
                OnProgress += progressHandler;
                OnNotification += notifHandler;
                
                //Export LD report (sdf) 
                var exportFilePath = GetExportFilePath();
                var exportResult = string.Empty;
                // Signaled in the worker's finally block, so the wait below ends on success, on
                // failure, or when the timeout elapses.
                var semaphore = new ManualResetEvent(false);
                
                Exception runEx = null;
                var exportThread = new Thread(() =>
                {
                    try
                    {
                        var client = new LiveDesignModel("3.9",
                            TempPathUtils.ValidateAndGetTempFolder(LiveDesignDataSourceContext.TempFolder), false);

                        // Blocks this worker thread on the asynchronous export; the value returned
                        // is used below as the path of the exported SDF file.
                        exportResult = client.ExportLiveDesignReport(_input.ReportId.ToString(), exportFilePath, _input.LiveDesignServerUrl, _input.LiveDesignLogin, _input.LiveDesignPassword, _input.LiveDesignSessionId, _input.LiveDesignSessionId, _input.PythonVersion, _input.ExportTimeOut, _input.UsePython).Result;
                    }
                    catch (Exception e)
                    {
                        runEx = e;
                    }
                    finally
                    {
                        semaphore.Set();
                    }
                }) {IsBackground = true};
                
                exportThread.Start();
                // Waits at most timeout milliseconds (default 360000, i.e. six minutes). If the
                // wait times out, the background thread keeps running and the empty exportResult
                // leads to the exception below.
                semaphore.WaitOne(timeout);
                if (runEx != null)
                {
                    // Export failures raised on the worker thread are rethrown here and end up in
                    // the result's error message.
                    throw runEx;
                }
                
                if (!string.IsNullOrWhiteSpace(exportResult))
                {
                    using (var supplier = new SDMolSupplier(exportResult))
                    {
                        var progressInterval = 10;
                        var step = 0;
                        // The supplier is rewound after being asked for its record count, so
                        // reading starts from the first record.
                        var totalToDo = supplier.length();
                        supplier.reset();
                        while (!supplier.atEnd())
                        {
                            // Records are appended as returned, null ones included, and existing
                            // list contents are kept.
                            _molecules.Add(supplier.next());
                            step++;
                            if (step >= progressInterval)
                            {
                                // Reported every 10 records; Done is the current list size, not a
                                // count for this call alone.
                                RaiseProgressEvent(new ProgressEventArg{StepLabel = "Read molecule(s) Step", Done = _molecules.Count, Total = (int) totalToDo});
                                step = 0;
                            }
                        }
                        
                        //Round is needed to make sure there is a 100% state when all is done.
                        if (step > 0)
                        {
                            RaiseProgressEvent(new ProgressEventArg{StepLabel = "Read molecule(s) Step", Done = _molecules.Count, Total = (int) totalToDo});
                        }

                        result.IsOk = true;
                        // Counts the whole list, null entries and molecules from earlier reads
                        // included.
                        result.NumberOfMoleculesRead = _molecules.Count;
                    }
                }
                else
                {
                    // An empty or blank path means the export produced nothing usable; the outer
                    // catch turns this into a failed result.
                    throw new ApplicationException("Unknown Error when exporting from LiveDesign. ExportPath not obtained after export. Contact your administrator.");
                }
            }
            catch (Exception e)
            {
                result.IsOk = false;
                result.ErrorMessage = e.ToString();
            }
            finally
            {
                OnProgress -= progressHandler;
                OnNotification -= notifHandler;
            }
            
            return result;
        }
        
        /// <summary>
        /// Exceptions thrown by handlers are logged and swallowed, so a failing listener cannot
        /// stop a read or write in progress.
        /// </summary>
        private void RaiseProgressEvent(ProgressEventArg progressEventArg)
        {
            try
            {
                if (OnProgress != null)
                {
                    OnProgress(this, progressEventArg);
                    
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while invoking progress event", e);
            }
        }

        /// <summary>
        /// Also recorded in the list so Dispose can remove it later.
        /// </summary>
        public void SubscribeToProgress(EventHandler<ProgressEventArg> onProgress)
        {
            OnProgress += onProgress;
            _onProgressEventHandlers.Add(onProgress);
        }

        public void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification)
        {
            OnNotification += onNotification;
            _onNotificationEventHandlers.Add(onNotification);
        }

        private string GetExportFilePath()
        {
            var tempFolder = TempPathUtils.ValidateAndGetTempFolder(LiveDesignDataSourceContext.TempFolder);
            // The random name's own extension is dropped and replaced with ".sdf".
            var filename = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".sdf";
            var exportFullPath = Path.Combine(tempFolder, filename ?? "");
            Logger.Debug("Export will be done in "+exportFullPath);
            return exportFullPath;
        }
    }
}
