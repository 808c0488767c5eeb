/*
 * Runs molecule conversion in a separate app domain. The static constructor runs once per process:
 * it picks a base directory from a loaded Spotfire assembly or the entry assembly, creates one
 * shared worker domain, and builds a DomainAssemblyResolver inside it with search paths gathered
 * from this domain. Each instance creates a converter object in the worker domain from a core
 * assembly beside this one, passing the input, output and temp path, and attaches a cross-domain
 * logger whose messages are rewritten to this class's log4net logger. Read, write and subscribe
 * calls forward to that remote converter, handing it NotifierProxy methods that invoke the
 * caller's handlers. Dispose releases the converter and logger but leaves the worker domain
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static System.Reflection.Assembly;
using Seltezo.MoleculeConverter.Client;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using log4net;

namespace Seltezo.Ideation.MoleculeConverters
{
    public class IdeationMoleculeConverterProxy
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IdeationMoleculeConverterProxy));
        /// <summary>
        /// Shared by every instance and created once in the static constructor.
        /// </summary>
        private static readonly AppDomain WorkerDomain;
        private static readonly DomainAssemblyResolver WorkerDomainAssembliesResolver;
        /// <summary>
        /// Static so its subscription to WorkerLogger_OnLogMessage lasts as long as the shared
        /// resolver.
        /// </summary>
        private static readonly CrossDomainLogger WorkerDomainAssembliesResolverLogger;
        private IMoleculeConverterProcess _workerDomainAppDomainMoleculeConverter;
        private bool _disposed;
        private CrossDomainLogger _workerLogger;
        /// <summary>
        /// Core converter assembly, expected in the same directory as this assembly.
        /// </summary>
        private static readonly string CoreAssemblyPath;

        static IdeationMoleculeConverterProxy()
        {
            // Base directory order: the Spotfire.Dxp assembly, then the worker host assembly, then
            // the entry assembly, and finally the current directory if none of these is found.
            var baseDirPath = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp,"))
                ?? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp.Worker.Host,"))
                ?? GetEntryAssembly();
            var baseDir = baseDirPath != null ? Path.GetDirectoryName(baseDirPath.Location) : Environment.CurrentDirectory;

            // ApplicationBase is where the worker domain probes for assemblies by default; the
            // resolver covers the rest.
            var setup = new AppDomainSetup { ApplicationBase = baseDir };

            // A fresh GUID as friendly name keeps each created domain's name distinct.
            WorkerDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
            // IsDebugEnabled is copied once here, so later log level changes do not reach this
            // logger.
            WorkerDomainAssembliesResolverLogger = new CrossDomainLogger
            {
                IsDebugEnabled = Logger.IsDebugEnabled
            };

            WorkerDomainAssembliesResolverLogger.OnLogMessage += WorkerLogger_OnLogMessage;

            // Constructing the resolver inside the worker domain makes its constructor hook that
            // domain's AssemblyResolve; the search paths are computed here, in the calling domain.
            WorkerDomainAssembliesResolver = (DomainAssemblyResolver)WorkerDomain.CreateInstanceFromAndUnwrap(
                typeof(DomainAssemblyResolver).Assembly.Location,
                typeof(DomainAssemblyResolver).FullName ?? throw new InvalidOperationException(),
                false,
                BindingFlags.Instance | BindingFlags.Public,
                null,
                new object[] { GetAppDomainSearchPaths() },
                CultureInfo.CurrentCulture,
                null);

            CoreAssemblyPath = Path.Combine(
                Path.GetDirectoryName(typeof(IdeationMoleculeConverterProxy).Assembly.Location) ??
                    throw new InvalidOperationException($"No assembly location found for type {typeof(IdeationMoleculeConverterProxy)}"),
                "Seltezo.Ideation.MoleculeConverter.Core.dll");

            // Until this assignment, the resolver logs through log4net inside the worker domain.
            WorkerDomainAssembliesResolver.CustomLogger = WorkerDomainAssembliesResolverLogger;
        }

        public IdeationMoleculeConverterProxy(ReaderInputArgDto input, WriterOutputArgDto output, string tempPath)
        {
            // The converter type is loaded from CoreAssemblyPath by name, and its constructor
            // receives input, output and tempPath in that order.
            _workerDomainAppDomainMoleculeConverter = (IMoleculeConverterProcess)
                WorkerDomain.CreateInstanceFromAndUnwrap(
                    CoreAssemblyPath,
                    "Seltezo.Ideation.MoleculeConverter.Core.IdeationMoleculeConverter",
                    false,
                    BindingFlags.Instance | BindingFlags.Public,
                    null,
                    new object[] { input, output, tempPath },
                    CultureInfo.CurrentCulture,
                    null);

            _workerLogger = new CrossDomainLogger
            {
                IsDebugEnabled = Logger.IsDebugEnabled
            };

            _workerLogger.OnLogMessage += WorkerLogger_OnLogMessage;
            // Routes the remote converter's log messages to WorkerLogger_OnLogMessage.
            _workerDomainAppDomainMoleculeConverter.CustomLogger = _workerLogger;
        }

        /// <summary>
        /// Maps Info, Warning and Error to the matching log4net calls; any other level is logged as
        /// Debug.
        /// </summary>
        private static void WorkerLogger_OnLogMessage(object sender, LogMessageArg e)
        {
            switch (e.LogLevel)
            {
                case LogMessageLevel.Info:
                    Logger.Info(e.Message);
                    break;
                case LogMessageLevel.Warning:
                    Logger.Warn(e.Message);
                    break;
                case LogMessageLevel.Error:
                    Logger.Error(e.Message);
                    break;
                default:
                    Logger.Debug(e.Message);
                    break;
            }
        }

        /// <summary>
        /// Gathers the current directory, the entry assembly's directory and every loaded
        /// assembly's directory; the HashSet drops duplicates. Without an entry assembly, an empty
        /// string is included.
        /// </summary>
        private static string[] GetAppDomainSearchPaths()
        {
            var curAssemblyPath = string.Empty;
            if (GetEntryAssembly() != null)
            {
                // Falls back to the executing assembly's directory when the entry assembly's
                // directory is null.
                curAssemblyPath = Path.GetDirectoryName(GetEntryAssembly().Location)
                    ?? Path.GetDirectoryName(GetExecutingAssembly().Location);
            }

            var searchPaths = new HashSet<string> { Environment.CurrentDirectory, curAssemblyPath };
            foreach (var curAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // Assemblies whose location yields no usable directory throw here and are
                    // skipped by the empty catch.
                    searchPaths.Add(Path.GetDirectoryName(curAssembly.Location));
                }
                catch
                {
                }
            }

            return searchPaths.ToArray();
        }


        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Runs once; it releases only this instance's converter and logger, leaving the shared
        /// worker domain and resolver in place.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _disposed = true;

                // Unsubscribing before dropping the reference stops the static handler from
                // keeping this logger reachable.
                _workerLogger.OnLogMessage -= WorkerLogger_OnLogMessage;
                _workerLogger = null;

                ((IDisposable)_workerDomainAppDomainMoleculeConverter)?.Dispose();
                _workerDomainAppDomainMoleculeConverter = null;
            }
        }

        /// <summary>
        /// Asynchronously executes the WriteMolecules process with the given
        /// input and output.
        /// </summary>
        public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360000)
        {
            // Awaits the remote converter's task, passing the timeout through unchanged.
            return await _workerDomainAppDomainMoleculeConverter.WriteMolecules(timeout);
        }

        /// <summary>
        /// Asynchronously executes the ReadMolecules process with the given
        /// input and output.
        /// </summary>
        public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360000)
        {
            return await _workerDomainAppDomainMoleculeConverter.ReadMolecules(timeout);
        }

        public WriteMoleculesResult WriteMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notificationHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            // A new NotifierProxy per call holds the caller's handlers; its Execute methods are
            // what the remote converter calls back. Null handlers are allowed, since adding null
            // to an event has no effect.
            var notifier = new NotifierProxy();
            notifier.OnProgress += progressHandler;
            notifier.OnNotification += notificationHandler;
            return _workerDomainAppDomainMoleculeConverter.WriteMoleculesSync(timeout, notifier.ExecuteOnNotification, notifier.ExecuteOnProgress);
        }

        public ReadMoleculesResult ReadMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notificationHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
        {
            var notifier = new NotifierProxy();
            notifier.OnProgress += progressHandler;
            notifier.OnNotification += notificationHandler;
            return _workerDomainAppDomainMoleculeConverter.ReadMoleculesSync(timeout, notifier.ExecuteOnNotification, notifier.ExecuteOnProgress);
        }

        /// <summary>
        /// Each call creates its own NotifierProxy, and no member here removes a subscription.
        /// </summary>
        public void SubscribeToProgress(EventHandler<ProgressEventArg> onProgress)
        {
            var notifier = new NotifierProxy();
            notifier.OnProgress += onProgress;
            _workerDomainAppDomainMoleculeConverter.SubscribeToProgress(notifier.ExecuteOnProgress);
        }

        public void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification)
        {
            var notifier = new NotifierProxy();
            notifier.OnNotification += onNotification;
            _workerDomainAppDomainMoleculeConverter.SubscribeToNotification(notifier.ExecuteOnNotification);
        }

        /// <summary>
        /// The getter returns the worker logger. The setter ignores any value that is not a
        /// CrossDomainLogger; otherwise it only replaces the field. It neither attaches
        /// WorkerLogger_OnLogMessage nor hands the logger to the remote converter, so Dispose then
        /// unsubscribes from the new object.
        /// </summary>
        public ICustomLogger CustomLogger
        {
            get { return _workerLogger; }
            set
            {
                if (value is CrossDomainLogger logger)
                {
                    _workerLogger = logger;
                }
            }
        }
    }
}
