using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.MoleculeConverter.Client;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Contracts.Streaming;
using Seltezo.MoleculeConverter.LiveDesign.Common;
using DomainAssemblyResolver = Seltezo.DataSource.LiveDesign.Utils.DomainAssemblyResolver;

namespace Seltezo.DataSource.LiveDesign.MoleculeConverters
{
    /// <summary>
	/// Class LiveDesignMoleculeConverterProxy.
	/// Implements the <see cref="System.IDisposable" /> and the
	/// <see cref="Seltezo.MoleculeConverter.Common.IMoleculeConverterProcess" /> for molecule conversion using
	/// LiveDesign implementation of  <see cref="Seltezo.MoleculeConverter.Contracts.Streaming.IInMemoryMoleculeConverterProcess" />
    /// This implementation exists since
	/// There is actually no way to tell <see cref="Seltezo.MoleculeConverter.Contracts.Streaming.IInMemoryMoleculeConverterProcess" />
	/// to search for and load assemblies from paths that are not
	/// in the .net configuration file. I.e. only paths relative to the .net host application configuration
	/// are searched.
	/// The ldsoplugin submits a .net 4.6.1 config file that is imported. Therefore, assemblies located in the plugin are not searched after the
	/// plugin / spotfire has decided to move  is configuration file outside of the plugin folder.
	/// </summary>
	/// <seealso cref="System.IDisposable" />
	/// <seealso cref="Seltezo.MoleculeConverter.Common.IMoleculeConverterProcess" />
    public class IsolatedLiveDesignMoleculeConverterProxy : IInMemoryMoleculeConverterProcess
	{
		#region Fields

		/// <summary>
		/// All instances share one worker domain and one resolver, created once in the static
		/// constructor and never unloaded here, so every worker built by CreateWorker lives in the
		/// same domain.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(IsolatedLiveDesignMoleculeConverterProxy));

		private static readonly AppDomain WorkerDomain;
		private static readonly DomainAssemblyResolver WorkerDomainAssembliesResolver;
		private static readonly CrossDomainLogger WorkerDomainAssembliesResolverLogger;

		/// <summary>
		/// The matching assembly provides the worker but also writes the molecules to bytes in process. Preferred over the legacy worker type.
		/// </summary>
		private const string InMemoryCapableWorkerTypeName = "Seltezo.MoleculeConverter.Core.AppDomainMoleculeConverter";

		/// <summary>
		/// Fallback worker type for installations without a matching MoleculeConverter.Core assembly.
		/// Loses the in-memory capability, byte results are degraded to file-backed transfers.
		/// </summary>
		private const string LegacyWorkerTypeName = "Seltezo.MoleculeConverter.Core.LiveDesignInMemoryMoleculeConverter";

		private IMoleculeConverterProcess _workerDomainLiveDesignInMemoryMoleculeConverter;
		private readonly LiveDesignSbdfWriterOutputArgDto _output;
		private bool _disposed;
		private CrossDomainLogger _workerLogger;
		private static readonly string CoreAssemblyPath;


		/// <summary>
		/// Initializes static members of the <see cref="IsolatedLiveDesignMoleculeConverterProxy"/> class.
		/// </summary>
		static IsolatedLiveDesignMoleculeConverterProxy()
		{
			// The host assembly name is searched for first in the desktop client and then in the
			// worker host, so that the worker domain's application base is the platform's own
			// install directory.
			var spotfireDxpAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp,"));
			if (spotfireDxpAssembly == null)
			{
				spotfireDxpAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp.Worker.Host,"));
			}

			// When neither host assembly is loaded, the process current directory becomes the
			// application base, which depends on how the process was started.
			var spotfireDirectory = spotfireDxpAssembly != null ? Path.GetDirectoryName(spotfireDxpAssembly.Location) : Environment.CurrentDirectory;

			var currentDirectory = Path.GetDirectoryName(typeof(IsolatedLiveDesignMoleculeConverterProxy).Assembly.Location);
		

			var appDomainSetup = new AppDomainSetup
			{
				ApplicationBase = spotfireDirectory
			};

			// A unique suffix keeps the domain name distinct if the type is ever initialised in
			// more than one host domain within the process.
			WorkerDomain = AppDomain.CreateDomain("LDSPO_MoleculeConverter_Worker_" + Guid.NewGuid(), null, appDomainSetup);

			// The resolver is created inside the worker domain and handed the search paths, so
			// assembly lookups there also cover the plugin folder, not just the host application
			// base.
			WorkerDomainAssembliesResolver = (DomainAssemblyResolver)WorkerDomain.CreateInstanceFromAndUnwrap(
				typeof(DomainAssemblyResolver).Assembly.Location,
				typeof(DomainAssemblyResolver).FullName ?? throw new InvalidOperationException(),
				false,
				BindingFlags.Public | BindingFlags.Instance, null,
				new object[] { GetAppDomainSearchPaths() }, CultureInfo.CurrentCulture, null);

			WorkerDomainAssembliesResolverLogger = new CrossDomainLogger
			{
				IsDebugEnabled = Logger.IsDebugEnabled
			};

			// This logger is static and its handler is never detached, unlike the per-instance
			// logger that Dispose unhooks.
			WorkerDomainAssembliesResolverLogger.OnLogMessage += WorkerLogger_OnLogMessage;

			// Working on the assumption that the MoleculeConverter.Core.dll exists in the plugin directory and is leveraging the same version of this adapter
			CoreAssemblyPath = Path.Combine(currentDirectory ?? throw new InvalidOperationException(), "Seltezo.MoleculeConverter.Core.dll");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IsolatedLiveDesignMoleculeConverterProxy"/> class.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="output">The output.</param>
		/// <param name="tempPath"></param>
		public IsolatedLiveDesignMoleculeConverterProxy(LiveDesignReaderInputArgDto input, LiveDesignSbdfWriterOutputArgDto output, string tempPath)
		{
			_output = output;

			// The worker must exist before the logger is attached to it, because the assignment
			// below goes through the worker proxy across domains.
			_workerDomainLiveDesignInMemoryMoleculeConverter = CreateWorker(input, output, tempPath);

			_workerLogger = new CrossDomainLogger()
			{
				IsDebugEnabled = Logger.IsDebugEnabled
			};

			_workerLogger.OnLogMessage += WorkerLogger_OnLogMessage;
			_workerDomainLiveDesignInMemoryMoleculeConverter.CustomLogger = _workerLogger;
		}

		/// <summary>
		/// Creates the worker inside the worker app domain. Prefers the matching in-memory capable worker type and
		/// falls back to the legacy worker type when the matching worker type cannot be created or does not expose
		/// the in-memory capability.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="output">The output.</param>
		/// <param name="tempPath">The temporary path.</param>
		/// <returns>The worker.</returns>
		private static IMoleculeConverterProcess CreateWorker(LiveDesignReaderInputArgDto input, LiveDesignSbdfWriterOutputArgDto output, string tempPath)
		{
			try
			{
				// Creation goes through the assembly path rather than the display name, because
				// the worker domain cannot locate plugin assemblies by probing alone.
				var matchingWorker = (IMoleculeConverterProcess)WorkerDomain.CreateInstanceFromAndUnwrap(
					CoreAssemblyPath,
					InMemoryCapableWorkerTypeName,
					false,
					BindingFlags.Public | BindingFlags.Instance, null,
					new object[] { input, output, tempPath }, CultureInfo.CurrentCulture, null);

				// The type can load and still lack the in-memory interface when the core assembly
				// does not match; only then is it disposed and the legacy type used.
				if (matchingWorker is IInMemoryMoleculeConverterProcess)
				{
					return matchingWorker;
				}

				Logger.Debug(
					$"{InMemoryCapableWorkerTypeName} does not expose the in-memory capability, falling back to {LegacyWorkerTypeName}.");
				matchingWorker.Dispose();
			}
			catch (Exception exception)
			{
				// Any failure here, such as a missing type or a constructor exception, is logged
				// only at debug level; a failure of the legacy creation below is not caught and
				// reaches the caller.
				Logger.Debug($"Unable to create {InMemoryCapableWorkerTypeName}, falling back to {LegacyWorkerTypeName}.", exception);
			}

			return (IMoleculeConverterProcess)WorkerDomain.CreateInstanceFromAndUnwrap(
				CoreAssemblyPath,
				LegacyWorkerTypeName,
				false,
				BindingFlags.Public | BindingFlags.Instance, null,
				new object[] { input, output, tempPath }, CultureInfo.CurrentCulture, null);
		}

		/// <summary>
		/// Handles the OnLogMessage event of the WorkerLogger control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Seltezo.MoleculeConverter.Common.LogMessageArg" /> instance containing the event data.</param>
		private static void WorkerLogger_OnLogMessage(object sender, LogMessageArg e)
		{
			// Levels other than info, warning and error, including debug, go to the debug log.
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
		/// Gets the application domain search paths.
		/// </summary>
		/// <returns></returns>
		private static string[] GetAppDomainSearchPaths()
		{
			// A set drops duplicates when the current, entry and plugin directories coincide, for
			// example when all three are the install folder.
			var result = new HashSet<string>();
			result.Add(Environment.CurrentDirectory);
			// The entry assembly can be null in hosted scenarios, so its directory is added only
			// when present.
			var assembly = Assembly.GetEntryAssembly();
			if (assembly != null)
			{
				var mainDir = Path.GetDirectoryName(assembly.Location);
				result.Add(mainDir);
			}

			var mainPluginFolderDir = Path.GetDirectoryName(typeof(IsolatedLiveDesignMoleculeConverterProxy).Assembly.Location);
			result.Add(mainPluginFolderDir);

			return result.ToArray();
		}
		#endregion

		#region IDisposable Support

		/// <summary>
		/// Releases the worker and its logger.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Releases the worker and its logger.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release managed resources.</param>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The flag is set first, so a second Dispose call does nothing even if
                    // releasing the worker throws.
                    _disposed = true;
                    _workerLogger.OnLogMessage -= WorkerLogger_OnLogMessage;
                    _workerLogger = null;
                    ((IDisposable)_workerDomainLiveDesignInMemoryMoleculeConverter)?.Dispose();
                    _workerDomainLiveDesignInMemoryMoleculeConverter = null;
                }
            }
        }

		#endregion

        /// <summary>
        /// Writes the molecules.
        /// </summary>
        /// <param name="timeout">The timeout in milliseconds, 360 seconds by default.</param>
        /// <returns></returns>
        public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360000)
		{
			return await _workerDomainLiveDesignInMemoryMoleculeConverter.WriteMolecules(timeout);
		}

		/// <summary>
		/// Reads the molecules.
		/// </summary>
		/// <param name="timeout">The timeout in milliseconds, 360 seconds by default.</param>
		/// <returns></returns>
		public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360000)
		{
			return await _workerDomainLiveDesignInMemoryMoleculeConverter.ReadMolecules(timeout);
		}

		/// <summary>
		/// Writes the molecules synchronous.
		/// </summary>
		/// <param name="timeout">The timeout in milliseconds, 360 seconds by default.</param>
		/// <param name="notificationHandler">The notification handler, to display warning and errors to the analyst</param>
		/// <param name="progressHandler">The progress handler used to report conversion progress</param>
		/// <returns></returns>
		public WriteMoleculesResult WriteMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notificationHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
		{
			// We need notification proxies to be defined in the plugin's AppDomain to be able to marshal the these notifications in the plugin's app domain
			// It will then execute the notifications in the  worker app domain and capture the potential exceptions throw by the analyst using the plugin.
			var notifier = new NotifierProxy();
			// Null handlers are allowed; adding null to an event leaves it with no subscribers.
			notifier.OnProgress += progressHandler;
			notifier.OnNotification += notificationHandler;

			return _workerDomainLiveDesignInMemoryMoleculeConverter.WriteMoleculesSync(timeout, notifier.ExecuteOnNotification, notifier.ExecuteOnProgress);
		}

		/// <summary>
		/// Converts the LiveDesign report into the SBDF format and returns the resulting bytes in memory, without touching the file system.
		/// When the worker does not expose the in-memory capability, the legacy worker in the worker app domain is used instead: the report is
		/// written to a file with the writer type of the configured output and read back in the plugin's app domain.
		/// </summary>
		/// <param name="timeout">The timeout in milliseconds, 360 seconds by default.</param>
		/// <param name="notificationHandler">The notification handler, to display warning and errors to the analyst</param>
		/// <param name="progressHandler">The progress handler used to report conversion progress</param>
		/// <returns>The conversion result and the payload that was written on success.</returns>
		public WriteMoleculesBytesResult WriteMoleculesToBytesSync(int timeout = 360000, EventHandler<NotificationEventArg> notificationHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
		{
			// The notification proxies are physically defined in the plugin's AppDomain to marshal notifications there
			var notifier = new NotifierProxy();
			notifier.OnProgress += progressHandler;
			notifier.OnNotification += notificationHandler;

			// A worker built from the legacy type does not pass this test and takes the file path
			// below.
			var inMemoryProxy = _workerDomainLiveDesignInMemoryMoleculeConverter as IInMemoryMoleculeConverterProcess;
			if (inMemoryProxy != null)
			{
				Logger.Debug("Worker exposes the in-memory capability, writing molecules to bytes in the worker domain.");
				return inMemoryProxy.WriteMoleculesToBytesSync(timeout, notifier.ExecuteOnNotification, notifier.ExecuteOnProgress);
			}

			// Degraded path, the legacy worker writes the SBDF file, the result is read back here in the plugin's AppDomain.
			Logger.Debug("Worker does not expose the in-memory capability, degrading to file write then client-side read.");
			var writeResult = _workerDomainLiveDesignInMemoryMoleculeConverter.WriteMoleculesSync(timeout, notifier.ExecuteOnNotification, notifier.ExecuteOnProgress);
			var result = new WriteMoleculesBytesResult
			{
				IsOk = writeResult.IsOk,
				ErrorMessage = writeResult.ErrorMessage,
				NumberOfMoleculesWritten = writeResult.NumberOfMoleculesWritten
			};

			// The payload stays null when the write failed or no output file exists; callers must
			// check Payload and not only IsOk.
			if (writeResult.IsOk &&
				!string.IsNullOrWhiteSpace(_output?.SbdfFilePath) &&
				File.Exists(_output.SbdfFilePath))
			{
				// The whole file is read into memory, so payload size equals the SBDF file size.
				result.Payload = File.ReadAllBytes(_output.SbdfFilePath);
				result.PayloadLength = result.Payload.Length;
				// The content type follows the configured writer type, because the legacy worker
				// wrote the file in that format.
				result.ContentType = MoleculeContentTypes.ForWriterType(_output.WriterType);
			}

			return result;
		}

		/// <summary>
		/// Asynchronously converts the LiveDesign report into the SBDF format and returns the resulting bytes in memory, without touching the file system
		/// </summary>
		/// <param name="timeout">The timeout in milliseconds, 360 seconds by default.</param>
		/// <returns></returns>
		public Task<WriteMoleculesBytesResult> WriteMoleculesToBytes(int timeout = 360000)
		{
			// Runs on a thread-pool thread without notification or progress handlers, so the
			// caller sees only the final result.
			return Task.Run(() => WriteMoleculesToBytesSync(timeout, null, null));
		}


		/// <summary>
		/// Reads the molecules synchronous.
		/// </summary>
		/// <param name="timeout">The timeout in milliseconds, 360 seconds by default.</param>
		/// <param name="notificationHandler">The notification handler, to display warning and errors to the analyst</param>
		/// <param name="progressHandler">The progress handler used to report conversion progress</param>
		/// <returns></returns>
		public ReadMoleculesResult ReadMoleculesSync(int timeout = 360000, EventHandler<NotificationEventArg> notificationHandler = null, EventHandler<ProgressEventArg> progressHandler = null)
		{
			// We need notification proxies to be defined in the plugin's AppDomain to be able to marshal the these notifications in the plugin's app domain
			// It will then execute the notifications in the  worker app domain and capture the potential exceptions throw by the analyst using the plugin.
			var notifier = new NotifierProxy();
			notifier.OnProgress += progressHandler;
			notifier.OnNotification += notificationHandler;

			return _workerDomainLiveDesignInMemoryMoleculeConverter.ReadMoleculesSync(timeout, notifier.ExecuteOnNotification, notifier.ExecuteOnProgress);
		}

		/// <summary>
		/// Handles the OnProgress event of the LiveDesignSdfMoleculeConverterProcess class
		/// from another app domain invocation, and raises it on this side and thus to client hosting the proxy object
		/// </summary>
		/// <param name="onProgress">The event handler.</param>
		/// <para>
		/// The analyst is long running process of conversion, the consumer of this component are
		/// informed of the progression of the operation through this event.
		/// </para>
		public void SubscribeToProgress(EventHandler<ProgressEventArg> onProgress)
		{
			// We need notification proxies to be defined in the plugin's AppDomain to be able to marshal the these notifications in the plugin's app domain
			// It will then execute the notifications in the  worker app domain and capture the potential exceptions throw by the analyst using the plugin.
			var notifier = new NotifierProxy();
			notifier.OnProgress += onProgress;
			// Each call creates a new notifier proxy and never removes it, so repeated
			// subscriptions add handlers that are never detached.
			_workerDomainLiveDesignInMemoryMoleculeConverter.SubscribeToProgress(notifier.ExecuteOnProgress);
		}

		/// <summary>
		/// Subscribes to notification. This allows the worker app domain to notify the plugin
		/// when a notification occurs (warning, errors, debug informations, etc ...).
		/// </summary>
		/// <param name="onNotification">The event handler.</param>
		/// <para>
		/// The analyst is long running process of conversion, thus we may want to notify the incident of the conversion to the consumer
		/// (warning, errors, debug informations, etc ...).
		/// </para>
		public void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification)
		{
			// We need notification proxies to be defined in the plugin's AppDomain to be able to marshal the these notifications in the plugin's app domain
			// It will then execute the notifications in the  worker app domain and capture the potential exceptions throw by the analyst using the plugin.
			var notifier = new NotifierProxy();
			notifier.OnNotification += onNotification;
			_workerDomainLiveDesignInMemoryMoleculeConverter.SubscribeToNotification(notifier.ExecuteOnNotification);
		}

		/// <summary>
		/// Gets or sets the logger. Only the CrossDomainLogger is supported.
		/// </summary>
		/// <value>The logger.</value>
		public ICustomLogger CustomLogger
		{
			get => _workerLogger;

			set
			{
				// Loggers of any other type are silently ignored and the current logger is kept;
				// this only changes the local field, not the logger already given to the worker.
				if (value is CrossDomainLogger workerLogger)
				{
					_workerLogger = workerLogger;
				}
			}
		}
	}
}
