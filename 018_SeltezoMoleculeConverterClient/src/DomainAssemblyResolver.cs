/*
 * Resolves assemblies that the AppDomain this object is built in cannot bind on its own. The
 * constructor hooks that domain's AssemblyResolve event. Each request is answered with an already
 * loaded assembly of the same simple name. Failing that, it scans this assembly's folder and the
 * given search paths for matching .dll or .exe files and loads the requested version, or else the
 * highest one found. Messages go to CustomLogger when it is set, otherwise to log4net, and Dispose
 * unhooks the resolve handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using AppDomain = System.AppDomain;
using Seltezo.MoleculeConverter.Common;


namespace Seltezo.MoleculeConverter.Client
{
	/// <summary>
	/// Class used to resolve assembly when necessary
	/// </summary>
	public class DomainAssemblyResolver : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Searched after the executing assembly's folder. The resolver passes it to AddRange, so
		/// it must not be null.
		/// </summary>
		readonly string[] _assembliesSearchPaths;
		private bool _disposed;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(DomainAssemblyResolver));
		public CrossDomainLogger CustomLogger { get; set; }

		/// <param name="assembliesOtherSearchPaths">paths where the assemblies are looked for when not existing in the current AppDomain</param>
		public DomainAssemblyResolver(string[] assembliesOtherSearchPaths)
		{
			_assembliesSearchPaths = assembliesOtherSearchPaths;

			//Locate the assembly in the app directory
			AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolveForInnerDomain;

			AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
			{
				LogError($"Unhandled exception in domain {AppDomain.CurrentDomain.FriendlyName} : {args.ExceptionObject}");
			};
		}

		/// <summary>
		/// Callback of the AssemblyResolve method of our's worker app domain
		/// </summary>
		public Assembly OnAssemblyResolveForInnerDomain(object sender, ResolveEventArgs args)
		{
			LogDebug("Trying to resolve assembly " + args.Name);

			var simpleAssemblyName = args.Name.Split(',')[0];
			var requestedAssembly =
				AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(
					a => a.FullName.Split(',')[0] == simpleAssemblyName);

			if (requestedAssembly != null) //if the assembly is already in the domain
			{
				return requestedAssembly;
			}

			//if the assembly is provided in the appdomain
			var assemblyExtensions = new[] { ".dll", ".exe" };

			var applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			if (applicationPath == null)
			{
				// Returning null leaves the request unresolved by this handler.
				return null;
			}

			var pathVersionDictionary = new Dictionary<Version, string>();

			foreach (var assemblyExtension in assemblyExtensions)
			{
				// A request already ending in the extension is used as the file name as it is.
				// Otherwise "Foo, Version=..." becomes "foo.dll" and then "foo.exe".
				var assemblyFileName = args.Name.EndsWith(assemblyExtension, true, CultureInfo.CurrentCulture) ? args.Name : (args.Name.Split(',')[0] + assemblyExtension).ToLower();

				var folderPaths = new List<string>() { applicationPath };
				folderPaths.AddRange(_assembliesSearchPaths);

				foreach (var folderPath in folderPaths)
				{
					try
					{
						var assemblyPath = Path.Combine(folderPath, assemblyFileName);

						if (File.Exists(assemblyPath))
						{
							var version = AssemblyName.GetAssemblyName(assemblyPath).Version;
							// Files are keyed by version, so the first file seen for a version
							// wins. The scan takes .dll before .exe, and the executing folder
							// before the search paths.
							if (!pathVersionDictionary.ContainsKey(version))
							{
								pathVersionDictionary.Add(version, assemblyPath);
							}
						}
					}
					catch (Exception e)
					{
						LogDebug($"Could not inspect assembly at {folderPath}: {e.Message}");
					}
				}
			}

			if (!pathVersionDictionary.Any())
			{
				LogWarn("Assembly " + args.Name + " not found !");
				return null;
			}

			// Try to honour the requested version if it is available.
			Version requestedVersion = null;
			if (args.Name.Contains("Version="))
			{
				try
				{
					requestedVersion = new Version(args.Name.Split(',')[1].Split('=')[1].Trim());
				}
				catch
				{
				}
			}

			Version selectedVersion;
			if (requestedVersion != null && pathVersionDictionary.ContainsKey(requestedVersion))
			{
				selectedVersion = requestedVersion;
				LogDebug($"Requested assembly {args.Name}. Exact version {selectedVersion} found.");
			}
			else
			{
				// Fall back to the highest version available (typical binding-redirect behaviour).
				selectedVersion = pathVersionDictionary.Keys.Max();
				LogWarn($"Assembly {args.Name}: requested version {requestedVersion} not found. "
						+ $"Redirecting to available version {selectedVersion} (binding redirect).");
			}

			var fullPath = pathVersionDictionary[selectedVersion];
			LogDebug("Assembly found at " + fullPath + ". Now loading it.");

			return Assembly.LoadFile(fullPath);
		}

		private void LogDebug(string message)
		{
			// Debug messages go to CustomLogger only when its debug flag is on. Otherwise they
			// fall back to log4net, whose own level then applies.
			if (CustomLogger != null && CustomLogger.IsDebugEnabled)
			{
				CustomLogger.Debug(message);
			}
			else
			{
				Logger.Debug(message);
			} 
		}

		private void LogError(string message)
		{
			// Unlike debug messages, errors and warnings go to CustomLogger whenever one is set.
			if (CustomLogger != null)
			{
				CustomLogger.Error(message);
			}
			else
			{
				Logger.Error(message);
			} 
		}

		private void LogWarn(string message)
		{
			if (CustomLogger != null)
			{
				CustomLogger.Warn(message);
			}
			else
			{
				Logger.Warn(message);
			} 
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
				// Set first so that a second Dispose call returns at once.
				_disposed = true;
				AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolveForInnerDomain;
			}
		}
	}
}
