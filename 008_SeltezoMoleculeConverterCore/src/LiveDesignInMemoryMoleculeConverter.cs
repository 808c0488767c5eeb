/*
 * Wraps a LiveDesign reader and an SBDF writer around one in-memory molecule list.
 * ReadMoleculesSync fills the list from the LiveDesign input, and WriteMoleculesSync writes that
 * same list to the SBDF file named by the output DTO, so a read must come first for anything to be
 * written. Each sync call runs the reader or writer on a background thread and collects the
 * notifications and progress reports it raises into concurrent queues. The calling thread replays
 * those items through this object's OnNotification and OnProgress events. Failures do not escape
 * the sync methods; they come back as IsOk false with the exception text, and the async methods
 * only move a sync call onto the thread pool.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GraphMolWrap;
using log4net;
using Seltezo.Framework.Path;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Core.Factories;
using Seltezo.MoleculeConverter.Core.Inputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;

namespace Seltezo.MoleculeConverter.Core
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another AppDomain use an instance through a
    /// proxy rather than a copy.
    /// </summary>
    public class LiveDesignInMemoryMoleculeConverter : MarshalByRefObject, IMoleculeConverterProcess
    {
        /// <summary>
        /// log4net logger that LogError falls back to when CustomLogger is null.
        /// </summary>
        internal static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignInMemoryMoleculeConverter));

        private readonly LiveDesignReaderInputArgDto _input;
        private readonly LiveDesignSbdfWriterOutputArgDto _output;
        /// <summary>
        /// Molecules shared between the two operations: ReadMoleculesSync clears and refills the
        /// list, and WriteMoleculesSync reads it. The list stays empty after a failed read because
        /// it is cleared before the read starts.
        /// </summary>
        private readonly List<ROMol> _molecules;
        /// <summary>
        /// Handlers added through SubscribeToProgress and SubscribeToNotification are kept here so
        /// Dispose can detach exactly those; handlers passed to the sync methods are not recorded.
        /// </summary>
        private readonly List<EventHandler<ProgressEventArg>> _onProgressEventHandlers;
        private readonly List<EventHandler<NotificationEventArg>> _onNotificationEventHandlers;

        private readonly string _tempPath;

        /// <summary>
        /// Runs once before the type is first used and adds both the interface's assembly and this
        /// class's assembly to Factory.Instance's catalogs.
        /// </summary>
        static LiveDesignInMemoryMoleculeConverter()
        {
            Factory.Instance.AddCatalog(typeof(IMoleculeConverterProcess).Assembly);
            Factory.Instance.AddCatalog(typeof(LiveDesignInMemoryMoleculeConverter).Assembly);
        }

        public LiveDesignInMemoryMoleculeConverter(LiveDesignReaderInputArgDto input, LiveDesignSbdfWriterOutputArgDto output, string tempPath)
        {
            _input = input;
            _output = output;
            _molecules = new List<ROMol>();
            _onProgressEventHandlers = new List<EventHandler<ProgressEventArg>>();
            _onNotificationEventHandlers = new List<EventHandler<NotificationEventArg>>();
            _tempPath = tempPath;
        }

        #region Public
        public event EventHandler<ProgressEventArg> OnProgress;

        public event EventHandler<NotificationEventArg> OnNotification;


        public ICustomLogger CustomLogger { get; set; }

        /// <summary>
        /// Detaches only the handlers recorded by the SubscribeTo methods, so handlers attached
        /// with += directly on the events stay attached, then clears CustomLogger so later LogError
        /// calls go to log4net.
        /// </summary>
        public void Dispose()
        {
            foreach (var onProgressEventHandler in _onProgressEventHandlers)
            {
                OnProgress -= onProgressEventHandler;
            }
            foreach (var onNotificationEventHandler in _onNotificationEventHandlers)
            {
                OnNotification -= onNotificationEventHandler;
            }
            CustomLogger = null;
        }

        /// <summary>
        /// Runs WriteMoleculesSync on a thread-pool thread with no per-call handlers, so only
        /// handlers already subscribed receive events, and they run on that pool thread. The
        /// default timeout of 360000 ms is six minutes.
        /// </summary>
        public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360000)
        {
            return await Task.Run(() => 
                WriteMoleculesSync(timeout));
        }

        /// <summary>
        /// Read counterpart of WriteMolecules; the awaited ReadMoleculesResult carries any failure
        /// instead of throwing it.
        /// </summary>
        public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360000)
        {   
            return await Task.Run(() => 
                this.ReadMoleculesSync(timeout));
        }
        
        /// <summary>
        /// The per-call handlers are attached for this call only and removed in finally, even on
        /// failure. Passing null for either is allowed because adding or removing a null delegate
        /// leaves the event unchanged. The molecules written are those left in memory by the last
        /// ReadMoleculesSync.
        /// </summary>
        public WriteMoleculesResult WriteMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notifHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            var result = new WriteMoleculesResult();
            try
            {
                OnProgress += progressHandler;
                OnNotification += notifHandler;
                // Any existing file at the output path is removed first; if that delete throws,
                // the catch below turns it into an IsOk false result and the writer never starts.
                if(File.Exists(_output.SbdfFilePath))
                {
                    File.Delete(_output.SbdfFilePath);
                }

                // IMPORTANT FOR LIVEDESIGN USE
                var notifications = new ConcurrentQueue<NotificationEventArg>(); 
            
                // Runs on whichever thread the writer notifies from and only enqueues; the queued
                // items reach OnNotification later through invokeNotifications on the calling
                // thread.
                EventHandler<NotificationEventArg> outputNotificationHandler = (sender, arg) =>
                {
                    notifications.Enqueue(arg);
                };

                var progresses = new ConcurrentQueue<ProgressEventArg>();
                
                
                // Same queuing pattern for the progress reports the writer sends through
                // SubscribeToProgressDone.
                EventHandler<ProgressEventArg> outputProgressHandler = (sender, arg) =>
                {
                    progresses.Enqueue(arg);
                };

                // Empties the queue, raising each item in arrival order with a null sender.
                // RaiseNotificationEvent already catches and logs handler exceptions, and the
                // empty catch stops anything else, such as a failing logger, from escaping. Items
                // left in the queue after such an exception are picked up by the next drain.
                Action invokeNotifications = () =>
                {
                    try
                    {
                        while (notifications.TryDequeue(out NotificationEventArg args))
                        {
                            RaiseNotificationEvent(null, args);
                        }
                    }
                    catch{}
                };
                
                Action invokeProgresses = () =>
                {
                    try
                    {   
                        while (progresses.TryDequeue(out ProgressEventArg args))
                        {
                            RaiseProgressEvent(null, args);
                        }
                    }
                    catch{}
                };

                // The notifier and the writer are disposed when this block exits, which happens
                // only after the worker thread has set taskFinished.
                using (var eventNotifier = new EventHandlerNotifier(outputNotificationHandler))
                using (var sbdfWriter = new LiveDesignSbdfWriter())
                {
                    // With this assignment, notifications from the writer go through eventNotifier
                    // into the notifications queue.
                    sbdfWriter.Notifier = eventNotifier;
                    sbdfWriter.SubscribeToProgressDone(outputProgressHandler);
                    
                    // The worker thread writes these two locals and this thread reads them after
                    // the wait loop, which is how an exception crosses from the worker back to the
                    // caller.
                    Exception workerEx = null;
                    var taskFinished = false;
                    // A dedicated background thread, which does not keep the process alive at
                    // shutdown, runs the writer and blocks on its task while this thread pumps
                    // events.
                    var thread = new Thread(() =>
                                 {
                                     try
                                     {
                                         // Wait(timeout) only bounds how long this thread blocks;
                                         // when it expires the run is reported as failed.
                                         if (!sbdfWriter.WriteMolecules(_molecules, new LiveDesignSbdfWriterOutputArg(_output)).Wait(timeout))
                                         {
                                             // Example: with the default 360000, a write still
                                             // running after six minutes ends here, and the
                                             // TimeoutException text becomes the result's
                                             // ErrorMessage.
                                             throw new TimeoutException("Writing molecules did not finish within the timeout.");
                                         }
                                     }
                                    catch (Exception ex)
                                    {
                                        // A writer failure arrives here wrapped in an
                                        // AggregateException by Wait; a timeout arrives as the
                                        // TimeoutException thrown above.
                                        workerEx = ex;
                                    }
                                    finally
                                     {
                                         // Set in finally so the wait loop ends on success,
                                         // timeout and failure alike.
                                         taskFinished = true;
                                     }
                                 }) { IsBackground = true, Name = nameof(WriteMolecules) };
                    thread.Start();
                    // The calling thread keeps draining both queues until the worker finishes, so
                    // subscribers see notifications and progress while the write is still running.
                    while (!taskFinished)
                    {
                        invokeNotifications();
                        invokeProgresses();
                    }
                    
                    // One more drain delivers items queued between the last loop pass and
                    // taskFinished being set.
                    invokeNotifications();
                    invokeProgresses();
                    
                    if (workerEx != null)
                    {
                        // Rethrowing sends the worker's exception to the outer catch, which turns
                        // it into an IsOk false result.
                        throw workerEx; 
                    }
                    
                    result.IsOk = true;
                    // This is the size of the in-memory list. For example, it is 250 if the last
                    // read returned 250 molecules, and 0 if the most recent read failed or none
                    // has run.
                    result.NumberOfMoleculesWritten =  _molecules.Count;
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
        /// When CustomLogger is set, the exception text is appended after a newline and sent as a
        /// single string. Without CustomLogger, log4net receives the message and the exception
        /// separately.
        /// </summary>
        private void LogError(string message, Exception exception = null)
        {
            var composedError = message;
            if (CustomLogger != null)
            {
                if(exception != null)
                {
                    composedError = $"{composedError}\n{exception}";
                }
                CustomLogger.Error(composedError);
                return;
            }
            Logger.Error(message, exception);
        }

        private void LogDebug(string message)
        {
            if (CustomLogger != null && CustomLogger.IsDebugEnabled)
            {
                CustomLogger.Debug(message);
                return;
            }
            Logger.Debug(message);
        }

        /// <summary>
        /// The in-memory list is cleared before anything else, so a failed read leaves it empty
        /// rather than holding the previous molecules.
        /// </summary>
        public ReadMoleculesResult ReadMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notifHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            var result = new ReadMoleculesResult();
            _molecules.Clear();

            try
            {
                
                // IMPORTANT FOR LIVEDESIGN USE
                var notifications = new ConcurrentQueue<NotificationEventArg>(); 
                
                
                EventHandler<NotificationEventArg> outputNotificationHandler = (sender, arg) =>
                {
                    notifications.Enqueue(arg);
                };

                var progresses = new ConcurrentQueue<ProgressEventArg>();
                
                
                EventHandler<ProgressEventArg> outputProgressHandler = (sender, arg) =>
                {
                    progresses.Enqueue(arg);
                };

                Action invokeNotifications = () =>
                {
                    try
                    {
                        while (notifications.TryDequeue(out NotificationEventArg args))
                        {
                            RaiseNotificationEvent(null, args);
                        }
                    }
                    catch{}
                };
                
                Action invokeProgresses = () =>
                {
                    try
                    {   
                        while (progresses.TryDequeue(out ProgressEventArg args))
                        {
                            RaiseProgressEvent(null, args);
                        }
                    }
                    catch{}
                };

                using (var eventNotifier = new EventHandlerNotifier(outputNotificationHandler))
                using (var liveDesignReader = new LiveDesignReader())
                {
                    // The per-call handlers are attached only after the notifier and the reader
                    // are both created; if either constructor throws, finally still removes them,
                    // which leaves the events unchanged.
                    OnProgress += progressHandler;
                    OnNotification += notifHandler;
                    liveDesignReader.Notifier = eventNotifier;
                    liveDesignReader.SubscribeToProgressDone(outputProgressHandler);

                    
                    // Starts empty and is replaced by the reader's list on success; it is added to
                    // _molecules only after the worker has finished without an exception.
                    List<ROMol> moleculesToAdd = new List<ROMol>();
                    bool taskFinished = false;
                    Exception workerEx = null;
                    var thread = new Thread(() =>
                                 {
                                     try
                                     {
                                         // Result blocks this worker thread until the read task
                                         // ends and wraps a reader failure in an
                                         // AggregateException, which becomes workerEx.
                                         moleculesToAdd = liveDesignReader.ReadMolecules(new LiveDesignReaderInputArg(_input)).Result;
                                     }
                                     catch (Exception ex)
                                     {
                                         workerEx = ex;
                                     }
                                     finally
                                     {
                                         taskFinished = true;
                                     }
                                 }) { IsBackground = true, Name = nameof(ReadMolecules) };
                    thread.Start();
                    // Same draining loop and final drain as in WriteMoleculesSync, so read
                    // progress reaches subscribers on the calling thread.
                    while (!taskFinished)
                    {
                        invokeNotifications();
                        invokeProgresses();
                    }
                    
                    invokeNotifications();
                    invokeProgresses();

                    if (workerEx!= null)
                    {
                        throw workerEx; 
                    }
                    // Example: a read returning 120 molecules gives NumberOfMoleculesRead 120,
                    // since the list was cleared at the start.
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
            finally
            {
                OnProgress -= progressHandler;
                OnNotification -= notifHandler;
            }

            return result;
        }

        #endregion

        #region Private

        /// <summary>
        /// Calls every subscriber with the given sender, which the drains pass as null. An
        /// exception from one handler is logged and skips the remaining handlers of that
        /// invocation, but the drain continues with the next item.
        /// </summary>
        private void RaiseNotificationEvent(object sender, NotificationEventArg notificationEventArg)
        {
            try
            {
                OnNotification?.Invoke(sender, notificationEventArg);
            }
            catch (Exception e)
            {
                LogError("Error while invoking notification event", e);
            }
        }

        /// <summary>
        /// Progress counterpart of RaiseNotificationEvent, with the same logging of handler
        /// exceptions.
        /// </summary>
        private void RaiseProgressEvent(object sender, ProgressEventArg progressEventArg)
        {
            try
            {
                OnProgress?.Invoke(sender, progressEventArg);
            }
            catch (Exception e)
            {
                LogError("Error while invoking progress event", e);
            }
        }
        #endregion

        /// <summary>
        /// Attaches the handler and records it for Dispose; subscribing the same handler twice adds
        /// it twice to both the event and the list.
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
            var tempDirPath = TempPathUtils.ValidateAndGetTempFolder(_tempPath); 
            var fileName = $"{Path.GetFileNameWithoutExtension(Path.GetRandomFileName())}.sdf";
            var exportFilePath = Path.Combine(tempDirPath, fileName);
            LogDebug($"Export will be done in {exportFilePath}");
            return exportFilePath;
        }
    }
}
