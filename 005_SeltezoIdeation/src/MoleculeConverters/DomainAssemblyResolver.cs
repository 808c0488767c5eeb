/*
 * Resolves assemblies that fail to load in the app domain where it is constructed. The constructor
 * hooks that domain's AssemblyResolve and logs its unhandled exceptions. For each request, the
 * handler first reuses an already loaded assembly with the same simple name. Otherwise it looks
 * for a .dll or .exe of that name in the executing assembly's directory and then in the given
 * search paths, keys the candidates by file version, and loads the requested version or the
 * highest one found. Derived from MarshalByRefObject, it can be created in another domain and
 * called through a proxy. Dispose removes only the resolve handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Seltezo.MoleculeConverter.Common;
using log4net;
using static System.Reflection.Assembly;

namespace Seltezo.Ideation.MoleculeConverters
{
    public class DomainAssemblyResolver : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Caller-supplied directories, searched after the executing assembly's directory.
        /// </summary>
        private readonly string[] _assembliesSearchPaths;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DomainAssemblyResolver));
        private bool _disposed;
        /// <summary>
        /// When set, receives warnings and errors; debug messages go to it only while its
        /// IsDebugEnabled is true, otherwise to the static log4net logger.
        /// </summary>
        public CrossDomainLogger CustomLogger { get; set; }

        public DomainAssemblyResolver(string[] assembliesOtherSearchPaths)
        {
            _assembliesSearchPaths = assembliesOtherSearchPaths;

            // AppDomain.CurrentDomain is the domain that runs this constructor, so resolution
            // applies to whichever domain instantiates the object.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolveForInnerDomain;
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                LogError($"Unhandled exception in domain {AppDomain.CurrentDomain.FriendlyName} : {args.ExceptionObject}");
            };
        }

        public Assembly OnAssemblyResolveForInnerDomain(object sender, ResolveEventArgs args)
        {
            LogDebug("Trying to resolve assembly " + args.Name);
            var simpleAssemblyName = args.Name.Split(',')[0];
            // Matches on simple name only, so a loaded assembly is returned whatever version was
            // requested.
            var alreadyLoaded =
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Split(',')[0] == simpleAssemblyName);
            if (alreadyLoaded != null)
            {
                return alreadyLoaded;
            }

            // search in current appdomain directory (where all converter assemblies should be)
            var assemblyToLoad = string.Empty;

            var exts = new List<string>
            {
                ".dll",
                ".exe"
            };

            var curAssemblyPath = Path.GetDirectoryName(GetExecutingAssembly().Location);
            if (curAssemblyPath == null)
            {
                return null;
            }

            var foundAssemblyLocation = string.Empty;
            var foundAssembly = false;
            var files = new Dictionary<Version, string>();

            foreach (var ext in exts)
            {
                // A name already ending in the extension (case-insensitively) is used as is;
                // otherwise the simple name gets the extension, e.g. "Foo.dll" on the first pass
                // and "Foo.exe" on the second.
                assemblyToLoad = args.Name.EndsWith(ext, true, System.Globalization.CultureInfo.CurrentCulture) ? args.Name : args.Name.Split(',')[0] + ext;
                
                // The executing directory comes first; with the first-wins rule below, it beats
                // other directories for the same file version.
                var searchPathsInOrder = new List<string> { curAssemblyPath };
                searchPathsInOrder.AddRange(_assembliesSearchPaths);

                foreach (var searchPath in searchPathsInOrder)
                {
                    var curSeachPath = Path.Combine(searchPath, assemblyToLoad);
                    if (File.Exists(curSeachPath))
                    {
                        // Keyed by file version, not assembly version; a file without a parsable
                        // file version is skipped.
                        Version version;
                        if (!Version.TryParse(FileVersionInfo.GetVersionInfo(curSeachPath).FileVersion, out version)) continue;
                        // Only the first path found for a version is kept, so .dll beats .exe and
                        // earlier directories beat later ones.
                        if (!files.ContainsKey(version))
                        {
                            files.Add(version, curSeachPath);
                        }
                    }
                }
            }

            if (files.Any())
            {
                foundAssembly = true;

                var requestedVersion = args.Name.Contains("Version=") ? new Version(args.Name.Split(',')[1].Split('=')[1]) : files.Keys.Max();
                //If requested version doesn't exist, use most recent version
                requestedVersion = files.ContainsKey(requestedVersion) ? requestedVersion : files.Keys.Max();
                LogDebug($"Requested assembly {args.Name}. Trying to load version {requestedVersion}");

                foundAssemblyLocation = files[requestedVersion];
            }

            if (!foundAssembly)
            {
                LogWarn("Assembly " + args.Name + " not found !");
                return null;
            }

            LogDebug("Assembly found at " + foundAssemblyLocation + ". Now loading it.");
            // LoadFile loads from this exact path rather than probing.
            return LoadFile(foundAssemblyLocation);
        }

        private void LogDebug(string message)
        {
            // Debug goes to log4net whenever the custom logger is absent or has debug disabled.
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

        /// <summary>
        /// Only the first call does work; the unhandled-exception handler added in the constructor
        /// stays subscribed.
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

                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolveForInnerDomain;
            }
        }
    }
}
