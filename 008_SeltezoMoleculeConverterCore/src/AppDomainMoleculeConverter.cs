/*
 * Converts molecules between formats by reading them into an in-memory list of ROMol objects with
 * one factory-built reader and writing that list out with one factory-built writer, either to the
 * writer's own destination or into a byte array. Callers must read before writing, because each
 * write method writes whatever the shared list holds at that moment, and the list is cleared only
 * at the start of a read. Each synchronous operation runs the reader or writer on a dedicated
 * background thread. The notifications and progress reports from that thread are queued and then
 * raised as this object's events on the calling thread. Failures come back as a result object with
 * IsOk false and the exception text, not as thrown exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Core.Factories;
using Seltezo.MoleculeConverter.Core.Inputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using Seltezo.MoleculeConverter.Contracts.Streaming;
using Seltezo.MoleculeConverter.Core;
using Seltezo.Framework.Path;
using Seltezo.MoleculeConverter.LiveDesign.Common;
using GraphMolWrap;
using log4net;
using Path = System.IO.Path;

namespace Seltezo.MoleculeConverter.Core
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets instances be called through a proxy from another
    /// AppDomain, so the state below lives in the AppDomain that created the object.
    /// </summary>
    public class AppDomainMoleculeConverter : MarshalByRefObject, IMoleculeConverterProcess, IDisposable, IInMemoryMoleculeConverterProcess
    {
        internal static readonly ILog Logger = LogManager.GetLogger(typeof(AppDomainMoleculeConverter));

        /// <summary>
        /// When set, LogError and LogDebug send messages here instead of to the log4net Logger;
        /// Dispose resets it to null.
        /// </summary>
        public ICustomLogger CustomLogger { get; set; }
        
        /// <summary>
        /// Looked up by the exact runtime type of the input DTO via GetType, so an instance of a
        /// subclass of one of these DTO types finds no entry and fails with NotSupportedException.
        /// </summary>
        protected static readonly Dictionary<Type, IReaderFactory> CreateReaderFactoryFromOutputArg =
            new Dictionary<Type, IReaderFactory>
            {
                { typeof(LiveDesignReaderInputArgDto), new LiveDesignReaderFactory() },
                { typeof(SbdfReaderInputArgDto), new SbdfReaderFactory() },
                { typeof(SdfReaderInputArgDto), new SdfReaderFactory() }
            };
        
        /// <summary>
        /// Looked up by the exact runtime type of the output DTO, in the same way as the reader
        /// table; a single factory supplies both the writer and its converted output argument.
        /// </summary>
        protected static readonly Dictionary<Type, IWriterFactory> CreateWriterFactoryFromOutputArg =
            new Dictionary<Type, IWriterFactory>
            {
                { typeof(LiveDesignSbdfWriterOutputArgDto), new LiveDesignSbdfWriterFactory() },
                { typeof(SbdfWriterOutputArgDto), new SbdfWriterFactory() },
                { typeof(SdfWriterOutputArgDto), new SdfWriterFactory() },
            };

        private readonly ReaderInputArgDto _input;
        private readonly WriterOutputArgDto _output;
        /// <summary>
        /// Filled only by ReadMoleculesSync and consumed by the write methods; its Count is what
        /// the write results report as molecules written.
        /// </summary>
        private readonly List<ROMol> _molecules;

        /// <summary>
        /// Tracks only handlers added through SubscribeToProgress and SubscribeToNotification, so
        /// that Dispose can detach them; handlers passed to the Sync methods are detached by those
        /// methods themselves.
        /// </summary>
        private readonly List<EventHandler<ProgressEventArg>> _onProgressEventHandlers;
        private readonly List<EventHandler<NotificationEventArg>> _onNotificationEventHandlers;

        /// <summary>
        /// Used only by GetExportFilePath, which validates it through TempPathUtils before building
        /// a path inside it.
        /// </summary>
        private readonly string _tempPath;

        public event EventHandler<ProgressEventArg> OnProgress;
        public event EventHandler<NotificationEventArg> OnNotification;

        /// <summary>
        /// Runs once, before the type is first used, and registers the contracts assembly and the
        /// LiveDesign assembly with the shared Factory catalog.
        /// </summary>
        static AppDomainMoleculeConverter()
        {
            Factory.Instance.AddCatalog(typeof(IMoleculeConverterProcess).Assembly);
            Factory.Instance.AddCatalog(typeof(LiveDesignInMemoryMoleculeConverter).Assembly);
        }

        /// <summary>
        /// Stores the DTOs as given; an unsupported DTO type is not detected here but only when a
        /// read or write first asks the factory tables for a reader or writer.
        /// </summary>
        public AppDomainMoleculeConverter(ReaderInputArgDto input, WriterOutputArgDto output, string tempPath)
        {
            _input = input;
            _output = output;
            _molecules = new List<ROMol>();
            _onProgressEventHandlers = new List<EventHandler<ProgressEventArg>>();
            _onNotificationEventHandlers = new List<EventHandler<NotificationEventArg>>();
            _tempPath = tempPath;
        }

        /// <summary>
        /// Removes only the tracked subscriptions and the custom logger; molecules already read
        /// stay in the list.
        /// </summary>
        public void Dispose()
        {
            foreach (var eventHandler in _onProgressEventHandlers) OnProgress -= eventHandler;
            foreach (var eventHandler in _onNotificationEventHandlers) OnNotification -= eventHandler;
            CustomLogger = null;
        }
        
        /// <summary>
        /// Runs WriteMoleculesSync on a thread-pool thread without extra handlers, so only handlers
        /// registered through the Subscribe methods see its events, and they are raised on that
        /// pool thread.
        /// </summary>
        public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360000)
        {
            return await Task.Run(() => WriteMoleculesSync(timeout));
        }

        /// <summary>
        /// Same pattern as WriteMolecules; a successful read replaces the molecule list that later
        /// writes use.
        /// </summary>
        public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360000)
        {
            return await Task.Run(() => ReadMoleculesSync(timeout));
        }

        public async Task<WriteMoleculesBytesResult> WriteMoleculesToBytes(int timeout = 360000)
        {
            return await Task.Run(() => WriteMoleculesToBytesSync(timeout));
        }

        /// <summary>
        /// Same threading scheme as WriteMoleculesSync, except that the writer serializes into a
        /// MemoryStream whose bytes become the payload, so nothing is written to a file by this
        /// method.
        /// </summary>
        public WriteMoleculesBytesResult WriteMoleculesToBytesSync(int timeout = 360000,
            EventHandler<NotificationEventArg> notifHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            var result = new WriteMoleculesBytesResult();
            try
            {
                // Adding or removing a null delegate is a no-op in C#, so the default null
                // handlers are harmless here and in the finally block.
                OnProgress += progressHandler;
                OnNotification += notifHandler;
                // The worker thread fills these queues, and only the calling thread empties them,
                // so event subscribers never run on the worker thread.
                var notifications = new ConcurrentQueue<NotificationEventArg>();
                var progresses = new ConcurrentQueue<ProgressEventArg>();

                EventHandler<NotificationEventArg> notifQ = (sender, arg) => notifications.Enqueue(arg);
                EventHandler<ProgressEventArg> progQ = (sender, arg) => progresses.Enqueue(arg);

                // An exception thrown by a subscriber is swallowed, so a failing handler cannot
                // end the polling loop; RaiseNotificationEvent already logs such exceptions
                // itself.
                Action drainNotifications = () =>
                {
                    try
                    {
                        while (notifications.TryDequeue(out var arg))
                        {
                            RaiseNotificationEvent(null, arg);
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                Action drainProgresses = () =>
                {
                    try
                    {
                        while (progresses.TryDequeue(out var arg))
                        {
                            RaiseProgressEvent(null, arg);
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                using (var ms = new MemoryStream())
                using (var notifier = new EventHandlerNotifier(notifQ))
                using (var writer = GetWriter())
                {
                    // The writer reports through the notifier and the progress subscription, which
                    // only enqueue; the queued items surface as events when the loops below drain
                    // them.
                    writer.Notifier = notifier;
                    writer.SubscribeToProgressDone(progQ);
                    Exception workerEx = null;
                    // Both locals are captured by the worker lambda: the worker sets workerEx on
                    // failure and always sets taskFinished in its finally, and the polling loop
                    // reads the flag.
                    bool taskFinished = false;

                    // IsBackground keeps a stuck write from holding the process open at shutdown;
                    // a faulted write task makes Wait throw AggregateException, which lands in
                    // workerEx like the timeout.
                    var t = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // Wait(timeout) returns false on timeout without throwing, so a write
                            // that runs past the timeout is turned into a TimeoutException and
                            // reported as a failure. Timeout is in milliseconds;
                            // the default 360000 is six minutes.
                            if (!writer.WriteMolecules(_molecules, GetOutputArgFromDto(), ms).Wait(timeout))
                                throw new TimeoutException($"Writing molecules did not finish within {timeout} ms");
                        }
                        catch (Exception ex)
                        {
                            workerEx = ex;
                        }
                        finally
                        {
                            taskFinished = true;
                        }
                    }) { IsBackground = true, Name = "WriteMoleculesToBytes" };

                    t.Start();

                    // Spins without sleeping, raising queued events as soon as they appear, until
                    // the worker's finally block sets the flag.
                    while (!taskFinished)
                    {
                        drainNotifications();
                        drainProgresses();
                    }

                    // Final drain
                    drainNotifications();
                    // Items enqueued between the last loop pass and the flag being set are raised
                    // here, so no report is lost.
                    drainProgresses();

                    // Rethrowing on the calling thread sends the worker's failure into the outer
                    // catch, which turns it into an error result.
                    if (workerEx != null) throw workerEx;

                    // ms is still open inside the using, and ToArray copies the bytes written so
                    // far; PayloadLength is the 64-bit length of that copy.
                    result.Payload = ms.ToArray();
                    result.PayloadLength = result.Payload.LongLength;
                    result.ContentType = MoleculeContentTypes.ForWriterType(_output.WriterType);
                    // Reports the size of the shared list, not a count returned by the writer;
                    // with no prior read this is 0.
                    result.NumberOfMoleculesWritten = _molecules.Count;
                    result.IsOk = true;
                }
            }
            catch (Exception e)
            {
                // ErrorMessage holds the full ToString text, so it includes the exception type,
                // the stack trace and any inner exceptions.
                result.IsOk = false;
                result.ErrorMessage = e.ToString();
            }
            finally {
            // Detaches only the per-call handlers; handlers added through the Subscribe methods
            // stay attached.
            OnProgress -= progressHandler;
            OnNotification -= notifHandler;
        }
            return result;
        }

        /// <summary>
        /// Clears the molecule list first and refills it only on success, so a failed read leaves
        /// the list empty and a later write writes nothing.
        /// </summary>
        public ReadMoleculesResult ReadMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notifHandler = null,
            EventHandler<ProgressEventArg> progressHandler = null)
        {
            var result = new ReadMoleculesResult();
            _molecules.Clear();
            try
            {
                var notifications = new ConcurrentQueue<NotificationEventArg>();
                EventHandler<NotificationEventArg> notifQ = (sender, arg) => notifications.Enqueue(arg);
                var progresses = new ConcurrentQueue<ProgressEventArg>();
                EventHandler<ProgressEventArg> progQ = (sender, arg) => progresses.Enqueue(arg);
                Action drainNotifications = () =>
                {
                    try { while (notifications.TryDequeue(out var arg)) RaiseNotificationEvent(null, arg); } catch { }
                };
                Action drainProgresses = () =>
                {
                    try { while (progresses.TryDequeue(out var arg)) RaiseProgressEvent(null, arg); } catch { }
                };
                // The reader is built from the input DTO's factory, and a missing factory throws
                // NotSupportedException, which is caught below as an error result.
                using (var notifier = new EventHandlerNotifier(notifQ))
                using (var reader = GetReader())
                {
                    // Unlike the write methods, the per-call handlers are attached inside the
                    // using block, after the reader has been created.
                    OnProgress += progressHandler;
                    OnNotification += notifHandler;
                    reader.Notifier = notifier;
                    reader.SubscribeToProgressDone(progQ);
                    // Replaced wholesale by the worker's result; it is read only after the final
                    // drain, once the worker has finished.
                    var moleculesToAdd = new List<ROMol>();
                    bool taskFinished = false;
                    Exception workerEx = null;

                    var t = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // Blocking on Result makes a failed read surface as an
                            // AggregateException wrapping the reader's exception, and that wrapper
                            // is what ends up in ErrorMessage.
                            moleculesToAdd = reader.ReadMolecules(GetReaderInputArgFromDto()).Result;
                        }
                        catch (Exception ex)
                        {
                            workerEx = ex;
                        }
                        finally
                        {
                            taskFinished = true;
                        }
                    }) { IsBackground = true, Name = "ReadMolecules" };

                    t.Start();

                    // poll while waiting to drain shared state
                    while (!taskFinished)
                    {
                        drainNotifications();
                        drainProgresses();
                    }

                    // Final drain
                    drainNotifications();
                    drainProgresses();

                    if (workerEx != null) throw workerEx;
                    // The list was cleared on entry, so after this line it holds exactly this
                    // read's molecules, and NumberOfMoleculesRead equals that count.
                    _molecules.AddRange(moleculesToAdd);
                    result.NumberOfMoleculesRead = _molecules.Count;
                    result.IsOk = true;
                }
            }
            catch (Exception e)
            {
                result.IsOk = false;
                result.ErrorMessage = e.ToString();
            }
            finally {
            OnProgress -= progressHandler;
            OnNotification -= notifHandler;
        }
            return result;
        }

        /// <summary>
        /// Writes the shared list to the destination described by the output DTO, using the same
        /// queue-and-poll scheme as WriteMoleculesToBytesSync but without a stream argument.
        /// </summary>
        public WriteMoleculesResult WriteMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notifHandler = null,
            EventHandler<ProgressEventArg> progressHandler = null)
        {
            var result = new WriteMoleculesResult();
            try
            {
                OnProgress += progressHandler;
                OnNotification += notifHandler;
                var notifications = new ConcurrentQueue<NotificationEventArg>();
                var progresses = new ConcurrentQueue<ProgressEventArg>();

                EventHandler<NotificationEventArg> notifQ = (sender, arg) => notifications.Enqueue(arg);
                EventHandler<ProgressEventArg> progQ = (sender, arg) => progresses.Enqueue(arg);

                Action drainNotifications = () =>
                {
                    try
                    {
                        while (notifications.TryDequeue(out var arg))
                        {
                            RaiseNotificationEvent(null, arg);
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                Action drainProgresses = () =>
                {
                    try
                    {
                        while (progresses.TryDequeue(out var arg))
                        {
                            RaiseProgressEvent(null, arg);
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                using (var notifier = new EventHandlerNotifier(notifQ))
                using (var writer = GetWriter())
                {
                    writer.Notifier = notifier;
                    writer.SubscribeToProgressDone(progQ);
                    Exception workerEx = null;
                    bool taskFinished = false;

                    var t = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // As in the bytes variant, a false return from Wait(timeout) becomes a
                            // TimeoutException captured in workerEx.
                            if (!writer.WriteMolecules(_molecules, GetOutputArgFromDto()).Wait(timeout))
                                throw new TimeoutException($"Writing molecules did not finish within {timeout} ms");
                        }
                        catch (Exception ex)
                        {
                            workerEx = ex;
                        }
                        finally
                        {
                            taskFinished = true;
                        }
                    })
                    { IsBackground = true, Name = "WriteMolecules" };

                    t.Start();

                    while (!taskFinished)
                    {
                        drainNotifications();
                        drainProgresses();
                    }

                    // Final drain
                    drainNotifications();
                    drainProgresses();

                    if (workerEx != null) throw workerEx;
                    result.IsOk = true;
                    result.NumberOfMoleculesWritten = _molecules.Count;
                }
            }
            catch (Exception e)
            {
                result.IsOk = false;
                result.ErrorMessage = e.ToString();
            }
            finally {
            OnProgress -= progressHandler;
            OnNotification -= notifHandler;
        }
            return result;
        }

        /// <summary>
        /// Asks the factory matched to the input DTO's exact type to turn the DTO into the argument
        /// object that the reader expects.
        /// </summary>
        private IReaderInputArg GetReaderInputArgFromDto()
        {
            if (CreateReaderFactoryFromOutputArg.TryGetValue(_input.GetType(), out var readerFactory))
                return readerFactory.CreateInputArg(_input);
            throw new NotSupportedException($"Input type {_input.GetType()} not supported");
        }

        private IMoleculesReader GetReader()
        {
            if (CreateReaderFactoryFromOutputArg.TryGetValue(_input.GetType(), out var readerFactory))
                return readerFactory.CreateReader();
            throw new NotSupportedException($"Input type {_input.GetType()} not supported");
        }

        /// <summary>
        /// Converts the output DTO into the argument object the writer expects, using the factory
        /// matched to the DTO's exact type; both write methods call this on the worker thread.
        /// </summary>
        private WriterOutputArg GetOutputArgFromDto()
        {
            if (CreateWriterFactoryFromOutputArg.TryGetValue(_output.GetType(), out var writerFactory))
                return writerFactory.CreateOutputArg(_output);
            throw new NotSupportedException($"Output type {_output.GetType()} not supported");
        }

        /// <summary>
        /// Returns a new writer on each call; the callers dispose it through their using blocks.
        /// </summary>
        protected IMoleculesWriter GetWriter()
        {
            if (CreateWriterFactoryFromOutputArg.TryGetValue(_output.GetType(), out var writerFactory))
                return writerFactory.CreateWriter();
            throw new NotSupportedException($"Output type {_output.GetType()} not supported");
        }

        /// <summary>
        /// With a custom logger, the exception text is appended after a newline because that logger
        /// receives a single string; otherwise log4net receives the message and the exception
        /// separately.
        /// </summary>
        protected void LogError(string message, Exception exception = null)
        {
            var errorMessage = message;
            if (CustomLogger != null)
            {
                if (exception != null) errorMessage = $"{errorMessage}\n{exception}";
                CustomLogger.Error(errorMessage);
                return;
            }
            Logger.Error(message, exception);
        }

        /// <summary>
        /// Falls back to log4net whenever the custom logger is absent or has debug disabled; for
        /// example, a custom logger with debug off still lets log4net log the message if its own
        /// level allows it.
        /// </summary>
        protected void LogDebug(string message)
        {
            if (CustomLogger != null && CustomLogger.IsDebugEnabled)
            {
                CustomLogger.Debug(message);
                return;
            }
            Logger.Debug(message);
        }

        private void RaiseNotificationEvent(object sender, NotificationEventArg notificationEventArg)
        {
            // A throwing subscriber stops the rest of the multicast invocation list for this
            // event, and the exception is logged rather than passed to the drain loop.
            try { OnNotification?.Invoke(sender, notificationEventArg); } 
            catch (Exception e) { LogError("Error while invoking notification event", e); }
        }

        private void RaiseProgressEvent(object sender, ProgressEventArg progressEventArg)
        {
            try { OnProgress?.Invoke(sender, progressEventArg); } 
            catch (Exception e) { LogError("Error while invoking progress event", e); }
        }

        /// <summary>
        /// Handlers added here are remembered so that Dispose can remove them; they receive events
        /// from every later operation on this instance.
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

        // returns a random .sdf file path inside the validated temp folder
        private string GetExportFilePath()
        {
            // Goes through the validation helper so that the file lands in the folder that helper
            // returns for _tempPath.
            var containingFolderPath = TempPathUtils.ValidateAndGetTempFolder(_tempPath);
            // Keeps only the random base name and forces an sdf extension; for example, a random
            // name like w1f0qz3d.ke4 becomes w1f0qz3d.sdf.
            var fileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + '.' + "sdf";
            var exportFilePath = Path.Combine(containingFolderPath, (fileName ?? ""));
            LogDebug("Export will be done in " + exportFilePath);
            return exportFilePath;
        }
    }
}
