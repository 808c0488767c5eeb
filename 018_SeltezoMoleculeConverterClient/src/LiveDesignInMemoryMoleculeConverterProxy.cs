/*
 * Hosts a molecule converter in a separate AppDomain and forwards read, write and subscription
 * calls to it. The static constructor runs once per process. It creates one worker domain shared
 * by every instance, loads this assembly into it and installs an assembly resolver fed with search
 * paths gathered in the host domain. Each instance creates its own remote converter from the core
 * assembly. Log messages raised across the boundary are replayed through log4net here. Dispose
 * releases the remote converter, but nothing here unloads the worker domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;
using log4net;

namespace Seltezo.MoleculeConverter.Client
{
    public class LiveDesignInMemoryMoleculeConverterProxy
        : IMoleculeConverterProcess, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignInMemoryMoleculeConverterProxy));
        /// <summary>
        /// Created once in the static constructor and shared by all instances, so every converter
        /// lives in the same worker domain.
        /// </summary>
        private static readonly AppDomain WorkerDomain = null;
        private static readonly DomainAssemblyResolver WorkerDomainAssembliesResolver = null;
        private static readonly CrossDomainLogger WorkerDomainAssembliesResolverLogger = null;
        private IMoleculeConverterProcess _workerDomainLiveDesignInMemoryMoleculeConverter = null;
        private bool _disposed = false;
        private CrossDomainLogger _workerLogger;

        /// <summary>
        /// Resolved next to this assembly's file rather than against the worker domain's base
        /// directory, so the core DLL must ship beside the client DLL.
        /// </summary>
        private static readonly string _coreAssemblyPath = Path.Combine(
            Path.GetDirectoryName(typeof(LiveDesignInMemoryMoleculeConverterProxy).Assembly.Location),
            "Seltezo.MoleculeConverter.Core.dll"
        );

        static LiveDesignInMemoryMoleculeConverterProxy()
        {
            // The trailing comma matches only the exact simple name, because FullName has the form
            // "Name, Version=...". A name such as "Spotfire.Dxp.Framework" does not match.
            Assembly spotFireDxpAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp,"));
            if (spotFireDxpAssembly == null)
            {
                spotFireDxpAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp.Worker.Host,"));
            }
            // If neither host assembly is loaded, the worker domain's base falls back to the
            // process current directory.
            string currentPath = spotFireDxpAssembly != null ? Path.GetDirectoryName(spotFireDxpAssembly.Location) : Environment.CurrentDirectory;
            var setup = new AppDomainSetup
            {
                ApplicationBase = currentPath,
            };
            // A fresh GUID gives the domain a unique name, and null evidence leaves the runtime's
            // default evidence in place.
            WorkerDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
            // The assembly image is read into bytes and loaded from that array instead of by path.
            WorkerDomain.Load(LoadFile(typeof(LiveDesignInMemoryMoleculeConverterProxy).Assembly.Location));
            // The debug flag is copied once, at static construction, so a later change to
            // log4net's level is not seen by this logger.
            WorkerDomainAssembliesResolverLogger = new CrossDomainLogger { IsDebugEnabled = Logger.IsDebugEnabled };
            WorkerDomainAssembliesResolverLogger.OnLogMessage += WorkerLogger_OnLogMessage;
            // The resolver is constructed inside the worker domain, and the host's search paths
            // are passed as its constructor argument. The returned object is a remoting proxy.
            WorkerDomainAssembliesResolver = (DomainAssemblyResolver)WorkerDomain.CreateInstanceFromAndUnwrap(
                typeof(DomainAssemblyResolver).Assembly.Location,
                typeof(DomainAssemblyResolver).FullName,
                false,
                BindingFlags.Default | BindingFlags.Instance | BindingFlags.Public,
                null,
                new object[]{ GetAppDomainSearchPaths() },
                System.Globalization.CultureInfo.CurrentCulture,
                null);
            WorkerDomainAssembliesResolver.CustomLogger = WorkerDomainAssembliesResolverLogger;
        }

        /// <summary>
        /// Reads the whole file into one buffer. The int cast limits the size to about 2 GB.
        /// </summary>
        private static byte[] LoadFile(string filename)
        {
            var fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            byte[] buffer = new byte[(int)fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            fs.Close();
            return buffer;
        }

        public LiveDesignInMemoryMoleculeConverterProxy(
            LiveDesignReaderInputArgDto input,
            LiveDesignSbdfWriterOutputArgDto output,
            string tempPath)
        {
            // The core type is located by its name string at run time. The input, output and temp
            // path are marshalled across the domain boundary as constructor arguments.
            _workerDomainLiveDesignInMemoryMoleculeConverter = (IMoleculeConverterProcess)WorkerDomain.CreateInstanceFromAndUnwrap(
                _coreAssemblyPath,
                "Seltezo.MoleculeConverter.Core.LiveDesignInMemoryMoleculeConverter",
                false,
                BindingFlags.Default | BindingFlags.Instance | BindingFlags.Public,
                null,
                new object[]{ input, output, tempPath },
                System.Globalization.CultureInfo.CurrentCulture,
                null);
            // Each instance gets its own logger, separate from the static resolver's logger, and
            // both route into the same static handler.
            _workerLogger = new CrossDomainLogger { IsDebugEnabled = Logger.IsDebugEnabled };
            _workerLogger.OnLogMessage += WorkerLogger_OnLogMessage;
            _workerDomainLiveDesignInMemoryMoleculeConverter.CustomLogger = _workerLogger;
        }

        /// <summary>
        /// Unrecognised levels fall through to Debug together with Debug itself.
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
                case LogMessageLevel.Debug:
                default:
                    Logger.Debug(e.Message);
                    break;
            }
        }

        /// <summary>
        /// Search paths have duplicates removed by the set; a path is included when it is the
        /// current directory, the entry assembly's directory, or a loaded assembly's directory
        /// containing "seltezo" in any letter case.
        /// </summary>
        private static string[] GetAppDomainSearchPaths()
        {
            // The default string comparer is ordinal and case-sensitive, so two paths that differ
            // only in letter case are both kept.
            var result = new HashSet<string>();
            result.Add(Environment.CurrentDirectory);
            result.Add(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                try
                {
                    // Location throws for dynamic assemblies. The empty catch skips those and any
                    // other assembly whose directory cannot be read.
                    string currentDirectory = Path.GetDirectoryName(assembly.Location);
                    if (!string.IsNullOrWhiteSpace(currentDirectory)
                        && currentDirectory.ToLower().Contains("seltezo"))
                    {
                        result.Add(Path.GetDirectoryName(assembly.Location));
                    }
                }                
                catch
                {
                }
            }
            return result.ToArray();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the disposing path does work, and the flag makes a second call return at once.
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
                // The handler is static, so detaching it leaves the static event source free of
                // this instance's logger.
                _workerLogger.OnLogMessage -= WorkerLogger_OnLogMessage;
                _workerLogger = null;
                ((IDisposable)_workerDomainLiveDesignInMemoryMoleculeConverter)?.Dispose();
                // After this, any forwarding method dereferences null.
                _workerDomainLiveDesignInMemoryMoleculeConverter = null;
            }
        }

        /// <summary>
        /// Runs the synchronous call on a thread-pool thread and passes no notification or progress
        /// handlers.
        /// </summary>
        public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360_000)
        {
            return await Task.Run(() => WriteMoleculesSync(timeout));
        }

        public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360_000)
        {
            return await Task.Run(() => ReadMoleculesSync(timeout));
        }

        /// <summary>
        /// Each call wraps the caller's handlers in a new NotifierProxy. Adding a null handler
        /// leaves that event empty. The proxy's Execute methods are passed as the callbacks the
        /// remote converter invokes.
        /// </summary>
        public WriteMoleculesResult WriteMoleculesSync(
            int timeout = 360_000,
            EventHandler<NotificationEventArg> notificationHandler = null,
            EventHandler<ProgressEventArg> progressHandler = null)
        {
            var notifier = new NotifierProxy();
            notifier.OnProgress += progressHandler;
            notifier.OnNotification += notificationHandler;
            return _workerDomainLiveDesignInMemoryMoleculeConverter.WriteMoleculesSync(timeout, notifier.ExecuteOnNotification, notifier.ExecuteOnProgress);
        }

        public ReadMoleculesResult ReadMoleculesSync(
            int timeout = 360_000,
            EventHandler<NotificationEventArg> notificationHandler = null,
            EventHandler<ProgressEventArg> progressHandler = null)
        {
            var notifier = new NotifierProxy();
            notifier.OnProgress += progressHandler;
            notifier.OnNotification += notificationHandler;
            return _workerDomainLiveDesignInMemoryMoleculeConverter.ReadMoleculesSync(timeout, notifier.ExecuteOnNotification, notifier.ExecuteOnProgress);
        }

        /// <summary>
        /// A new NotifierProxy is created per subscription, and no method here removes one.
        /// </summary>
        public void SubscribeToProgress(EventHandler<ProgressEventArg> onProgress)
        {
            var notifier = new NotifierProxy();
            notifier.OnProgress += onProgress;
            _workerDomainLiveDesignInMemoryMoleculeConverter.SubscribeToProgress(notifier.ExecuteOnProgress);
        }

        public void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification)
        {
            var notifier = new NotifierProxy();
            notifier.OnNotification += onNotification;
            _workerDomainLiveDesignInMemoryMoleculeConverter.SubscribeToNotification(notifier.ExecuteOnNotification);
        }

        /// <summary>
        /// The getter returns the local logger rather than asking the remote converter. The setter
        /// ignores any value that is not a CrossDomainLogger and changes only the local field, not
        /// the logger already set on the remote converter.
        /// </summary>
        public ICustomLogger CustomLogger
        {
            get { return _workerLogger; }
            set { if (value is CrossDomainLogger log) { _workerLogger = log; } }
        }
    }
}
