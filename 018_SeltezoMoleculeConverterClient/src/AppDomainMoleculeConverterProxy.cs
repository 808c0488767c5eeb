using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using log4net;
using Seltezo.MoleculeConverter.Contracts.Streaming;

namespace Seltezo.MoleculeConverter.Client
{
	/// <summary>
	/// Host-side proxy for a converter object created in a separate AppDomain. All calls are
	/// forwarded across the domain boundary, and worker log messages are re-emitted through this
	/// class's log4net logger.
	/// </summary>
	public class AppDomainMoleculeConverterProxy
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(AppDomainMoleculeConverterProxy));

		/// <summary>
		/// Runs once per host AppDomain, so every proxy instance shares one worker domain and one
		/// assembly resolver. Any failure is captured in InitializationError instead of escaping as
		/// a TypeInitializationException.
		/// </summary>
		static AppDomainMoleculeConverterProxy()
		{
			try
			{
				// if dxp is not loaded we create a new appdomain to avoid dll locking 
				// used to avoid loading of multiple spotfire instances and locking of dlls when using LoadFrom

				var spotfireAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp,")); //spotfire, including in worker mode
				// Lookup order: the Spotfire.Dxp assembly, then the worker host assembly, then the
				// entry assembly. The first match sets the worker's ApplicationBase.
				if (spotfireAssembly == null)
				{
					spotfireAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp.Worker.Host,")); //fallback accessor
				}
				if (spotfireAssembly == null)
				{
					spotfireAssembly = Assembly.GetEntryAssembly(); //if no Spotfire dll is already loaded, we load from the entry assembly folder to get all dependency dlls
				}

				// Assembly.GetEntryAssembly can be null when hosted from unmanaged code. In that
				// case the current directory is the base instead.
				var sfPath = spotfireAssembly != null ? Path.GetDirectoryName(spotfireAssembly.Location) : Environment.CurrentDirectory;

				var appDomainSetup = new AppDomainSetup
				{
					ApplicationBase = sfPath,
				};

				// A unique GUID name keeps this worker domain distinct from any other domain
				// created in the process.
				WorkerDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString(),null, appDomainSetup);

				// WorkerDomain resolves (De)Serialization assemblies (for example spotfire's as the one of the columns)
				WorkerDomain.Load(LoadFile(typeof(AppDomainMoleculeConverterProxy).Assembly.Location));

				// Logger
				WorkerDomainAssembliesResolverLogger = new CrossDomainLogger { IsDebugEnabled = Logger.IsDebugEnabled };
				// The resolver's logger lives in the host domain and raises events here. The
				// worker holds a cross-domain reference to it.
				WorkerDomainAssembliesResolverLogger.OnLogMessage += WorkerLogger_OnLogMessage;

				// Instantiate the AssemblyResolver for Molecule and other assemblies loading
				WorkerDomainAssembliesResolver =
					(DomainAssemblyResolver)WorkerDomain.CreateInstanceFromAndUnwrap(
						typeof(DomainAssemblyResolver).Assembly.Location,
						typeof(DomainAssemblyResolver).FullName // type name
						, false, // ignore case
						BindingFlags.Public | BindingFlags.Instance, //binding attr
						null, //binder
						new object[] { GetAppDomainSearchPaths() }, //this arguments is used to search for the extractor assembly
						System.Globalization.CultureInfo.CurrentCulture,
						null // activation attributes
						);



				// Core and Streaming are expected next to this assembly, not in the worker's
				// ApplicationBase.
				var coreAssemblyFolderPath = Path.GetDirectoryName(typeof(AppDomainMoleculeConverterProxy).Assembly.Location);

				if (coreAssemblyFolderPath == null)
				{ 
					throw new InvalidOperationException($"No assembly location found for type {typeof(AppDomainMoleculeConverterProxy)}");
				}
				_coreAssemblyPath = Path.Combine(coreAssemblyFolderPath, "Seltezo.MoleculeConverter.Core.dll");
				_streamingAssemblyPath = Path.Combine(coreAssemblyFolderPath, "Seltezo.MoleculeConverter.Contracts.Streaming.dll");


				// Set before the Load calls below so that resolution messages triggered by those
				// loads reach the host log.
				WorkerDomainAssembliesResolver.CustomLogger = WorkerDomainAssembliesResolverLogger;

				// Trigger resolving Core all dependencies
				if (File.Exists(_streamingAssemblyPath))
				{
					// Streaming is optional and is loaded only when deployed. Without it the
					// in-memory path is never offered and writes use the file fallback.
					WorkerDomain.Load(LoadFile(_streamingAssemblyPath));
				}

				// Core must be present. A missing file throws here and is recorded as
				// InitializationError.
				WorkerDomain.Load(LoadFile(_coreAssemblyPath));
			}
			catch (Exception e)
			{
				InitializationError = e;
				Logger.Error("Failed to initialize MoleculeConverter worker AppDomain. This is often caused by a missing or version-mismatched dependency (e.g. log4net). The converter will not be usable until the dependency issue is resolved.", e);
			}
		}

		/// <summary>
		/// Passes bytes instead of a path, so the assembly file is not held open after loading. A
		/// single Read call is assumed to fill the whole buffer, and files over 2 GB overflow the
		/// int cast.
		/// </summary>
		private static byte[] LoadFile(string filename)
		{
			var fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
			var buffer = new byte[(int)fs.Length];
			fs.Read(buffer, 0, buffer.Length);
			fs.Close();

			return buffer;
		}

		private static readonly AppDomain WorkerDomain;
		private static readonly DomainAssemblyResolver WorkerDomainAssembliesResolver;
		private static readonly CrossDomainLogger WorkerDomainAssembliesResolverLogger;

		/// <summary>
		///     Non-null if static initialization failed. The static constructor
		///     catches any exception (e.g. FileLoadException for a missing
		///     dependency) to avoid throwing a TypeInitializationException to
		///     callers; the error is then surfaced lazily from the constructor.
		/// </summary>
		private static readonly Exception InitializationError;

		/// <summary>
		/// Throws an actionable exception if the worker AppDomain failed to
		/// initialize. Called by the constructor before any use of
		/// WorkerDomain, which would otherwise be null and cause a
		/// NullReferenceException.
		/// </summary>
		private static void EnsureInitialized()
		{
			// Every public entry point depends on WorkerDomain. This check runs first so callers
			// get the root cause instead of a null dereference.
			if (InitializationError != null)
			{
				throw new InvalidOperationException(
					"MoleculeConverter worker AppDomain failed to initialize. " +
					"This is typically caused by a missing or version-mismatched " +
					"assembly dependency (e.g. log4net). Check that all required " +
					"assemblies are deployed with matching versions. Original error: " +
					InitializationError.Message, InitializationError);
			}
		}
		private IMoleculeConverterProcess _workerDomainAppDomainMoleculeConverter ;
		private readonly WriterOutputArgDto _output;
		private readonly string _tempPath;

		private bool _disposed;


		private CrossDomainLogger _workerLogger;

		private static readonly string _coreAssemblyPath;
		private static readonly string _streamingAssemblyPath;


		/// <summary>
		///     Allows to create a proxy object of type MoleculeConverter on the calling AppDomain, using assemblies in another AppDomain
		/// </summary>
		public AppDomainMoleculeConverterProxy(ReaderInputArgDto input, WriterOutputArgDto output, string tempPath)
		{
			// Must stay first. WorkerDomain and _coreAssemblyPath are null after a failed static
			// initialization.
			EnsureInitialized();


			_output = output;
			_tempPath = tempPath;

			// ReSharper disable once AssignNullToNotNullAttribute => workerDomain is not null
			_workerDomainAppDomainMoleculeConverter = (IMoleculeConverterProcess)WorkerDomain.CreateInstanceFromAndUnwrap(_coreAssemblyPath,
				"Seltezo.MoleculeConverter.Core.AppDomainMoleculeConverter",
				false, // ignore case
				BindingFlags.Instance | BindingFlags.Public,  //binding attr
				null, //binder
				new object[] { input, output, tempPath },
				System.Globalization.CultureInfo.CurrentCulture,
				null // activation attributes
				);


			// A separate logger per instance, so this instance can unsubscribe on Dispose without
			// affecting the shared resolver logger.
			_workerLogger = new CrossDomainLogger { IsDebugEnabled = Logger.IsDebugEnabled };
			_workerLogger.OnLogMessage += WorkerLogger_OnLogMessage;
			_workerDomainAppDomainMoleculeConverter.CustomLogger = _workerLogger;
		}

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
				// Unknown levels are logged at Debug so that no message is dropped.
				default:
					Logger.Debug(e.Message);
					break;
			}
		}

		private static string[] GetAppDomainSearchPaths()
		{
			//entryassembly or current execution assembly path
			var entryAssemblyPath = string.Empty;
			// Assembly.GetEntryAssembly is null under unmanaged hosts. In that case only the
			// current directory and the loaded assemblies' folders are searched.
			if (Assembly.GetEntryAssembly() != null)
			{
				entryAssemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}

			// The HashSet removes duplicate folders, e.g. when the current directory equals the
			// entry folder. It may still contain an empty string.
			var paths = new HashSet<string>
			{
				Environment.CurrentDirectory, // SBDD app path
				entryAssemblyPath
			};

			foreach (var assemblyInHostDomain in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					// Dynamic assemblies throw on Location, and in-memory loads return an empty
					// one. Such entries are skipped or add an empty path.
					paths.Add(Path.GetDirectoryName(assemblyInHostDomain.Location));
				}
				catch { }
			}

			return paths.ToArray();

		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				// Set first, so a repeated call returns immediately even if the worker's Dispose
				// throws.
				_disposed = true;
				_workerLogger.OnLogMessage -= WorkerLogger_OnLogMessage;
				_workerLogger = null;
				_workerDomainAppDomainMoleculeConverter?.Dispose();
				_workerDomainAppDomainMoleculeConverter = null;
			}
		}

		public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 6 * 1000 * 60/*6 min*/)
		{
			return await _workerDomainAppDomainMoleculeConverter.WriteMolecules(timeout);
		}

		public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 6 * 1000 * 60/*6 min*/)
		{
			return await _workerDomainAppDomainMoleculeConverter.ReadMolecules( timeout);
		}

		/// <summary>
		/// Writes molecules entirely in memory across the AppDomain boundary.
		/// Prefers the STREAMING contract; falls back to a file payload for
		/// workers built before streaming support.
		/// </summary>
		public async Task<WriteMoleculesBytesResult> WriteMoleculesToBytes(int timeout = 6 * 1000 * 60)
		{
			return await Task.Run(() => WriteMoleculesToBytesSync(timeout));
		}

		/// <summary>
		/// Synchronous variant. Prefers the STREAMING contract; falls back to
		/// a file payload for workers built before streaming support.
		/// </summary>
		public WriteMoleculesBytesResult WriteMoleculesToBytesSync(
			int timeout = 360000,
			EventHandler<NotificationEventArg> notificationHandler = null,
			EventHandler<ProgressEventArg> progressHandler = null)
		{
			// Workers that implement the streaming interface write straight to bytes. All others
			// go through a temporary SDF file.
			if (_workerDomainAppDomainMoleculeConverter is IInMemoryMoleculeConverterProcess inMemory)
			{
				// NotifierProxy wraps the handlers so the worker can call back across the domain
				// boundary. Null handlers leave the events empty.
				var notifier = new NotifierProxy();
				notifier.OnProgress += progressHandler;
				notifier.OnNotification += notificationHandler;

				return inMemory.WriteMoleculesToBytesSync(
					timeout,
					notifier.ExecuteOnNotification,
					notifier.ExecuteOnProgress);
			}

			return WriteBytesViaFileFallback(
				_workerDomainAppDomainMoleculeConverter,
				_output,
				timeout,
				notificationHandler,
				progressHandler);
		}

		/// <summary>
		/// File fallback: run the plain file write, then hand the produced
		/// file's bytes back. Used when the worker has no streaming support.
		/// </summary>
		internal static WriteMoleculesBytesResult WriteBytesViaFileFallback(
			IMoleculeConverterProcess worker,
			WriterOutputArgDto output,
			int timeout,
			EventHandler<NotificationEventArg> notificationHandler = null,
			EventHandler<ProgressEventArg> progressHandler = null)
		{
			var result = new WriteMoleculesBytesResult();

			try
			{
				var sdfOutput = output as SdfWriterOutputArgDto;
				// Only SDF outputs carry a file path to read back, so other writer types fail here
				// without ever calling the worker.
				if (sdfOutput == null || string.IsNullOrWhiteSpace(sdfOutput.SdfFilePath))
				{
					result.IsOk = false;
					result.ErrorMessage = "In-memory fallback requires an SDF output with a file path to read bytes from.";
					return result;
				}

				var notifier = new NotifierProxy();
				notifier.OnProgress += progressHandler;
				notifier.OnNotification += notificationHandler;

				var fileResult = worker.WriteMoleculesSync(
					timeout,
					notifier.ExecuteOnNotification,
					notifier.ExecuteOnProgress);

				if (fileResult == null || !fileResult.IsOk)
				{
					result.IsOk = false;
					// A null result means the worker gave no information, so a generic message is
					// used.
					result.ErrorMessage = fileResult?.ErrorMessage ?? "Worker write failed.";
					return result;
				}

				// The file is read only after a successful write. PayloadLength mirrors the array
				// length, e.g. a 2048-byte file gives 2048.
				result.Payload = File.ReadAllBytes(sdfOutput.SdfFilePath);
				result.PayloadLength = result.Payload.Length;
				result.ContentType = MoleculeContentTypes.ForWriterType(output.WriterType);
				result.NumberOfMoleculesWritten = fileResult.NumberOfMoleculesWritten;
				result.IsOk = true;
			}
			catch (Exception e)
			{
				result.IsOk = false;
				// ToString keeps the stack trace, and the method never throws to the caller.
				result.ErrorMessage = e.ToString();
			}

			return result;
		}

		/// <summary>
		/// Synchronous write.
		/// </summary>
		public WriteMoleculesResult WriteMoleculesSync(
			int timeout = 360000,
			EventHandler<NotificationEventArg> notificationHandler = null,
			EventHandler<ProgressEventArg> progressHandler = null)
		{
			var notifier = new NotifierProxy();
			notifier.OnProgress += progressHandler;
			notifier.OnNotification += notificationHandler;

			return _workerDomainAppDomainMoleculeConverter.WriteMoleculesSync(
				timeout,
				notifier.ExecuteOnNotification,
				notifier.ExecuteOnProgress);
		}

		/// <summary>
		/// Synchronous read.
		/// </summary>
		public ReadMoleculesResult ReadMoleculesSync(
			int timeout = 360000,
			EventHandler<NotificationEventArg> notificationHandler = null,
			EventHandler<ProgressEventArg> progressHandler = null)
		{
			var notifier = new NotifierProxy();
			notifier.OnProgress += progressHandler;
			notifier.OnNotification += notificationHandler;

			return _workerDomainAppDomainMoleculeConverter.ReadMoleculesSync(
				timeout,
				notifier.ExecuteOnNotification,
				notifier.ExecuteOnProgress);
		}

		public void SubscribeToProgress(EventHandler<ProgressEventArg> onProgress)
		{
			var notifier = new NotifierProxy();
			notifier.OnProgress += onProgress;

			// Each call registers a new notifier, and repeated calls add handlers without removing
			// earlier ones.
			_workerDomainAppDomainMoleculeConverter.SubscribeToProgress(notifier.ExecuteOnProgress);
		}

		public void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification)
		{
			var notifier = new NotifierProxy();
			notifier.OnNotification += onNotification;

			_workerDomainAppDomainMoleculeConverter.SubscribeToNotification(notifier.ExecuteOnNotification);
		}

		public ICustomLogger CustomLogger
		{
			get => _workerLogger;

			set
			{
				// Only CrossDomainLogger can raise events across the boundary. Other ICustomLogger
				// types are ignored silently.
				if (value is CrossDomainLogger logger)
				{
					_workerLogger = logger;
				}
			}
		}
	}
}
