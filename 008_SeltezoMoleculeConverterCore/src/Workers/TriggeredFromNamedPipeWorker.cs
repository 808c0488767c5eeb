/*
 * Runs molecule conversion under external control over named pipes. Process connects as a client
 * to a notification pipe, then starts a heartbeat server and a process server. Both servers hand
 * their requests to OnRequestReceived, which dispatches on the message method (READ, WRITE or
 * HEARTBEAT) and writes the serialized result back as the response. READ stores the reader's
 * output in Molecules and WRITE consumes it, so a client must read before it writes. Reader,
 * writer and Notifier events only enqueue items, and two background threads forward those queues
 * to the notification pipe. A timer compares the last heartbeat against the alert period and
 * disposes the worker when the heartbeat is too old.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.Framework.NamedPipe;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Workers;
using Seltezo.MoleculeConverter.Core.Inputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using GraphMolWrap;
using log4net;
using Newtonsoft.Json;
using ROMol = GraphMolWrap.ROMol;

namespace Seltezo.MoleculeConverter.Core.Workers
{
    /// <summary>
    /// This class is a worker which is managed by external event instead of from inside the app. A named pipe is installed and
    /// wait for process to start. All the inputs are given in the named pipe, and chained to allow control of the io.
    /// Each step of input/output has its own pipe. notification is managed by a specific pipe.
    /// </summary>
    [Export("TriggeredFromNamedPipe", typeof(IWorker))]
    [Export(typeof(IWorker))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TriggeredFromNamedPipeWorker : WorkerBase, IRequestListener
    {
        #region staging pipes
        /// <summary>
        /// Dispatch depends only on the message method, not on which pipe delivered the message; a
        /// method with no entry gets no response payload.
        /// </summary>
        private readonly Dictionary<string, Func<string, Task<ResultBase>>> _routings;

        #endregion
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(TriggeredFromNamedPipeWorker));

        /// <summary>
        /// This stays null when the connection fails. The publishers still dequeue in that case, so
        /// queued items are discarded rather than piling up.
        /// </summary>
        private NamedPipeClient _notifierToClient;
        /// <summary>
        /// Filled by OnNotificationDone and drained by PublishNotifications. ReadMolecules and
        /// WriteMolecules wait for it to empty before replying.
        /// </summary>
        private ConcurrentQueue<NotificationEventArg> _notifications;
        /// <summary>
        /// Cancelled in Dispose. That stops the notification loop and also ends the drain-waits in
        /// ReadMolecules and WriteMolecules.
        /// </summary>
        private readonly CancellationTokenSource _cancelNotificationTokenSource;
        private ConcurrentQueue<ProgressEventArg> _progresses;
        private CancellationTokenSource _cancelProgressTokenSource;
        private IMoleculesReader _moleculesReader;
        private IMoleculesWriter _moleculesWriter;
        private NamedPipeServer _processServer;
        private NamedPipeServer _heartBeatServer;
        /// <summary>
        /// Starts at construction time, which gives the client one alert period of grace. Later it
        /// holds the timestamp sent by the client, compared against the local clock.
        /// </summary>
        private DateTime _lastHeartBeat;
        private Timer _heartBeatTimer;
        /// <summary>
        /// Defaults to 60 and 120 seconds; Process overwrites both from its configuration before
        /// the timer is created.
        /// </summary>
        internal int HeartBeatCheckPeriodInSeconds;
        internal int HeartBeatAlertPeriodInSeconds;
        private Thread _publishNotificationThread;
        private Thread _publishProgressThread;
        public List<ROMol> Molecules { get; set; }
        /// <summary>
        /// Together these let only one timer callback run the heartbeat check at a time.
        /// </summary>
        private readonly object _checkLock = new object();
        private bool _checkRunning;

        #region Constructor
        public TriggeredFromNamedPipeWorker()
        {
            Logger.Debug(@"Creation of " + typeof(TriggeredFromNamedPipeWorker).Name + @" worker");
            
            Molecules = new List<ROMol>();

            // Assign routings : the action to update to signal a new value is received by the pipe
            _routings = new Dictionary<string, Func<string, Task<ResultBase>>>
            {
                {"READ", ReadMolecules}, 
                {"WRITE", WriteMolecules}, 
                {"HEARTBEAT", UpdateHeartBeat}
            };
            _notifications = new ConcurrentQueue<NotificationEventArg>();
            _cancelNotificationTokenSource = new CancellationTokenSource();
            _progresses = new ConcurrentQueue<ProgressEventArg>();
            _cancelProgressTokenSource = new CancellationTokenSource();
            _lastHeartBeat = DateTime.Now;
            HeartBeatCheckPeriodInSeconds = 60; 
            HeartBeatAlertPeriodInSeconds = 120;
        }
        #endregion

        private void CheckLastHeartBeatReceived(object state)
        {
            bool firstCheck = false;
            lock (_checkLock)
            {
                // The flag is set under the lock, so exactly one overlapping callback sees
                // firstCheck true.
                if (!_checkRunning)
                {
                    _checkRunning = true;
                    firstCheck = true;
                }
            }
            //Cela evite de trigger cette methode chaque X seconds quand le pb est temporaire. Suffisament précis pour eviter le multi call
            if(_checkRunning && firstCheck == false)
            {
                return;
            }
            try
            {
                var debugMessage = "Checking heartbeat state";
                Logger.Debug(debugMessage);
                Notifier?.NotifyInfo(debugMessage);

                // With an alert period of 120, a last heartbeat at 10:00:00 and a check at
                // 10:02:01 gives 121 > 120, so the worker is disposed. At exactly 120 seconds it
                // is not.
                if ((DateTime.Now - _lastHeartBeat).TotalSeconds > HeartBeatAlertPeriodInSeconds)
                {
                    // A period of -1 ends the periodic schedule, so a dead client is reported only
                    // once.
                    _heartBeatTimer.Change(0, -1);
                    debugMessage =
                        $"No heartbeat received in {HeartBeatAlertPeriodInSeconds} second(s). Disposing the worker.";
                    Notifier?.NotifyWarning(debugMessage, null);
                    this.Dispose();
                }
                else
                {
                    debugMessage = "Heartbeat ok";
                    Logger.Debug(debugMessage);
                    Notifier?.NotifyInfo(debugMessage);
                }
            }
            catch (Exception e)
            {
                Notifier?.NotifyError("Error while checking heartbeat", e);
            }
            finally
            {
                // The flag is reset even after an error, so the next tick checks again.
                _checkRunning = false;
            }
        }

        /// <summary>
        /// The payload is a JSON HeartBeatEventArg whose Timestamp becomes the new reference time.
        /// A payload that deserializes to null is ignored, and a bad payload is logged rather than
        /// thrown. The task returned is always already complete.
        /// </summary>
        private Task<ResultBase> UpdateHeartBeat(string arg)
        {
            try
            {
                Logger.Debug(@"Heartbeat update received.");
                var heartBeatArg = JsonConvert.DeserializeObject<HeartBeatEventArg>(arg);
                if (!(heartBeatArg is null))
                {
                    _lastHeartBeat = heartBeatArg.Timestamp;
                    string infoM = $@"heartbeat received : {_lastHeartBeat}";
                    Notifier.NotifyInfo(infoM);
                    Logger.Debug(infoM);
                }
            }
            catch (Exception e)
            {
                var infoM = "Error while receiving heartbeat";
                Logger.Error(infoM, e);
                Notifier.NotifyError(infoM, e);
            }
            return Task.FromResult(ResultBase.None);
        }

        /// <summary>
        /// Get all notifications produced by worker and send them out the notification pipe. The connection is done in the process routine.
        /// The origin of notifications is the NotificationDone event of the Notifier.
        /// </summary>
        /// <param name="token"></param>
        public async Task PublishNotifications(CancellationToken token)
        {
            // Each pass drains the whole queue and then sleeps. Cancellation is only seen between
            // passes, so stopping can take up to about 500 ms plus the time to send what is
            // queued. A failed send drops that item.
            while (!token.IsCancellationRequested)
            {
                while (_notifications.TryDequeue(out var rArg))
                {
                    try
                    {
                        if (_notifierToClient != null)
                        {
                            await _notifierToClient.SendMessage("NOTIFICATION", rArg, true);
                        }
                    }
                    catch
                    {
                        // Passing the notification
                    }
                }
                // Thread.Sleep blocks, which is tolerable only because this loop runs on its own
                // dedicated thread, created in Process.
                Thread.Sleep(500); // wait for 500 ms for the next check
            }
        }

        /// <summary>
        /// Same polling scheme as PublishNotifications, but send failures are logged and written to
        /// the console before the item is dropped.
        /// </summary>
        public async Task PublishProgress(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                while (_progresses.TryDequeue(out var rArg))
                {
                    try
                    {
                        if (_notifierToClient != null)
                        {
                            await _notifierToClient.SendMessage("PROGRESS", rArg, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(@"Error on sending progress", ex);
                        Console.WriteLine($"Error on sending progress:\n {ex}");
                    }
                }
                Thread.Sleep(500); // wait for 500 ms for the next check
            }
        }

        /// <summary>
        /// arg is passed to the writer unchanged. The molecules written are the ones the last READ
        /// left in Molecules, or the empty list from the constructor if no READ has run.
        /// </summary>
        private async Task<ResultBase> WriteMolecules(string arg)
        {
            var canArg = "Starting writing molecules.";
            Logger.Debug(canArg);
            Notifier.NotifyInfo(canArg);
            var result = new WriteMoleculesResult();            
            try
            {
                if (Molecules != null)
                {
                    Logger.Debug(
                        @"Has molecules to write, starting write operation with the writer of type " +
                        MoleculesWriter.GetType().Name);
                    await MoleculesWriter.WriteMolecules(Molecules, arg);
                    // The count is taken from Molecules after the write finishes, not from
                    // anything the writer reports.
                    result.NumberOfMoleculesWritten = Molecules.Count;
                    result.IsOk = true;
                }
            }
            catch (Exception e)
            {
                var message = "Error while writing molecules";
                Logger.Error(message, e);
                Notifier.NotifyError(message, e);
                result.IsOk = false;
                result.ErrorMessage = e.ToString();
            }
            //Waiting for all progresses and notifications to be send, unless publishing was cancelled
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

        /// <summary>
        /// The reader's output replaces Molecules. Without a reader the previous list is kept and
        /// its count is reported. A null list throws here, which the catch turns into IsOk false.
        /// </summary>
        private async Task<ResultBase> ReadMolecules(string arg)
        {
            var canArg = "Starting reading molecules.";
            Logger.Debug(canArg);
            Notifier.NotifyInfo(canArg);
            var result = new ReadMoleculesResult();            
            try
            {
                if (MoleculesReader != null)
                {
                    Logger.Debug(
                        @"Starting read operations with reader of type " + MoleculesReader.GetType().Name);
                    Molecules = await MoleculesReader.ReadMolecules(arg);                    
                }
                // This is outside the reader check on purpose, so the count is always filled in,
                // including for a list kept from earlier.
                result.NumberOfMoleculesRead = Molecules.Count;
                result.IsOk = true;
            }
            catch (Exception e)
            {
                var message = "Error during reading molecules";
                Logger.Error(message, e);
                Notifier.NotifyError(message, e);
                result.IsOk = false;
                result.ErrorMessage = e.ToString();
            }
            //Waiting for all progresses and notifications to be send, unless publishing was cancelled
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

        /// <summary>
        /// Only workerArgs is used. Input and output settings arrive later in each request's
        /// payload, so the first two arguments are dropped.
        /// </summary>
        public override async Task Process(string inputArgs, string outputArgs, string workerArgs)
        {
            var configuration = JsonConvert.DeserializeObject<TriggeredFromNamedPipeWorkerArg>(workerArgs);
            Logger.Debug("Starting process with configuration :");
            Logger.Debug(JsonConvert.SerializeObject(configuration, Formatting.Indented));
            // Should the JSON deserialize to null, the type test in the overload below fails and
            // an ArgumentException is thrown.
            await Process(null, null, configuration);
        }

        /// <summary>
        /// This process starts the notification pipe connection and the timeout monitor.
        /// It listen for the process start request in a named pipe.
        /// the request will trigger the different state of the worker : a read molecule task, the write molecules task
        /// or a heartbeat update. It is necessary to call the process several times to launch the different tasks without parameters through
        /// input/output/worker arguments.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="worker"></param>
        public override async Task Process(IReaderInputArg input = null, IWriterOutputArg output = null,
            IWorkerArg worker = null)
        {
            if (worker is TriggeredFromNamedPipeWorkerArg configuration)
            {
                // TryValidate only checks that the process and notification pipe names are not
                // blank; the heartbeat pipe and the periods are not checked.
                if (configuration.TryValidate(out var exValidation))
                {
                    // Cleared so that the finally block disposes only a server created by this
                    // call.
                    _processServer = null;
                    HeartBeatCheckPeriodInSeconds = configuration.HeartBeatCheckPeriodInSeconds;
                    HeartBeatAlertPeriodInSeconds = configuration.HeartBeatAlertPeriodInSeconds;

                    try
                    {
                        var statusMessage = "Connecting to notification pipe " + configuration.NotificationPipe + " as notification producer.";
                        Logger.Debug(statusMessage);
                        Notifier.NotifyInfo(statusMessage);

                        //Init notification/progress/heartbeat  communication to client
                        try
                        {
                            _notifierToClient = new NamedPipeClient(configuration.NotificationPipe, ".");
                            // A failed connection is logged and the worker keeps going without
                            // forwarding notifications, instead of aborting Process.
                            await _notifierToClient.Connect(configuration.NotificationPipe, "", 2000);

                            statusMessage = "Connected to notification pipe " + configuration.NotificationPipe;
                        }
                        catch (Exception e)
                        {
                            Logger.Error($@"Error during connection to notification pipe {configuration.NotificationPipe}", e);
                            _notifierToClient = null;
                        }
                        // The subscription is made before the servers start, so status messages
                        // raised from here on are queued for the client.
                        Notifier.NotificationDone += OnNotificationDone;

                        statusMessage = "Start beating the heart on named pipe " + configuration.HeartBeatPipe;
                        Logger.Debug(statusMessage);
                        Notifier.NotifyInfo(statusMessage);
                        _heartBeatServer = new NamedPipeServer(configuration.HeartBeatPipe);
                        _heartBeatServer.SubscribeToRequests(this);
                        // StartAsync is not awaited, so the heartbeat server listens alongside the
                        // process server that is awaited below.
                        _heartBeatServer.StartAsync();

                        statusMessage = "Start Listening for work " + configuration.ProcessNamedPipe;
                        Logger.Debug(statusMessage);
                        Notifier.NotifyInfo(statusMessage);
                        _processServer = new NamedPipeServer(configuration.ProcessNamedPipe);
                        _processServer.SubscribeToRequests(this);

                        // Asynchrones listeners
                        _publishNotificationThread = new Thread(() =>
                            PublishNotifications(_cancelNotificationTokenSource.Token).Wait())
                            {IsBackground = true, Name = "NotificationPublisher"};

                        Logger.Debug(@"Start notification thread for async notifications");
                        _publishNotificationThread.Start();

                        _publishProgressThread = new Thread(() =>
                            PublishProgress(_cancelProgressTokenSource.Token).Wait())
                            {IsBackground = true, Name = "ProgressPublisher"};
                        _publishProgressThread.Start();

                        //Init heart beat timer :
                        _heartBeatTimer = new Timer(CheckLastHeartBeatReceived, null, 0,
                            HeartBeatCheckPeriodInSeconds * 1000);
                        // Process does not return until this awaited Start completes. After that,
                        // the finally block disposes both servers.
                        await _processServer.Start();

                        statusMessage = "Stop Listening " + configuration.ProcessNamedPipe;
                        Logger.Debug(statusMessage);
                        Notifier.NotifyInfo(statusMessage);
                    }
                    catch (Exception e)
                    {
                        var message = "Error during process";
                        Logger.Error(message, e);
                        Notifier.NotifyError(message, e);
                        // The exception is rethrown after it is reported, and the finally block
                        // still releases both servers.
                        throw;
                    }
                    finally
                    {
                        _heartBeatServer?.Dispose();
                        _processServer?.Dispose();
                    }
                }
                else
                {
                    if (exValidation != null)
                    {
                        var message = @"Error on validate argument";
                        Logger.Error(message, exValidation);
                        Notifier.NotifyError(message, exValidation);
                        throw exValidation;
                    }

                    var noConfigurationMessage = @"No configuration send to the TriggeredFromNamedPipeWorker. Needs configuration to start listening server.";
                    var ex = new ArgumentException(noConfigurationMessage);
                    Logger.Error(noConfigurationMessage, ex);
                    Notifier.NotifyError(noConfigurationMessage, ex);
                    throw ex;
                }
            }
            else
            {
                const string message = @"Worker configuration is not for TriggeredFromNamedPipeWorkerArg";
                var ex = new ArgumentException(message);
                Logger.Error(message, ex);
                Notifier.NotifyError(message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Only enqueues, so code that raises notifications never blocks on pipe I/O.
        /// </summary>
        private void OnNotificationDone(object sender, NotificationEventArg e)
        {
            try
            {
                _notifications.Enqueue(e);
            }
            catch (Exception ex)
            {
                Logger.Error(@"Error while enqueuing notification", ex);
            }
        }

        public override IMoleculesReader MoleculesReader
        {
            get { return _moleculesReader; }
            set
            {
                // Unsubscribing first means a replaced reader no longer feeds progress, and
                // setting the same instance again leaves exactly one subscription.
                if (_moleculesReader != null)
                {
                    _moleculesReader.ProgressDone -= OnMoleculesStepProgressDone;
                }

                _moleculesReader = value;

                // Update with new value events
                if (_moleculesReader != null)
                {
                    _moleculesReader.ProgressDone += OnMoleculesStepProgressDone;
                }
            }
        }

        /// <summary>
        /// Shared by the reader and the writer, so progress from both steps goes into one queue.
        /// </summary>
        private void OnMoleculesStepProgressDone(object sender, ProgressEventArg e)
        {
            try
            {
                _progresses.Enqueue(e);
            }
            catch (Exception ex)
            {
                Logger.Error(@"Error while enqueuing progress", ex);
            }
        }

        /// <summary>
        /// Change(0, period) runs a check immediately and then uses the new period. Before Process
        /// creates the timer, only the value is stored, and Process then overwrites it from its
        /// configuration.
        /// </summary>
        internal void SetHeartBeatCheckPeriod(int checkPeriodInSeconds)
        {
            HeartBeatCheckPeriodInSeconds = checkPeriodInSeconds;
            if (_heartBeatTimer != null)
            {
                _heartBeatTimer.Change(0, HeartBeatCheckPeriodInSeconds * 1000);
            }
        }

        public override IMoleculesWriter MoleculesWriter
        {
            get { return _moleculesWriter; }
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

        #region Properties
        /// <summary>
        /// This reflects the client's last reported timestamp, not the local time the heartbeat
        /// arrived.
        /// </summary>
        public DateTime LastHeartBeat { get { return _lastHeartBeat; } }
        #endregion

        #region Implementation of IRequestListener
        /// <summary>
        /// Runs synchronously on the server's request path: Wait blocks until the handler finishes,
        /// which for READ and WRITE includes draining both queues. A null message or an unknown
        /// method leaves the response untouched.
        /// </summary>
        public void OnRequestReceived(object sender, RequestReceivedEventArg e)
        {
            
            Logger.Debug("Receiving request : ");
            if (e.Message != null)
            {
                Logger.Debug(JsonConvert.SerializeObject(e.Message, Formatting.Indented));
            }
            else
            {
                Logger.Warn("No message !");
            }

            if (e.Message != null && _routings.TryGetValue(e.Message.Method, out var worker))
            {
                var task = worker(e.Message.Payload);
                task.Wait();
                if (task.IsCompleted || task.IsFaulted) // there is a result
                {
                    // A null result gives a null response payload; anything else is sent as JSON.
                    e.Message.ResponsePayload =
                        task.Result != null ? JsonConvert.SerializeObject(task.Result) : null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Each call writes a default configuration with newly generated pipe names, so a client
        /// has to read the file again to learn the names.
        /// </summary>
        public override void CreateArgFile()
        {
            var worker = new TriggeredFromNamedPipeWorkerArg();

            if (System.IO.File.Exists(DefaultArgFile))
            {
                System.IO.File.Delete(DefaultArgFile);
            }

            System.IO.File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(worker, Formatting.Indented), Encoding.UTF8);
        }

        /// <summary>
        /// Runs once because of the _disposed guard. Publishing is cancelled first, which also
        /// releases any READ or WRITE waiting in its drain loop, before the servers, the client
        /// pipe and the timer are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                var statusMessage = "Canceling notification and progress thread";
                Logger.Debug(statusMessage);
                _cancelNotificationTokenSource.Cancel();
                _cancelProgressTokenSource.Cancel();

                statusMessage = "Disposing heartbeat";
                Logger.Debug(statusMessage);
                Notifier.NotifyInfo(statusMessage);
                _heartBeatServer?.Stop();
                _heartBeatServer?.Dispose();

                statusMessage = "Disposing process";
                Logger.Debug(statusMessage);
                Notifier.NotifyInfo(statusMessage);
                _processServer?.Stop();
                _processServer?.Dispose();

                _notifierToClient?.Dispose();
                _heartBeatTimer?.Dispose();

                if (_publishNotificationThread != null && _publishNotificationThread.IsAlive)
                {
                    _publishNotificationThread?.Abort();
                }
                if (_publishProgressThread != null && _publishProgressThread.IsAlive)
                {
                    _publishProgressThread?.Abort();
                }
            }

            // The flag is set even when disposing is false, so a later call does nothing.
            _disposed = true;
        }
    }
}
