/*
 * Drives a separate converter executable from the client side. The constructor creates three pipe
 * names from fresh GUIDs and starts a heartbeat timer. Start launches the worker with those pipe
 * names inside a JSON argument and connects the RPC client, and Execute then sends READ or WRITE
 * calls carrying Input or Output. The worker pushes PROGRESS and NOTIFICATION messages back over
 * the notification pipe, and OnRequestReceived raises them as events on two event managers.
 * Process runs start, read, write and teardown in that order, while the Sync methods run one call
 * on a background thread and replay its events on the caller's thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Seltezo.Framework.Events;
using Seltezo.Framework.NamedPipe;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Workers;
using Newtonsoft.Json;
using log4net;
using System.Collections.Concurrent;
using Seltezo.MoleculeConverter.Common.Notifiers;

namespace Seltezo.MoleculeConverter.Client
{
    /// <summary>
    /// Implements IRequestListener so the notification server can hand worker messages to
    /// OnRequestReceived.
    /// </summary>
    public class MoleculeConverterProcess : IRequestListener, IMoleculeConverterProcess, IDisposable
    {

        /// <summary>
        /// Output to write
        /// </summary>
        public IWriterOutputArg Output
        {
            // Must be set before Start, because the command line reads its WriterType, and it is
            // sent as the WRITE payload.
            get;
            set;
        }

        /// <summary>
        /// Input to process
        /// </summary>
        public IReaderInputArg Input
        {
            // Must be set before Start, because the command line reads its ReaderType, and it is
            // sent as the READ payload.
            get;
            set;
        }

        /// <summary>
        /// Starts the processor
        /// </summary>
        /// <returns></returns>
        public async Task Start()
        {

            // IsStarted becomes true only after the RPC pipe connects, so a failed Start leaves it
            // false and the next Execute tries the launch again.
            if (!IsStarted)
            {
                Logger.Debug("Start notification server "+_notificationServer.Name);
                // The server start is not awaited, so it runs alongside the worker launch; its
                // Name is handed to the worker as NotificationPipe.
                _notificationServer.StartAsync();
                // The launch and the blocking Connect().Wait() run on a thread-pool thread so the
                // caller can await them.
                await System.Threading.Tasks.Task.Run(() =>
                {

                    try
                    {
                        Logger.Debug("Preparing worker process arguments");
                        // The DTO carries the three GUID pipe names the worker needs: the RPC
                        // pipe, the notification server and the heartbeat pipe.
                        var workerArgs = new TriggeredFromNamedPipeWorkerArgDto
                        {
                            ProcessNamedPipe = _processNamedPipe,
                            NotificationPipe = _notificationServer.Name,
                            HeartBeatPipe = _heartBeatNamedPipe
                        };
                        // The executable is expected in a "Seltezo.MoleculeConverter" subfolder
                        // next to this assembly, and that folder is also its working directory.
                        var path = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "Seltezo.MoleculeConverter");
                        // The -n value selects the notifier the worker uses: Console in debug
                        // mode, PassThrough otherwise.
                        var notifier = _isDebug ? "Console" : "PassThrough";
                        // The JSON of the worker arguments is escaped with JavaScriptStringEncode,
                        // so a quote inside {"ProcessNamedPipe":...} is written as \" and does not
                        // end the quoted -w argument.
                        var startInfo = new ProcessStartInfo(Path.Combine(path, "Seltezo.MoleculeConverter.exe"), "-i \"" + Input.ReaderType + "\" -o \"" + Output.WriterType + "\" -w \"" + HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(workerArgs)) + "\" -n \"" + notifier + "\"")
                        {
                            // Debug mode runs through the shell with a visible window and no
                            // redirection; otherwise output is captured and the window is hidden.
                            // Redirection requires UseShellExecute to be false, which is why the
                            // two flags are always opposites.
                            RedirectStandardError = !_isDebug,
                            RedirectStandardOutput = !_isDebug,
                            UseShellExecute = _isDebug,
                            CreateNoWindow = !_isDebug,
                            WorkingDirectory = path,
                        };
                       
                        startInfo.WindowStyle = _isDebug ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden;

                        Logger.Debug("Starting worker process");
                        _converterProcess = new Process();
                        _converterProcess.StartInfo = startInfo;
                        _converterProcess.Start();

                        // Only detects a worker that has already exited right after Start. Its
                        // output can be read only outside debug mode, because only then are the
                        // streams redirected.
                        if (_converterProcess.HasExited)
                        {
                            string error = "Process has exited too early.";
                            if (!_isDebug)
                            {
                                var output = _converterProcess.StandardOutput.ReadToEnd();
                                var err = _converterProcess.StandardError.ReadToEnd();
                                error += $"\nStandard Output:\n{output}\nStandard Error:\n{err}";
                            }
                            var ex = new ApplicationException(error);
                            Logger.Error(error, ex);
                            _notifier.NotifyError(error, ex);
                            // This throw is caught by the catch below, so the error goes to
                            // _notifier a second time before it reaches the awaiting caller.
                            throw ex;
                        }

                        Logger.Debug($"Connecting to worker process on named pipe "+workerArgs.ProcessNamedPipe);
                        // Blocks this pool thread until the RPC pipe client is connected to the
                        // worker.
                        _processClient.Connect().Wait();
                        IsStarted = true;
                    }
                    catch (Exception ex)
                    {
                        // Every failure, including an early exit, is reported and rethrown, so the
                        // awaited Start faults and IsStarted stays false.
                        _notifier.NotifyError("An error occured during start of the process", ex);
                        throw;
                    }
                });
            }
        }

        /// <summary>
        /// Does the processor has been started ?
        /// </summary>
        public bool IsStarted { get; set; }


        /// <summary>
        /// Execute an action on the Molecule converter worker
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TR"></typeparam>
        /// <param name="method">Method to execute</param>
        /// <param name="payload">payload to send</param>
        /// <param name="timeoutInMs">Timeout of the call in milliseconds</param>
        /// <param name="stopServer">Stop process client after execution</param>
        /// <returns></returns>
        public async Task<TR> Execute<T, TR>(string method, T payload, int timeoutInMs = 360000, bool stopServer = false) where T : class where TR : ResultBase, new()
        {
            // Start is awaited outside the try block, so a launch failure reaches the caller as an
            // exception and is not folded into the result.
            if (!IsStarted)
            {
                await Start();
            }
            // A fresh TR is the fallback result if the call throws before returning one.
            TR result = new TR();
            try
            {
                // The default timeout of 360000 ms is six minutes.
                Logger.Debug($"Making remote procedure call to worker process for {method} with timeout {timeoutInMs} ms");
                result = await _processClient.MakeRemoteProcedureCall<T, TR>(method, payload, timeoutInMs);
                if (!result.IsOk)
                {
                    // A result with IsOk false is turned into an exception so it passes through
                    // the same catch as transport errors.
                    var ex = new ApplicationException(!string.IsNullOrWhiteSpace(result.ErrorMessage) ? result.ErrorMessage : "Unknown error during execution of task. Contact your administrators.");
                    Logger.Error($"Error on remote procedure call for method {method}", ex);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                var message = "Error during execution";
                Logger.Error(message, ex);
                _notifier.NotifyError(message, ex);
                // Errors never leave the try. The result is marked failed and ErrorMessage gets
                // ex.ToString(), which begins with the exception's full type name; the Sync
                // methods test that prefix for OperationCanceledException.
                result.IsOk = false;
                result.ErrorMessage = ex.ToString();
            }
            finally
            {
                // stopServer disconnects only the RPC client; the notification server, the
                // heartbeat and the worker process keep running. An exception from Disconnect is
                // not caught here.
                if (stopServer)
                {
                    Logger.Debug("Disconnecting client");
                    await _processClient.Disconnect();
                }
            }
            return result;
        }

        /// <summary>
        /// Runs read and write in a single process
        /// </summary>
        /// <returns></returns>
        public async Task Process()
        {
            // A local notifier is used here instead of the _notifier field.
            ConsoleNotifier notifier = new ConsoleNotifier();
            try
            {
                Logger.Debug("Starting ...");
                await Start();
                Logger.Debug("Read Molecules");
                // Execute reports failures in its result instead of throwing, so the IsOk of each
                // step is checked and turned into an exception here.
                var readResult = await ReadMolecules();
                if (!readResult.IsOk)
                {
                    string message = !string.IsNullOrWhiteSpace(readResult.ErrorMessage) ? readResult.ErrorMessage : "Unknown error when reading from input. Aborting process";
                    Logger.Error(message);
                    notifier.NotifyError(message);
                    // The message is logged and notified here and again by the catch below, then
                    // rethrown to the caller.
                    throw new ApplicationException(message);
                }
                Logger.Debug("Write Molecules");
                var writeResult = await WriteMolecules();
                if (!writeResult.IsOk)
                {
                    string message = !string.IsNullOrWhiteSpace(writeResult.ErrorMessage) ? writeResult.ErrorMessage : "Unknown error when writing molecules. Aborting process";
                    Logger.Error(message);
                    notifier.NotifyError(message);
                    throw new ApplicationException(message);
                }
            }
            catch (Exception ex)
            {
                string message = "Error during processing";
                Logger.Error(message, ex);
                notifier.NotifyError(message, ex);
                throw;
            }
            finally
            {
                // Cleanup runs after success and after failure. Its own errors are logged but not
                // rethrown, so they never replace the original exception.
                try
                {
                    Logger.Debug("Stopping ...");
                    // The pipes are disconnected before the worker is killed, if it is still
                    // running.
                    await this.Stop();
                    if (_converterProcess != null && !_converterProcess.HasExited)
                    {
                        _converterProcess.Kill();
                    }
                }
                catch (Exception ex)
                {
                    string message = "Error during killing process";
                    Logger.Error(message, ex);
                    notifier.NotifyError(message, ex);
                }
            }
        }


        /// <summary>
        /// Closes the client
        /// </summary>
        private async Task Stop()
        {
            Logger.Debug("Stop listening to notification");
            // The order detaches the message source first, clears both event managers, then closes
            // the heartbeat and RPC clients. The heartbeat timer is not stopped here and keeps
            // ticking until Dispose.
            _notificationServer.UnSubscribeToRequests(this);
            Logger.Debug("Clearing progress notifications");
            _progressEventManager.Clear();
            Logger.Debug("Clearing other notifications");
            _notificationEventManager.Clear();
            Logger.Debug("Disconnecting heartbeat client");
            await this._heartBeatClient.Disconnect();
            Logger.Debug("Disconnecting worker client");
            await _processClient.Disconnect();
        }

        /// <summary>
        /// Writes the molecules into the output
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360000)
        {
            Logger.Debug($"Sending WRITE request");
            // Errors come back inside the returned result, not as exceptions, unless Start itself
            // fails.
            return await Execute<IWriterOutputArg, WriteMoleculesResult>("WRITE", Output, timeout);
        }

        /// <summary>
        /// Reads the molecules from the input
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360000)
        {

            Logger.Debug($"Sending READ request");
            // Errors come back inside the returned result, not as exceptions, unless Start itself
            // fails.
            return await Execute<IReaderInputArg, ReadMoleculesResult>("READ", Input, timeout);
        }


        /// <summary>
        /// Writes Molecules in a synchronous operation. Will wait until operation end before returning the result.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns>Result of the operation</returns>
        public WriteMoleculesResult WriteMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notificationHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            Logger.Debug("Calling synchronous write molecules operation");
            // Concurrent queues are used because events are enqueued on the threads that raise
            // them, while this thread dequeues them.
            var notifications = new System.Collections.Concurrent.ConcurrentQueue<NotificationEventArg>();
            var progresses = new System.Collections.Concurrent.ConcurrentQueue<ProgressEventArg>();

            var notificationAction = new EventHandler<NotificationEventArg>(delegate (object sender, NotificationEventArg arg)
            {
                notifications.Enqueue(arg);
            });
            var progressAction = new EventHandler<ProgressEventArg>(delegate (object sender, ProgressEventArg arg)
            {
                progresses.Enqueue(arg);
            });
            try
            {
                Logger.Debug("Subscribing to notifications");
                _notificationEventManager.Subscribe(notificationAction);
                Logger.Debug("Subscribing to progress notifications");
                _progressEventManager.Subscribe(progressAction);
                bool taskFinished = false;
                WriteMoleculesResult result = null;
                Exception exception = null;

                // The write runs on a background thread that blocks on the task. Meanwhile this
                // thread drains the queues, so the caller's handlers run on the caller's thread
                // and not on the thread that raised the event.
                var thread = new System.Threading.Thread(new ThreadStart(new Action(() =>
                {
                    try
                    {
                        System.Threading.Tasks.Task<WriteMoleculesResult> task = WriteMolecules(timeout);
                        task.Wait();
                        result = task.Result;

                    }
                    catch (Exception ex)
                    {
                        // Only faults that Execute does not fold into its result, such as a failed
                        // Start, end up here; Wait wraps them in an AggregateException.
                        exception = ex;
                    }
                    finally
                    {
                        // Set in finally so the polling loop below ends on success and on failure
                        // alike.
                        taskFinished = true;
                    }
                })));

                // A background thread cannot keep the process alive on its own.
                thread.IsBackground = true;
                thread.Name = "WriteMoleculesSyncThread";
                // Handler exceptions are swallowed. The catch also leaves the loop, and any items
                // still queued are handled on the next pass.
                Action notificationConsumer = new Action(() =>
                {
                    try
                    {
                        while (true)
                        {
                            NotificationEventArg arg;
                            if (!notifications.TryDequeue(out arg))
                            {
                                break;
                            }
                            notificationHandler?.Invoke(this, arg);
                        }
                    }
                    catch { }
                });
                Action progressConsumer = new Action(() =>
                {
                    try
                    {
                        while (true)
                        {
                            ProgressEventArg arg;
                            if (!progresses.TryDequeue(out arg))
                            {
                                break;
                            }
                            progressHandler?.Invoke(this, arg);
                        }
                    }
                    catch { }
                });

                Logger.Debug("Starting worker thread and wait for tasks to be finished or timed out.");
                thread.Start();
                // Polls the queues continuously, with no wait between passes, until the worker
                // thread sets taskFinished.
                while (!taskFinished)
                {
                    progressConsumer();
                    notificationConsumer();
                }
                // One last drain picks up events queued between the final loop check and the end
                // of the task.
                progressConsumer();
                notificationConsumer();

                Logger.Debug("Checking result");
                // A returned result takes precedence over a stored exception. A failed result with
                // a blank ErrorMessage falls through to the exception check and then to the
                // generic error.
                if (result != null)
                {
                    if (result.IsOk)
                    {
                        Logger.Debug($"Result is ok, has written {result.NumberOfMoleculesWritten} molecules to output");
                        return result;
                    }
                    else if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
                    {
                        // Because ErrorMessage starts with the exception type name, a cancelled
                        // call becomes a TimeoutException. The seconds use integer division: the
                        // default 360000 ms gives 360, and 1500 ms gives 1.
                        var ex = !result.ErrorMessage.StartsWith(typeof(OperationCanceledException).FullName) ? new ApplicationException(result.ErrorMessage) : (Exception)new TimeoutException($"Writing output took more than {timeout / 1000} seconds. Real error thrown :\n{result.ErrorMessage}");
                        Logger.Error("An error has occured in the writing process", ex);
                        throw ex;
                    }
                }
                if (exception != null)
                {
                    Logger.Error(exception);
                    throw exception;
                }

                string message = "Unknown exception occured during write of molecules. Please contact your support/administration.";
                Logger.Error(message);
                throw new ApplicationException(message);
            }
            finally
            {
                // Removes the two queueing handlers added above, whether the write succeeded or
                // threw.
                Logger.Debug("Unsubscribing to notifications");
                _notificationEventManager.Unsubscribe(notificationAction);
                Logger.Debug("Unsubscribing to progress notifications");
                _progressEventManager.Unsubscribe(progressAction);

            }
        }

        /// <summary>
        /// Reads molecules in a synchronous operation. Will wait until operation end before returning the result.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns>Result of the operation</returns>
        public ReadMoleculesResult ReadMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notificationHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            // Mirrors WriteMoleculesSync with READ and Input, except that each pass drains
            // notifications before progress events.
            Logger.Debug("Calling synchronous read molecules operation");
            var notifications = new System.Collections.Concurrent.ConcurrentQueue<NotificationEventArg>();
            var progresses = new System.Collections.Concurrent.ConcurrentQueue<ProgressEventArg>();

            var notificationAction = new EventHandler<NotificationEventArg>(delegate (object sender, NotificationEventArg arg)
            {
                notifications.Enqueue(arg);
            });
            var progressAction = new EventHandler<ProgressEventArg>(delegate (object sender, ProgressEventArg arg)
            {
                progresses.Enqueue(arg);
            });
            try
            {
                Logger.Debug("Subscribing to notifications");
                _notificationEventManager.Subscribe(notificationAction);
                Logger.Debug("Subscribing to progress notifications");
                _progressEventManager.Subscribe(progressAction);
                bool taskFinished = false;
                ReadMoleculesResult result = null;
                Exception exception = null;

                Logger.Debug("Starting worker thread and wait for the read task to end");
                var thread = new System.Threading.Thread(new ThreadStart(new Action(() =>
                {
                    try
                    {
                        System.Threading.Tasks.Task<ReadMoleculesResult> task = ReadMolecules(timeout);
                        task.Wait();
                        result = task.Result;
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                    finally
                    {
                        taskFinished = true;
                    }
                })));

                thread.IsBackground = true;
                thread.Name = "ReadMoleculesSyncThread";
                Action notificationConsumer = new Action(() =>
                {
                    try
                    {
                        while (true)
                        {
                            NotificationEventArg arg;
                            if (!notifications.TryDequeue(out arg))
                            {
                                break;
                            }
                            notificationHandler?.Invoke(this, arg);
                        }
                    }
                    catch { }
                });

                Action progressConsumer = new Action(() =>
                {
                    try
                    {
                        while (true)
                        {
                            ProgressEventArg arg;
                            if (!progresses.TryDequeue(out arg))
                            {
                                break;
                            }
                            progressHandler?.Invoke(this, arg);
                        }
                    }
                    catch { }
                });
                thread.Start();
                while (!taskFinished)
                {
                    notificationConsumer();
                    progressConsumer();
                }
                notificationConsumer();
                progressConsumer();

                Logger.Debug("Testing result.");
                if (result != null)
                {
                    if (result.IsOk)
                    {
                        Logger.Debug($"Read operations is OK. {result.NumberOfMoleculesRead} read from the source.");
                        return result;
                    }
                    else if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
                    {
                        // Same prefix test as on the write path; the TimeoutException message
                        // reports timeout/1000 whole seconds.
                        var ex = !result.ErrorMessage.StartsWith(typeof(OperationCanceledException).FullName) ? new ApplicationException(result.ErrorMessage) : (Exception)new TimeoutException($"Reading input took more than {timeout / 1000} seconds. Real error thrown :\n{result.ErrorMessage}");
                        Logger.Error("An error occured during read message", ex);
                        throw ex;
                    }
                }
                if (exception != null)
                {
                    Logger.Error(exception);
                    throw exception;
                }

                string message = "Unknown exception occured during read of molecules. Please contact your support/administration.";
                Logger.Error(message);
                throw new ApplicationException(message);
            }
            finally
            {
                Logger.Debug("Unsubscribing to notifications");
                _notificationEventManager.Unsubscribe(notificationAction);
                Logger.Debug("Unsubcribing to progress notifications");
                _progressEventManager.Unsubscribe(progressAction);
            }
        }

        /// <summary>
        /// Subscribes to progress notifications
        /// </summary>
        /// <param name="onProgress"></param>
        public void SubscribeToProgress(EventHandler<ProgressEventArg> onProgress)
        {
            // Handlers added here are called from OnRequestReceived on whatever thread delivers
            // the worker's message, unlike the handlers passed to the Sync methods.
            _progressEventManager.Subscribe(onProgress);
        }


        /// <summary>
        /// Susbscribes to operational notifications
        /// </summary>
        /// <param name="onNotification"></param>
        public void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification)
        {
            _notificationEventManager.Subscribe(onNotification);
        }

        /// <summary>
        /// Custom logger
        /// </summary>
        public ICustomLogger CustomLogger
        {
            get;
            set;
        }

        /// <summary>
        /// Called by the notification server for each worker message. PROGRESS and NOTIFICATION
        /// payloads are deserialized from JSON and raised on the matching event manager, and any
        /// other method is ignored. A null result, such as from a "null" payload, raises nothing.
        /// Errors are logged and notified but never thrown back to the server.
        /// </summary>
        public void OnRequestReceived(object sender, RequestReceivedEventArg e)
        {
            try
            {
                if (e.Message.Method == "PROGRESS")
                {
                    var obj = JsonConvert.DeserializeObject<ProgressEventArg>(e.Message.Payload);
                    if (obj != null)
                    {
                        _progressEventManager.RaiseEvent(this, obj);
                    }
                }
                else if (e.Message.Method == "NOTIFICATION")
                {
                    var obj = JsonConvert.DeserializeObject<NotificationEventArg>(e.Message.Payload);
                    if (obj != null)
                    {
                        _notificationEventManager.RaiseEvent(this,obj);
                    }
                }
            }
            catch(Exception ex)
            {
                var message = "Error while processing message.";
                Logger.Error(message, ex);
                _notifier.NotifyError(message, ex);
            }
        }

        static readonly ILog Logger = LogManager.GetLogger(typeof(MoleculeConverterProcess));
        /// <summary>
        /// Marks a heartbeat send in progress, so overlapping timer ticks skip instead of piling
        /// up.
        /// </summary>
        bool _heartBeatRunning = false;
        /// <summary>
        /// GUID name of the RPC pipe, passed to the worker and used by _processClient.
        /// </summary>
        string _processNamedPipe;
        /// <summary>
        /// Set by Start and null until then, which Process and Dispose guard against.
        /// </summary>
        Process _converterProcess;
        /// <summary>
        /// GUID-named server that receives PROGRESS and NOTIFICATION messages; its Name becomes the
        /// worker's NotificationPipe.
        /// </summary>
        readonly NamedPipeServer _notificationServer;
        readonly ConsoleNotifier _notifier;
        readonly EventManager<ProgressEventArg> _progressEventManager;
        readonly EventManager<NotificationEventArg> _notificationEventManager;
        bool _disposed;

        #region IDisposable
        /// <summary>
        /// Dispose pattern
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                Logger.Debug("Disposing the client");
                // Any exception silently ends the sequence, so the steps after it, such as killing
                // the worker, are skipped.
                try
                {
                    Logger.Debug("Disposing heartbeat");
                    // The timer goes first so no further heartbeat ticks start during teardown.
                    _heartbeatTimer?.Dispose();
                    Logger.Debug("Disposing notifications server");
                    _notificationServer?.Dispose();
                    Logger.Debug("Disposing progress and notification event manager");
                    _progressEventManager?.Dispose();
                    _notificationEventManager?.Dispose();
                    Logger.Debug("Disposing process client");
                    _processClient?.Dispose();
                    _heartBeatClient?.Dispose();
                    Logger.Debug("Killing process");
                    _converterProcess?.Kill();
                    _converterProcess?.Dispose();
                }
                catch { }
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
        #region MoleculeConverter

        /// <summary>
        /// _processClient carries READ and WRITE calls to the worker; _heartBeatClient only sends
        /// heartbeats.
        /// </summary>
        readonly NamedPipeClient _processClient;
        readonly bool _isDebug;
        readonly Timer _heartbeatTimer;
        readonly string _heartBeatNamedPipe;
        readonly NamedPipeClient _heartBeatClient;
        readonly object _heartBeatLock = new object();

        /// <summary>
        /// Only prepares pipes, event managers and the timer; the worker is not launched until
        /// Start.
        /// </summary>
        public MoleculeConverterProcess(IReaderInputArg input, IWriterOutputArg output, bool isDebug = false)
        {
            Input = input;
            Output = output;
            // Each instance gets fresh GUID pipe names, so separate instances never share a pipe.
            _notificationServer = new NamedPipeServer(Guid.NewGuid().ToString());
            _notificationServer.SubscribeToRequests(this);
            _notifier = new ConsoleNotifier();
            _progressEventManager = new EventManager<ProgressEventArg>();
            _notificationEventManager = new EventManager<NotificationEventArg>();
            _processNamedPipe = Guid.NewGuid().ToString();
            _heartBeatNamedPipe = Guid.NewGuid().ToString();
            _heartBeatClient = new NamedPipeClient(_heartBeatNamedPipe);
            _processClient = new NamedPipeClient(_processNamedPipe);
            _isDebug = isDebug;
            // Fires at once (due time 0), before Start has launched the worker, and then every
            // 30000 ms. The unlocked check lets a tick skip cheaply while a send is running, and
            // the check inside the lock ensures only one tick sends.
            _heartbeatTimer = new Timer(new TimerCallback((o) =>
            {
                if (!_heartBeatRunning)
                {
                    lock (_heartBeatLock)
                    {
                        if (!_heartBeatRunning)
                        {
                            _heartBeatRunning = true;
                            try
                            {
                                Logger.Debug("Sending heartbeat to worker process");
                                // Wait blocks the timer thread until the send completes, which
                                // keeps the flag set for the whole send.
                                _heartBeatClient.SendMessage("HEARTBEAT", new HeartBeatEventArg(), true).Wait();
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                                _notifier.NotifyError("Error while sending heartbeat", ex);
                            }
                            // Reset after the catch so a failed send does not stop later
                            // heartbeats.
                            _heartBeatRunning = false;
                        }
                    }
                }
            }), null, 0, 30000);
        }


        #endregion

    }
}
