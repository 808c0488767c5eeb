/*
 * Runs the converter as a long-lived server driven over named pipes. Process validates a
 * TriggeredFromNamedPipeWorkerArg, connects a client to the notification pipe, and starts a
 * heartbeat server and a process server that both route requests to OnRequestReceived; it then
 * awaits the process server until it stops. READ, WRITE and HEARTBEAT requests are dispatched
 * through a routing table. READ stores molecules in Molecules and a later WRITE hands that same
 * list to the writer, so a write relies on an earlier read. Notifier messages and reader or writer
 * progress are queued and sent to the client by two background threads, and READ and WRITE wait
 * for those queues before replying. A timer compares the time since the last heartbeat with the
 * alert period and disposes the worker when the client has gone quiet.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.Framework.NamedPipe;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using GraphMolWrap;
using log4net;
using Newtonsoft.Json;
using Seltezo.MoleculeConverter.Inputs;
using Seltezo.MoleculeConverter.Outputs;
using Seltezo.MoleculeConverter.Common.Notifiers;

namespace Seltezo.MoleculeConverter
{
    /// <summary>
    /// Exported under the contract name "TriggeredFromNamedPipe", which matches the WorkerType its
    /// argument class sets, and also as a plain IWorker. NonShared gives each import its own
    /// queues, threads and pipes.
    /// </summary>
    [Export("TriggeredFromNamedPipe", typeof(IWorker)), Export(typeof(IWorker)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class TriggeredFromNamedPipeWorker : WorkerBase, IRequestListener
    {
        #region Properties

        /// <summary>
        /// Maps a request's Method string to its handler. The default comparer is case-sensitive,
        /// so "read" finds no entry and that request gets no response payload.
        /// </summary>
        Dictionary<string, Func<string, Task<ResultBase>>> _routings;

        /// <summary>
        /// Client on the notification pipe, used by both publish loops. It is null when connecting
        /// failed, and the loops then dequeue items and drop them.
        /// </summary>
        NamedPipeClient _notifierToClient;
             
        /// <summary>
        /// Filled from Notifier.NotificationDone on any thread and drained by PublishNotifications;
        /// the concurrent queue lets producers and the single consumer work without a lock.
        /// </summary>
        ConcurrentQueue<NotificationEventArg> _notifications = new ConcurrentQueue<NotificationEventArg>();

        /// <summary>
        /// Cancelled only in Dispose. Cancelling ends the notification loop and also releases READ
        /// and WRITE from waiting for this queue to empty.
        /// </summary>
        CancellationTokenSource _cancelNotificationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Progress events from the current reader and the current writer share this queue; the
        /// token source below plays the same role as the notification one.
        /// </summary>
        ConcurrentQueue<ProgressEventArg> _progresses = new ConcurrentQueue<ProgressEventArg>();
        CancellationTokenSource _cancelProgressTokenSource = new CancellationTokenSource();

        private static readonly ILog Logger = LogManager.GetLogger(typeof(TriggeredFromNamedPipeWorker));
        /// <summary>
        /// If 'true', server will listen to request else it ends the main loop
        /// </summary>
        private bool _checkRunning = false;

        /// <summary>
        /// The registered readers
        /// </summary>
        private IMoleculesReader _moleculesReader;

        /// <summary>
        /// The registered writer
        /// </summary>
        private IMoleculesWriter _moleculesWriter;

        /// <summary>
        /// The process server used to ensure the molecule converter process communication with external program
        /// </summary>
        NamedPipeServer _processServer;

        /// <summary>
        /// The heart beat server used to ensure the molecule converter process is alive
        /// </summary>
        NamedPipeServer _heartBeatServer;

        /// <summary>
        /// The door to lock the check between heartbeat and kill the process
        /// </summary>
        private readonly object _checkLock = new object();

        /// <summary>
        /// The molecules read by the last read request
        /// </summary>
        public List<ROMol> Molecules { get; set; }

        /// <summary>
        /// The time of the last heart beat sent by the client .
        /// </summary>
        DateTime _lastHeartBeat;

        /// <summary>
        /// Timer to check the last heart beat received and then kill the notification process
        /// </summary>
        Timer _heartBeatTimer;        
        
        /// <summary>
        /// in seconds , the period to send the heartbeat check on the client side
        /// </summary>
        internal int HeartBeatCheckPeriodInSeconds;        
        
        /// <summary>
        /// in seconds , the tolerance for a client to send it's hearbeat
        /// </summary>
        internal int HeartBeatAlertPeriodInSeconds;        
        
        /// <summary>
        /// The thread running the async notification publication
        /// </summary>
        private Thread _publishNotificationThread;
             
        /// <summary>
        /// The thread running the async progress publication
        /// </summary>
        private Thread _publishProgressThread;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new <see cref="TriggeredFromNamedPipeWorker"/>
        /// </summary>
        public TriggeredFromNamedPipeWorker()
        {
            Logger.Debug($"Creation of {typeof(TriggeredFromNamedPipeWorker).Name} worker");
            Molecules = new List<ROMol>();

            // Each handler receives the raw request payload. READ and WRITE pass it on as argument
            // JSON to the reader or writer, and HEARTBEAT parses it as a HeartBeatEventArg.
            _routings = new Dictionary<string, Func<string, Task<ResultBase>>>
            {
                { "READ", ReadMolecules },
                { "WRITE", WriteMolecules },
                { "HEARTBEAT",UpdateHeartBeat }
            };

	    // Starting the clock at construction gives the client the full alert period to send a
	    // first heartbeat before the timer disposes the worker; the default is 120 s.
	    _lastHeartBeat = DateTime.Now;
	    // These defaults match TriggeredFromNamedPipeWorkerArg, and Process replaces them with the
	    // configured values.
	    HeartBeatCheckPeriodInSeconds = 60;
	    HeartBeatAlertPeriodInSeconds = 120;
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Timer callback that disposes the worker when the time since the last heartbeat exceeds
        /// the alert period. With the defaults a check runs every 60 s. A heartbeat stamped 130 s
        /// ago gives 130 &gt; 120, so the worker is disposed; one stamped 90 s ago is reported as
        /// ok.
        /// </summary>
        private void CheckLastHeartBeatReceived(object state)
        {

            bool callCheck = false;
            // The flag is claimed under the lock so that a second timer callback does not run a
            // check while one is in progress. A callback that finds the flag already set returns
            // before the try block and leaves the flag alone.
            lock (_checkLock)
            {
                if (!_checkRunning)
                {
                    _checkRunning = true;
                    callCheck = true;
                }
            }
            if (_checkRunning && !callCheck)
            {
                return;
            }
            try
            {
                var mes = "Checking heartbeat state";
                Logger.Debug(mes);
                Notifier?.NotifyInfo(mes);

                // _lastHeartBeat holds the Timestamp sent by the client rather than the time of
                // receipt, so the client's clock is compared against this machine's DateTime.Now.
                if ((DateTime.Now - _lastHeartBeat).TotalSeconds > HeartBeatAlertPeriodInSeconds)
                {
                    // A period of -1 (Timeout.Infinite) ends the periodic checks before the worker
                    // disposes itself.
                    _heartBeatTimer.Change(0, -1);

                    mes = $"No heartbeat received in {HeartBeatAlertPeriodInSeconds} second(s). Disposing the worker.";
                    Notifier?.NotifyWarning(mes, null);

                    Dispose();
                }
                else
                {
                    mes = "Heartbeat ok";
                    Logger.Debug(mes);
                    Notifier?.NotifyInfo(mes);
                }
            }
            catch (Exception ex)
            {
                Notifier?.NotifyError("Error while checking heartbeat",ex);
            }
            finally
            {
		// Cleared in finally so the next tick can check again, even after this check threw.
		_checkRunning = false;
            }
        }

        /// <summary>
        /// HEARTBEAT handler that stores the client-supplied timestamp. A payload that deserializes
        /// to null leaves the last heartbeat unchanged. A malformed payload is reported locally,
        /// and the handler still returns a completed task with ResultBase.None.
        /// </summary>
        private Task<ResultBase> UpdateHeartBeat(string arg)
        {
            try
            {
                Logger.Debug("Heartbeat update received.");
                var hb = JsonConvert.DeserializeObject<Seltezo.MoleculeConverter.Common.Workers.HeartBeatEventArg>(arg);
                if (hb != null)
                {
                    _lastHeartBeat = hb.Timestamp;
                    var mes = string.Format("heartbeat received : {0}", _lastHeartBeat);
                    Notifier.NotifyInfo(mes);
                    Logger.Debug(mes);
                }
            }
            catch (Exception ex)
            {
                var mes = "Error while receiving heartbeat";
                Logger.Error(mes, ex);
                Notifier.NotifyError(mes, ex);
            }
            return Task.FromResult(ResultBase.None);
        }
        
        /// <summary>
        /// Consumer loop that runs on its own background thread. Each pass sends one queued
        /// notification as "NOTIFICATION", or sleeps 500 ms when the queue is empty. The token is
        /// checked only between passes, and send failures are discarded so one failed message does
        /// not end the loop.
        /// </summary>
        public async Task PublishNotifications(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (_notifications.TryDequeue(out var notification))
                {
                    try
                    {
                        if (_notifierToClient != null)
                        {
                            await _notifierToClient.SendMessage<NotificationEventArg>("NOTIFICATION", notification);
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    //We let some time to produce notification
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Same loop for progress, sent as "PROGRESS". Here send errors are logged and written to
        /// the console rather than discarded silently.
        /// </summary>
        public async Task PublishProgress(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (_progresses.TryDequeue(out var progress))
                {
                    try
                    {
                        if (_notifierToClient != null)
                        {
                            await _notifierToClient.SendMessage<ProgressEventArg>("PROGRESS", progress);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error on sending progress", ex);
                        Console.WriteLine($"Error on sending progress:\n {ex}");
                    }
                }
                else
                {
                    //We let some time to produce progress
                    Thread.Sleep(500);
                }
            }
        }
        #endregion
	
	#region Process request

        /// <summary>
        /// WRITE handler that passes the payload, as writer argument JSON, together with the
        /// molecules kept from the last READ. Progress the writer raises during the call goes to
        /// the progress queue.
        /// </summary>
        private async Task<ResultBase> WriteMolecules(string arg)
        {
            var mes = "Starting writing molecules.";
            Logger.Debug(mes);
            Notifier.NotifyInfo(mes);

            var result = new WriteMoleculesResult();
            try
            {
                // Before any READ, Molecules is the empty list from the constructor, so the writer
                // is still called, with zero molecules.
                if (Molecules!= null)
                {
                    Logger.Debug("Has molecules to write, starting write operation with the writer of type " + MoleculesWriter.GetType().Name);
                    await MoleculesWriter.WriteMolecules(Molecules, arg);
                    result.NumberOfMoleculesWritten = Molecules.Count;
                    result.IsOk = true;
                }
            }
            catch (Exception ex)
            {
                var mes1 = "Error while writing molecules";
                Logger.Error(mes1, ex);
                Notifier.NotifyError(mes1, ex);
                result.IsOk = false;
                result.ErrorMessage = ex.ToString();
            }
            //wait here until all notifications and progress are sent, unless publishing was cancelled
            while (_progresses.Any() && !_cancelProgressTokenSource.IsCancellationRequested)
            {
                // Polls every second until the publisher thread has drained the queue, so the
                // reply reaches the client only after its progress messages. Cancellation in
                // Dispose ends the wait early.
                Thread.Sleep(1000);
            }

            while (_notifications.Any() && !_cancelNotificationTokenSource.IsCancellationRequested)
            {
                // Same wait for notifications, which includes any error notification raised above.
                Thread.Sleep(1000);
            }
            return result;
        }

        /// <summary>
        /// READ handler that replaces Molecules with what the reader returns for the payload. When
        /// no reader is registered, IsOk is still true and the count is that of the molecules
        /// already held, 0 for the constructor's empty list.
        /// </summary>
        private async Task<ResultBase> ReadMolecules(string arg)
        {
            var mes = "Starting reading molecules.";
            Logger.Debug(mes);
            Notifier.NotifyInfo(mes);

            var result = new ReadMoleculesResult();
            try
            {
                if (MoleculesReader != null)
                {
                    Logger.Debug("Starting read operations with reader of type " + MoleculesReader.GetType().Name);
                    Molecules = await MoleculesReader.ReadMolecules(arg);
                }
                result.NumberOfMoleculesRead = Molecules.Count;
                result.IsOk = true;

            }
            catch (Exception ex)
            {
                var mes1 = "Error during reading molecules";
                Logger.Error(mes1, ex);
                Notifier.NotifyError(mes1, ex);
                result.IsOk = false;
                result.ErrorMessage = ex.ToString();
            }
            //wait here until all notifications and progress are sent, unless publishing was cancelled
            while (_progresses.Any() && !_cancelProgressTokenSource.IsCancellationRequested)
            {
                Thread.Sleep(1000);
            }

            while (_notifications.Any() && !_cancelNotificationTokenSource.IsCancellationRequested)
            {
                Thread.Sleep(1000);
            }
            return result;
        }

	#endregion

        #region Override

        /// <summary>
        /// Only workerArgs is used here, deserialized as TriggeredFromNamedPipeWorkerArg; reader
        /// and writer arguments arrive later in the READ and WRITE payloads. A JSON "null" gives a
        /// null configuration, which the typed overload rejects.
        /// </summary>
        public override async Task Process(string inputArgs, string outputArgs, string workerArgs)
        {
            var configuration = JsonConvert.DeserializeObject<TriggeredFromNamedPipeWorkerArg>(workerArgs);

            Logger.Debug("Starting process with configuration :");
            Logger.Debug(JsonConvert.SerializeObject(configuration, Formatting.Indented));

            await Process(null,null,configuration);
        }

        /// <summary>
        /// Sets up the pipes, publishers and timer, then awaits the process server. The returned
        /// task completes only when that server's Start returns, after which both servers are
        /// disposed. A configuration that is invalid or of the wrong type is reported through
        /// Notifier and thrown.
        /// </summary>
        public override async Task Process(IReaderInputArg input = null, IWriterOutputArg output = null, Common.Workers.IWorkerArg worker = null)
        {
            if (worker is TriggeredFromNamedPipeWorkerArg configuration)
            {
                if(configuration.TryValidate(out var validationException))
                {
                    _processServer = null;
                    // The configured periods replace the constructor defaults before the timer is
                    // created below, so the timer uses them from its first tick.
                    HeartBeatCheckPeriodInSeconds = configuration.HeartBeatCheckPeriodInSeconds;
                    HeartBeatAlertPeriodInSeconds = configuration.HeartBeatAlertPeriodInSeconds;
                    try
                    {
                        string message = $"Connecting to notification pipe {configuration.NotificationPipe} as notification producer.";
                        Logger.Debug(message);
                        Notifier.NotifyInfo(message);
                        // A failed connection is logged but not fatal: _notifierToClient becomes
                        // null and the publishers discard what they dequeue.
                        try
                        {
                            _notifierToClient = new NamedPipeClient(configuration.NotificationPipe);
                            await _notifierToClient.Connect(configuration.NotificationPipe);
                            message = $"Connected to notification pipe {configuration.NotificationPipe}";
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Error during connection to notification pipe {configuration.NotificationPipe}", ex);
                            _notifierToClient = null;
                        }
                        // From here on, every Notifier message, including the ones below, is also
                        // queued for the client.
                        Notifier.NotificationDone += OnNotificationDone;

                        message = $"Start beating the heart on named pipe {configuration.HeartBeatPipe}";
                        Logger.Debug(message);
                        Notifier.NotifyInfo(message);

                        // The heartbeat server subscribes the same listener as the process server,
                        // so requests on either pipe go through OnRequestReceived and the same
                        // routing table.
                        _heartBeatServer = new NamedPipeServer(configuration.HeartBeatPipe);

                        // we listen(need a client) with this 
                        _heartBeatServer.SubscribeToRequests(this);
                        // StartAsync is not awaited: the heartbeat pipe serves in the background
                        // while this method awaits the process server.
                        _heartBeatServer.StartAsync();

                        message = $"Start Listening for work {configuration.ProcessNamedPipe}";
                        Logger.Debug(message);
                        Notifier.NotifyInfo(message);

                        _processServer = new NamedPipeServer(configuration.ProcessNamedPipe);                        
                        _processServer.SubscribeToRequests(this);

                        // setup th thread async for notification publication because writting on the input pipe is blocking
                        _publishNotificationThread = new Thread(() => { var t = PublishNotifications(_cancelNotificationTokenSource.Token); t.Wait(); }) { IsBackground = true };

                        Logger.Debug("Start notification thread for async notifications");
                        // Each publisher runs on a dedicated background thread that blocks on its
                        // async loop, so the thread does not keep the process alive on its own.
                        _publishNotificationThread.Start();

                        _publishProgressThread = new Thread(() => { var t = PublishProgress(_cancelProgressTokenSource.Token); t.Wait(); }) { IsBackground = true };
                        _publishProgressThread.Start();

                        // setup the timer to check the heart beat
                        // need to check the hearbeat and autokill if no hearbeat found during waiting time


                        _heartBeatTimer = new Timer(CheckLastHeartBeatReceived, null, 0, HeartBeatCheckPeriodInSeconds * 1000);

                        // The timer's due time of 0 above makes the first heartbeat check run at
                        // once. Its period is the seconds times 1000, so 60 000 ms by default.
                        // This await keeps Process open for as long as the process server runs.
                        await _processServer.Start();

                        message = $"Stop Listening {configuration.ProcessNamedPipe}";
                        Logger.Debug(message);
                        Notifier.NotifyInfo(message);
                        
                    }
                    catch (Exception ex)
                    {
                        string message = $"Error during process";
                        Logger.Error(message, ex);
                        Notifier.NotifyError(message, ex);
                        // The exception is rethrown to the caller, and the finally block still
                        // disposes both servers.
                        throw;
                    }
                    finally
                    {
                        // Only the servers are released here; the timer, the notification client
                        // and the publisher threads are released by Dispose.
                        _heartBeatServer?.Dispose();
                        _processServer?.Dispose();
                    }
                }
                else
                {
                    // An invalid configuration throws the exception that TryValidate produced.
                    if (validationException != null)
                    {
                        string message = $"Error on validate argument";
                        Logger.Error(message, validationException);
                        Notifier.NotifyError(message, validationException);
                        throw validationException;
                    }

                    string noConfigurationMessage = $"No configuration send to the TriggeredFromNamedPipeWorker. Needs configuration to start listening server.";
                    ArgumentException noConfigurationException = new ArgumentException(noConfigurationMessage);
                    Logger.Error(noConfigurationMessage, noConfigurationException);
                    Notifier.NotifyError(noConfigurationMessage, noConfigurationException);
                    throw noConfigurationException;
                }
            }
            else
            {
                // Any other worker argument type, null included, is rejected.
                string message = $"Worker configuration is not for TriggeredFromNamedPipeWorkerArg";
                ArgumentException ex = new ArgumentException(message);
                Logger.Error(message, ex);
                Notifier.NotifyError(message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Bridges Notifier.NotificationDone to the notification queue and runs on whatever thread
        /// raised the notification.
        /// </summary>
        private void OnNotificationDone(object sender, NotificationEventArg e)
        {
            try
            {
                _notifications.Enqueue(e);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while enqueuing notification", ex);
            }
        }

        /// <summary>
        /// Gets or sets the registered record reader.
        /// </summary>
        /// <value>The field layout reader.</value>
        public override IMoleculesReader MoleculesReader
        {
            get => _moleculesReader;
            // The subscription moves with the value: the old reader is detached first so its
            // events stop reaching the queue, and assigning null leaves no reader subscribed.
            set
            {
                if (_moleculesReader != null)
                {
                    _moleculesReader.ProgressDone -= OnMoleculesStepProgressDone;
                }

                _moleculesReader = value;

                if (_moleculesReader != null)
                {
                    _moleculesReader.ProgressDone += OnMoleculesStepProgressDone;
                }
            }
        }

        /// <summary>
        /// Shared handler for reader and writer progress. It only enqueues, so the reader or writer
        /// raising the event is not held up by pipe writes.
        /// </summary>
        private void OnMoleculesStepProgressDone(object sender, ProgressEventArg e)
        {
            try
            {
                _progresses.Enqueue(e);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while enqueuing progress", ex);
            }
        }

        /// <summary>
        /// Changes the check period at runtime. Change with due time 0 runs a check at once and
        /// then repeats at the new period; for example, 30 gives checks every 30 000 ms. Before
        /// Process creates the timer, only the field changes, and Process then overwrites it with
        /// the configured value.
        /// </summary>
        internal void SetHeartBeatCheckPeriod(int checkPeriodInSeconds)
        {
            HeartBeatCheckPeriodInSeconds = checkPeriodInSeconds;
            if (_heartBeatTimer != null)
            {
                _heartBeatTimer.Change(0, HeartBeatCheckPeriodInSeconds * 1000);
            }
        }

        /// <summary>
        /// Gets or sets the registered record writer.
        /// </summary>
        /// <value>The field layout writer.</value>
        public override IMoleculesWriter MoleculesWriter
        {
            get => _moleculesWriter;
            // Same subscription swap as MoleculesReader, so reader and writer progress end up in
            // one queue.
            set
            {
                if (_moleculesWriter != null)
                {
                    _moleculesWriter.ProgressDone -= OnMoleculesStepProgressDone;
                }

                _moleculesWriter = value;

                if (_moleculesWriter != null)
                {
                    _moleculesWriter.ProgressDone += OnMoleculesStepProgressDone;
                }
            }
        }


        /// <summary>
        /// Gets a value indicating when the last heartbeat was received
        /// </summary>
        public DateTime LastHeartBeat
        {
            get
            {
                return _lastHeartBeat;
            }
        }
        #endregion
    
        #region Implementation of IRequestListener

        /// <summary>
        /// Runs the routed handler on the pipe server's callback and blocks on its task, then
        /// serializes the result into ResponsePayload. An unknown method or a null message leaves
        /// ResponsePayload untouched.
        /// </summary>
        public void OnRequestReceived(object sender, RequestReceivedEventArg e)
        {
            Logger.Debug("Receiving request : ");
            if (e.Message!= null)
            {
                Logger.Debug($"Method : {e.Message.Method}");
            }
            else
            {
                Logger.Warn("No message !");
            }
            
            if (e.Message != null)
            {
                if (_routings.TryGetValue(e.Message.Method, out var action))
                {
                    var task = action(e.Message.Payload);
                    // If a handler faults, Wait throws an AggregateException out of this method
                    // and ResponsePayload stays unset. READ and WRITE catch their own errors and
                    // return IsOk false with the exception text.
                    task.Wait();
                    if (task.IsCompleted || task.IsFaulted)
                    {
                        // A null result gives a null payload rather than the JSON text "null".
                        e.Message.ResponsePayload = task.Result != null ? JsonConvert.SerializeObject(task.Result) : null;
                    }
                }
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Writes a default configuration with freshly generated GUID pipe names, so each call
        /// names a different set of pipes. The indented UTF-8 JSON replaces any existing worker arg
        /// file.
        /// </summary>
        public override void CreateArgFile()
        {
            TriggeredFromNamedPipeWorkerArg workerArgs = new TriggeredFromNamedPipeWorkerArg();
            if (System.IO.File.Exists(WorkerBase.DefaultArgFile))
            {
                System.IO.File.Delete(WorkerBase.DefaultArgFile);
            }
            System.IO.File.WriteAllText(WorkerBase.DefaultArgFile, JsonConvert.SerializeObject(workerArgs, Formatting.Indented), System.Text.Encoding.UTF8);
        }
                
        /// <summary>
        /// The tokens are cancelled first so the publish loops exit and any READ or WRITE handler
        /// waiting on the queues can return. The servers are stopped and disposed next, and then
        /// the client, the timer and the threads are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                var mes = "Canceling notification and progress thread";
                Logger.Debug(mes);
                _cancelNotificationTokenSource.Cancel();
                _cancelProgressTokenSource.Cancel();

                mes = "Disposing heartbeat";
                Logger.Debug(mes);
                Notifier.NotifyInfo(mes);
                _heartBeatServer?.Stop();
                _heartBeatServer?.Dispose();

                mes = "Disposing process";
                Logger.Debug(mes);
                Notifier.NotifyInfo(mes);

                _processServer?.Stop();
                _processServer?.Dispose();

                _notifierToClient?.Dispose();
                _heartBeatTimer?.Dispose();
                // A publisher thread that is still alive after cancellation, for example while
                // sleeping in its 500 ms pause, is aborted.
                if (_publishNotificationThread != null && _publishNotificationThread.IsAlive)
                {
                    _publishNotificationThread?.Abort();
                }
                if (_publishProgressThread != null && _publishProgressThread.IsAlive)
                {
                    _publishProgressThread?.Abort();
                }
            }

            // Set on both paths, so a second call returns at the top without touching members that
            // were already released.
            _disposed = true;
        }
        #endregion
    }

    /// <summary>
    /// Configuration for this worker. The constructor's GUID strings give unique default pipe
    /// names, and the heartbeat periods default to 60 and 120 seconds.
    /// </summary>
    public class TriggeredFromNamedPipeWorkerArg: Common.Workers.WorkerArg
        , Common.Workers.ITriggeredFromNamedPipeWorkerArg
    {
        public TriggeredFromNamedPipeWorkerArg()
        {
            WorkerType = "TriggeredFromNamedPipe";
            ProcessNamedPipe = System.Guid.NewGuid().ToString();
            NotificationPipe = System.Guid.NewGuid().ToString();
            HeartBeatPipe = System.Guid.NewGuid().ToString();
            HeartBeatCheckPeriodInSeconds = 60;
            HeartBeatAlertPeriodInSeconds = 120;
        }

        public string ProcessNamedPipe { get; set; }

        public string NotificationPipe { get; set; }

        public string HeartBeatPipe { get; set; }

        public int HeartBeatCheckPeriodInSeconds { get; set; }

        public int HeartBeatAlertPeriodInSeconds { get; set; }

        /// <summary>
        /// Checks only the process and notification pipe names; HeartBeatPipe is not checked. When
        /// both names are blank, isValid is false and the returned exception is the later one,
        /// about NotificationPipe.
        /// </summary>
        public bool TryValidate(out Exception validationException)
        {
            validationException = null;
            bool isValid = true;
            if (string.IsNullOrWhiteSpace(ProcessNamedPipe))
            {
                isValid = false;
                validationException = new ArgumentException("ProcessNamedPipe must not be empty or null. Please correct.");
            }
            if (string.IsNullOrWhiteSpace(NotificationPipe))
            {
                isValid = false;
                validationException = new ArgumentException("NotificationPipe must not be empty or null. Please correct.");
            }
            return isValid;
        }
    }
}
