using System;
using Seltezo.MoleculeConverter.Common.Workers;

namespace Seltezo.MoleculeConverter.Core.Workers
{
    /// <summary>
    /// Configuration of worker. Works with a collection of named pipe for each operations.
    /// </summary>
    public class TriggeredFromNamedPipeWorkerArg : WorkerArg, ITriggeredFromNamedPipeWorkerArg
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TriggeredFromNamedPipeWorkerArg()
        {
            // Must match the export name of the worker so this argument selects
            // TriggeredFromNamedPipeWorker.
            WorkerType = @"TriggeredFromNamedPipe";

            // Generate the names to configure the worker on import and export            
            ProcessNamedPipe = Guid.NewGuid().ToString();            
            NotificationPipe = Guid.NewGuid().ToString();
            HeartBeatPipe = Guid.NewGuid().ToString();
            HeartBeatCheckPeriodInSeconds = 60; // 60 seconds
            HeartBeatAlertPeriodInSeconds = 120; // 120 seconds
        }

        /// <summary>
        /// Name of the pipe which handle the process of the worker and its description of input/output. It handle sequentially read then write process
        /// and share configuration of input and output in the named pipe message.
        /// </summary>
        public string ProcessNamedPipe { get; set; }

        /// <summary>
        /// Named pipe where the program which call this worker will listen for notifications.
        /// </summary>
        public string NotificationPipe { get; set; }

        /// <summary>
        /// Named pipe where the heart beat will be send
        /// </summary>
        public string HeartBeatPipe { get; set; }

        /// <summary>
        /// The frequency of the HeartBeat check in seconds
        /// </summary>
        public int HeartBeatCheckPeriodInSeconds { get; set; }

        /// <summary>
        /// Duration of period without heart beat after which the worker is disposed.
        /// </summary>
        public int HeartBeatAlertPeriodInSeconds { get; set; }

        /// <summary>
        /// Returns false with an exception when a required pipe name is blank. If both are blank,
        /// only the NotificationPipe error is reported.
        /// </summary>
        public bool TryValidate(out Exception validationException)
        {
            var valid = true;
            validationException = null;
            // Validate 
            if (string.IsNullOrWhiteSpace(ProcessNamedPipe))
            {
                valid = false;
                validationException = new ArgumentException("ProcessNamedPipe must not be empty or null. Please correct.");
            }

            if (string.IsNullOrWhiteSpace(NotificationPipe))
            {
                valid = false;
                validationException = new ArgumentException("NotificationPipe must not be empty or null. Please correct.");
            }
            return valid;
        }
    }
}
