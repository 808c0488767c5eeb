/*
 * Runs an SBDF-to-SDF conversion in two steps: ReadMoleculesSync fills the shared _molecules list,
 * and WriteMoleculesSync writes that same list to the configured SDF path, so reading must come
 * first or the write gets an empty list. Each step runs the reader or writer on a background
 * thread. Notifications and progress reports from that thread go into concurrent queues. The
 * calling thread loops, draining those queues and raising OnNotification and OnProgress, so
 * subscribers are called on the caller's thread. Failures are caught and returned as IsOk = false
 * with the exception text, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.Framework.Path;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Core.Factories;
using log4net;
using GraphMolWrap;
using ProgressEventArgs=Seltezo.MoleculeConverter.Common.ProgressEventArg;
using System.Collections.Concurrent;
using Seltezo.Ideation.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Core;

namespace Seltezo.Ideation.MoleculeConverter.Core
{
    /// <summary>
    /// Derives from MarshalByRefObject, so callers in another AppDomain reach it through a proxy
    /// rather than a copy.
    /// </summary>
    public class IdeationMoleculeConverter : MarshalByRefObject, IMoleculeConverterProcess, IDisposable
    {
        #region Attributes

        /// <summary>
        /// Shared by all instances. It is used by LogError and LogDebug only when no CustomLogger
        /// is set, or when debug output is disabled on it.
        /// </summary>
        internal static readonly ILog Logger =
            log4net.LogManager.GetLogger(typeof(LiveDesignInMemoryMoleculeConverter));

        private readonly IdeationSbdfReaderInputArgDto _input;
        private readonly SdfWriterOutputArgDto _output;
        /// <summary>
        /// Filled by ReadMoleculesSync and consumed by WriteMoleculesSync. This list is the only
        /// state that links the two steps.
        /// </summary>
        private readonly List<ROMol> _molecules;
        /// <summary>
        /// Records handlers added through SubscribeToProgress so that Dispose can detach them.
        /// Handlers passed straight to the Sync methods are not recorded here, because those
        /// methods detach them themselves.
        /// </summary>
        private readonly List<EventHandler<ProgressEventArgs>> _onProgressEventHandlers;
        private readonly List<EventHandler<NotificationEventArg>> _onNotificationEventHandlers;
        private readonly string _tempPath;
        #endregion

        #region Properties
        public event EventHandler<ProgressEventArgs> OnProgress;
        public event EventHandler<NotificationEventArg> OnNotification;
        public ICustomLogger CustomLogger { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Runs once, before the first instance is used, and registers both assemblies with the
        /// shared Factory catalog.
        /// </summary>
        static IdeationMoleculeConverter()
        {
            Factory.Instance.AddCatalog(typeof(IMoleculeConverterProcess).Assembly);
            Factory.Instance.AddCatalog(typeof(LiveDesignInMemoryMoleculeConverter).Assembly);
        }

        public IdeationMoleculeConverter(IdeationSbdfReaderInputArgDto input, SdfWriterOutputArgDto output, string tempPath)
        {
            _input = input;
            _output = output;
            _molecules = new List<ROMol>();
            _onProgressEventHandlers = new List<EventHandler<ProgressEventArgs>>();
            _onNotificationEventHandlers = new List<EventHandler<NotificationEventArg>>();
            _tempPath = tempPath;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Detaches only the handlers added through SubscribeToProgress and
        /// SubscribeToNotification. Holds no file or thread resources.
        /// </summary>
        public void Dispose()
        {
            foreach (var eventHandler in _onProgressEventHandlers)
                OnProgress -= eventHandler;

            foreach (var eventHandler in _onNotificationEventHandlers)
                OnNotification -= eventHandler;

            CustomLogger = null;
        }

        /// <summary>
        /// Runs the synchronous write on a thread-pool thread without per-call handlers, so events
        /// reach only handlers added through the Subscribe methods. The timeout is in milliseconds,
        /// with a default of 360000 (six minutes).
        /// </summary>
        public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360000)
        {
            return await Task.Run(() => WriteMoleculesSync(timeout));
        }

        public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360000)
        {
            return await Task.Run(() => ReadMoleculesSync(timeout));
        }

        /// <summary>
        /// Writes the molecules from the last successful read. It deletes any existing output file
        /// first, so a failed write leaves no stale SDF behind. A null handler argument makes the
        /// += and -= calls no-ops.
        /// </summary>
        public WriteMoleculesResult WriteMoleculesSync(int timeout = 360000,
            EventHandler<NotificationEventArg> notifHandler = null, EventHandler<ProgressEventArgs> progressHandler = null)
        {
            var result = new WriteMoleculesResult();

            try
            {
                // associate events to handlers
                OnProgress += progressHandler;
                OnNotification += notifHandler;

                if (File.Exists(_output.SdfFilePath))
                    File.Delete(_output.SdfFilePath);

                // Queues hand events from the writer's worker thread to this thread.
                // ConcurrentQueue lets the worker enqueue while this thread dequeues, without
                // locking.
                var notifications = new ConcurrentQueue<NotificationEventArg>();
                var progresses = new ConcurrentQueue<ProgressEventArgs>();

                EventHandler<NotificationEventArg> forward = (sender, arg) =>
                {
                    notifications.Enqueue(arg);
                };

                EventHandler<ProgressEventArgs> forwardProgress = (sender, arg) =>
                {
                    progresses.Enqueue(arg);
                };

                // Re-raises queued notifications on the calling thread. RaiseNotificationEvent
                // already catches handler exceptions, so this catch only stops anything that
                // escapes it, such as a logging failure, from breaking the pump loop.
                Action drainNotifications = () =>
                {
                    try
                    {
                        while (notifications.TryDequeue(out var notifArgs))
                        {
                            RaiseNotificationEvent(null, notifArgs);
                        }
                    }
                    catch
                    {
                        // UI handlers may throw if form closing — swallow
                    }
                };

                Action drainProgresses = () =>
                {
                    try
                    {
                        while (progresses.TryDequeue(out var pArgs))
                        {
                            RaiseProgressEvent(null, pArgs);
                        }
                    }
                    catch
                    {
                        // UI handlers may throw if form closing — swallow
                    }
                };

                using (var notifier = new EventHandlerNotifier(forward))
                {
                    using (var writer = new IdeationSdfWriter())
                    {
                        writer.Notifier = notifier;
                        writer.SubscribeToProgressDone(forwardProgress);

                        // Written by the worker thread and read by the pump loop once taskFinished
                        // is true. The worker's exception is carried back to this thread through
                        // this variable.
                        Exception workerEx = null;
                        bool taskFinished = false;
                        // A dedicated background thread lets the blocking Wait run while this
                        // thread keeps pumping events. Because IsBackground is set, the thread
                        // does not keep the process alive on exit.
                        var thread = new Thread(() =>
                        {
                            try
                            {
                                var outputArg = new IdeationSdfWriterOutputArg(_output);
                                // Wait(timeout) returns false on timeout without throwing, so a
                                // timed-out write is turned into an error here.
                                if (!writer.WriteMolecules(_molecules, outputArg).Wait(timeout))
                                    throw new TimeoutException("Writing molecules did not complete within the timeout.");
                            }
                            catch (Exception ex)
                            {
                                workerEx = ex;
                            }
                            finally { taskFinished = true; }
                        })
                        { IsBackground = true, Name = "WriteMolecules" };

                        thread.Start();

                        // PUMP LOOP while we are alive
                        while (!taskFinished)
                        {
                            drainNotifications();
                            drainProgresses();
                        }

                        // final flush (in case worker finished between checks)
                        drainNotifications();
                        drainProgresses();

                        // Rethrown on this thread so the outer catch turns it into an error
                        // result. A failed write task surfaces from Wait as an AggregateException,
                        // so ErrorMessage holds the wrapped exception text.
                        if (workerEx != null)
                            throw workerEx;

                        result.IsOk = true;
                        // Reports the size of the list handed to the writer, not a count returned
                        // by the writer.
                        result.NumberOfMoleculesWritten = _molecules.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                result.IsOk = false;
                result.ErrorMessage = ex.ToString();
            }
            finally
            {
                // remove event's handler
                OnProgress -= progressHandler;
                OnNotification -= notifHandler;
            }
            return result;
        }

        /// <summary>
        /// With a CustomLogger, the exception is appended to the message text after a newline. For
        /// example, "X" with an exception becomes "X\n" followed by the exception's ToString().
        /// With log4net, the exception is passed as a separate argument.
        /// </summary>
        void LogError(string message, Exception exception = null)
        {
            var msg = message;
            if (CustomLogger != null)
            {
                if (exception != null)
                    msg = string.Format("{0}\n{1}", msg, exception);

                CustomLogger.Error(msg);
            }
            else
                Logger.Error(message, exception);
        }

        /// <summary>
        /// Falls back to log4net both when no CustomLogger is set and when the CustomLogger has
        /// debug disabled.
        /// </summary>
        void LogDebug(string message)
        {
            if (CustomLogger != null && CustomLogger.IsDebugEnabled)
                CustomLogger.Debug(message);
            else
                Logger.Debug(message);
        }

        /// <summary>
        /// Clears _molecules before anything else, so a failed read leaves the list empty and a
        /// later write produces an empty file rather than old data.
        /// </summary>
        public ReadMoleculesResult ReadMoleculesSync(int timeout = 360000,
            EventHandler<NotificationEventArg> notifHandler = null, EventHandler<ProgressEventArgs> progressHandler = null)
        {
            var readMoleculesResult = new ReadMoleculesResult();
            _molecules.Clear();

            try
            {
                var notifications = new ConcurrentQueue<NotificationEventArg>();
                EventHandler<NotificationEventArg> forward = (sender, arg) =>
                {
                    notifications.Enqueue(arg);
                };

                var progresses = new ConcurrentQueue<ProgressEventArgs>();
                EventHandler<ProgressEventArgs> forwardProgress = (sender, arg) =>
                {
                    progresses.Enqueue(arg);
                };

                // PURE UI DRAINER
                Action drainNotifications = () =>
                {
                    try
                    {
                        // drain the queue and re-raise on the calling thread
                        while (notifications.TryDequeue(out var notifArgs))
                        {
                            RaiseNotificationEvent(null, notifArgs);
                        }
                    }
                    catch
                    {
                        // UI handlers may throw if form closing — swallow
                    }
                };

                Action drainProgresses = () =>
                {
                    try
                    {
                        while (progresses.TryDequeue(out var pArgs))
                        {
                            RaiseProgressEvent(null, pArgs);
                        }
                    }
                    catch
                    {
                        // UI handlers may throw if form closing — swallow
                    }
                };

                using (var notifier = new EventHandlerNotifier(forward))
                {
                    using (var sbdfReader = new IdeationSbdfReader())
                    {
                        // associate events to our handlers
                        OnProgress += progressHandler;
                        OnNotification += notifHandler;

                        sbdfReader.Notifier = notifier;
                        sbdfReader.SubscribeToProgressDone(forwardProgress);

                        // Do the work in a managed worker thread.
                        // Now, wait for that worker to finish, but while waiting, pump the queued events.
                        // 1) start the worker thread
                        var moleculesToAdd = new List<ROMol>();
                        Exception workerEx = null;
                        bool taskFinished = false;
                        var thread = new Thread(() =>
                        {
                            try
                            {
                                // Task -> Result call will block in this thread until completed
                                moleculesToAdd = sbdfReader.ReadMolecules(new IdeationSbdfReaderInputArg(_input)).Result;
                            }
                            catch (Exception ex)
                            {
                                workerEx = ex;
                            }
                            finally { taskFinished = true; }
                        })
                        { IsBackground = true, Name = "ReadMolecules" };

                        thread.Start();

                        // PUMP LOOP while we are alive
                        while (!taskFinished)
                        {
                            drainNotifications();
                            drainProgresses();
                        }

                        // final flush (in case worker finished between checks)
                        drainNotifications();
                        drainProgresses();

                        if (workerEx != null)
                            throw workerEx;

                        // Molecules are added only after the worker has finished without error, so
                        // partial results never reach _molecules.
                        _molecules.AddRange(moleculesToAdd);
                        readMoleculesResult.NumberOfMoleculesRead = _molecules.Count;

                        readMoleculesResult.IsOk = true;
                    }
                }
            }
            catch (Exception ex)
            {
                readMoleculesResult.IsOk = false;
                readMoleculesResult.ErrorMessage = ex.ToString();
            }
            finally
            {
                // remove event's handler
                OnProgress -= progressHandler;
                OnNotification -= notifHandler;
            }

            return readMoleculesResult;
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed, so a failing subscriber cannot abort the
        /// conversion. Later subscribers in the same invocation list are skipped when an earlier
        /// one throws.
        /// </summary>
        void RaiseNotificationEvent(object sender, NotificationEventArg notificationEventArg)
        {
            try
            {
                OnNotification?.Invoke(sender, notificationEventArg);
            }
            catch (Exception ex)
            {
                LogError("Error while invoking notification event", ex);
            }
        }

        void RaiseProgressEvent(object sender, ProgressEventArgs progressEventArg)
        {
            try
            {
                OnProgress?.Invoke(sender, progressEventArg);
            }
            catch (Exception ex)
            {

                LogError("Error while invoking progress event", ex);
            }
        }

        /// <summary>
        /// Unlike the per-call handler arguments, handlers added here stay attached across calls
        /// until Dispose.
        /// </summary>
        public void SubscribeToProgress(EventHandler<ProgressEventArgs> onProgress)
        {
            OnProgress += onProgress;
            _onProgressEventHandlers.Add(onProgress);
        }

        public void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification)
        {
            OnNotification += onNotification;
            _onNotificationEventHandlers.Add(onNotification);
        }

        /// <summary>
        /// Builds a random SDF path inside the validated temp folder. For example, a random name
        /// "ab12cd34.efg" becomes "ab12cd34.sdf".
        /// </summary>
        string GetExportFilePath()
        {
            // SDF-File
            var engineTempFolder = TempPathUtils.ValidateAndGetTempFolder(_tempPath);
            var sdfFileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".sdf";
            var sdfFilePath = Path.Combine(engineTempFolder, sdfFileName);
            LogDebug("Export will be done in " + sdfFilePath);
            return sdfFilePath;
        }
        #endregion
    }
}
