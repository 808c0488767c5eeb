/*
 * Runs the molecule converter inside a separate application domain and forwards each interface
 * call across the domain boundary. A static constructor creates one worker domain per process,
 * roots it at the host's folder, and installs an assembly resolver there, fed with every folder
 * the current domain loads from. Each instance creates its own converter in that shared domain and
 * routes the worker's log messages to this side's log4net logger. Progress and notification
 * callbacks come back through NotifierProxy objects held by reference.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Sbdf
{
	public class InMemoryMoleculeConverterProxy : IMoleculeConverterProcess, IDisposable
	{
		private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(InMemoryMoleculeConverterProxy));

		private static readonly AppDomain WorkerDomain;
		private static readonly DomainAssemblyResolver WorkerDomainAssembliesResolver;
		private static readonly CrossDomainLogger WorkerDomainAssembliesResolverLogger;

		private InMemoryMoleculeConverter _workerDomainInMemoryMoleculeConverter;
		private bool _disposed;
		private CrossDomainLogger _workerLogger;

		static InMemoryMoleculeConverterProxy()
		{
			// The host folder comes from the loaded Spotfire.Dxp assembly, or else from the worker
			// host assembly, or else from the current directory.
			Assembly dir = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp,"));
			if (dir == null)
			{
				dir = AppDomain.CurrentDomain.GetAssemblies()
					.FirstOrDefault(a => a.FullName.Contains("Spotfire.Dxp.Worker.Host,"));
			}

			var filepath = dir != null ? Path.GetDirectoryName(dir.Location) : Environment.CurrentDirectory;
			var setup = new AppDomainSetup() { ApplicationBase = filepath };

			WorkerDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
			WorkerDomain.Load(typeof(InMemoryMoleculeConverter).Assembly.GetName());

			// Debug forwarding copies this logger's debug setting at type initialisation.
			WorkerDomainAssembliesResolverLogger = new CrossDomainLogger() { IsDebugEnabled = Logger.IsDebugEnabled };
			WorkerDomainAssembliesResolverLogger.OnLogMessage += WorkerLogger_OnLogMessage;

			// The resolver is constructed inside the worker domain, with the search-path array as
			// its only constructor argument, and is returned here as a proxy.
			WorkerDomainAssembliesResolver = (DomainAssemblyResolver)WorkerDomain.CreateInstanceFromAndUnwrap(
				typeof(DomainAssemblyResolver).Assembly.Location, typeof(DomainAssemblyResolver).FullName, false,
				BindingFlags.Public | BindingFlags.Instance, null, new object[] { GetAppDomainSearchPaths() },
				CultureInfo.CurrentCulture, null);
			WorkerDomainAssembliesResolver.CustomLogger = WorkerDomainAssembliesResolverLogger;
		}


		public InMemoryMoleculeConverterProxy(LiveDesignReaderInputArgDto input, LiveDesignSbdfWriterOutputArgDto output, string tempPath)
		{
			// Input, output and temp path are passed across the domain boundary to the converter's
			// constructor, so they must be serialisable or remotable.
			this._workerDomainInMemoryMoleculeConverter = (InMemoryMoleculeConverter)WorkerDomain.CreateInstanceFromAndUnwrap(
				typeof(InMemoryMoleculeConverter).Assembly.Location, typeof(InMemoryMoleculeConverter).FullName, false,
				BindingFlags.Public | BindingFlags.Instance, null, new object[] { input, output, tempPath }, CultureInfo.CurrentCulture,
				null);

			_workerLogger = new CrossDomainLogger() { IsDebugEnabled = Logger.IsDebugEnabled };
			_workerLogger.OnLogMessage += WorkerLogger_OnLogMessage;
			_workerDomainInMemoryMoleculeConverter.CustomLogger = _workerLogger;
		}

		/// <summary>
		/// Maps worker log levels to log4net levels; Debug and any unlisted level go to Debug.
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
		/// Gathers the current directory, the entry assembly's folder and every loaded assembly's
		/// folder, with duplicates dropped by the set. Assemblies whose location cannot be read are
		/// skipped silently.
		/// </summary>
		private static string[] GetAppDomainSearchPaths()
		{
			var dirs = new HashSet<string>()
			{
				Environment.CurrentDirectory,
				Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)
			};

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					dirs.Add(Path.GetDirectoryName(assembly.Location));
				}
				catch
				{
				}
			}

			return dirs.ToArray();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Only the first call has effect. It unhooks the log handler and disposes the worker
		/// converter, leaving the shared worker domain loaded.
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
				_workerLogger.OnLogMessage -= WorkerLogger_OnLogMessage;
				_workerLogger = null;

				_workerDomainInMemoryMoleculeConverter?.Dispose();
				_workerDomainInMemoryMoleculeConverter = null;
			}
		}


		/// <summary>
		/// The default of 360000 milliseconds is six minutes.
		/// </summary>
		public async Task<WriteMoleculesResult> WriteMolecules(int timeout = 360000)
		{
			return await _workerDomainInMemoryMoleculeConverter.WriteMolecules(timeout);
		}

		public async Task<ReadMoleculesResult> ReadMolecules(int timeout = 360000)
		{
			return await _workerDomainInMemoryMoleculeConverter.ReadMolecules(timeout);
		}

		public WriteMoleculesResult WriteMoleculesSync(int timeout = 360000,
			EventHandler<NotificationEventArg> notificationHandler = null,
			EventHandler<ProgressEventArg> progressHandler = null)
		{
			// The handlers are wrapped in a NotifierProxy so the worker can call back into this
			// domain. A null handler leaves its event empty, so that callback does nothing.
			var sub = new NotifierProxy();
			sub.OnProgress += progressHandler;
			sub.OnNotification += notificationHandler;
			return
				_workerDomainInMemoryMoleculeConverter.WriteMoleculesSync(timeout, sub.ExecuteOnNotification, sub.ExecuteOnProgress);
		}
		public ReadMoleculesResult ReadMoleculesSync(int timeout = 360000,
			EventHandler<NotificationEventArg> notificationHandler = null,
			EventHandler<ProgressEventArg> progressHandler = null)
		{
			var sub = new NotifierProxy();
			sub.OnProgress += progressHandler;
			sub.OnNotification += notificationHandler;
			return _workerDomainInMemoryMoleculeConverter.ReadMoleculesSync(timeout, sub.ExecuteOnNotification, sub.ExecuteOnProgress);
		}

		public void SubscribeToProgress(EventHandler<ProgressEventArg> onProgress)
		{
			var sub = new NotifierProxy();
			sub.OnProgress += onProgress;
			_workerDomainInMemoryMoleculeConverter.SubscribeToProgress(sub.ExecuteOnProgress);
		}

		public void SubscribeToNotification(EventHandler<NotificationEventArg> onNotification)
		{
			var sub = new NotifierProxy();
			sub.OnNotification += onNotification;
			_workerDomainInMemoryMoleculeConverter.SubscribeToNotification(sub.ExecuteOnNotification);
		}
	}

	/// <summary>
	/// Stays in the caller's domain and is passed by reference, so its Execute methods run here
	/// when the worker reports progress or notifications.
	/// </summary>
	[Serializable]
	public class NotifierProxy : MarshalByRefObject
	{
		public event EventHandler<ProgressEventArg> OnProgress;

		public event EventHandler<NotificationEventArg> OnNotification;

		public void ExecuteOnProgress(object sender, ProgressEventArg arg)
		{
			OnProgress?.Invoke(sender, arg);
		}

		public void ExecuteOnNotification(object sender, NotificationEventArg arg)
		{
			OnNotification?.Invoke(sender, arg);
		}

		/// <summary>
		/// Returning null gives the remote reference an unlimited lease, so it is not reclaimed
		/// while the worker holds the callbacks.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

	}
	/// <summary>
	/// Severity of a forwarded worker log message, translated by WorkerLogger_OnLogMessage.
	/// </summary>
	public enum LogMessageLevel
	{
		Info,
		Warning,
		Error,
		Debug,
	}
}
