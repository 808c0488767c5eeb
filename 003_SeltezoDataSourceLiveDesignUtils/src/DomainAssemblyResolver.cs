/*
 * Helps the current application domain find assemblies it cannot resolve by itself: the
 * constructor hooks AssemblyResolve and Dispose unhooks it. The handler first reuses a loaded
 * assembly with the same simple name. Otherwise it looks for a .dll or .exe of that name in the
 * executing assembly's folder and then in the given paths, keys each hit by file version, and
 * loads the requested version or, failing that, the highest one found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    public class DomainAssemblyResolver : MarshalByRefObject, IDisposable
    {
        private readonly string[] _assembliesSearchPaths;
        private bool _disposed;

        #region Initialization

        /// <summary>
        /// The extra paths are searched after the executing assembly's folder; a null array makes
        /// AddRange throw during resolution.
        /// </summary>
        public DomainAssemblyResolver(string[] assembliesOtherSearchPaths)
        {
            _assembliesSearchPaths = assembliesOtherSearchPaths;

            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolveForInnerDomain;
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                Logger.Error("Unhandled exception in domain " + AppDomain.CurrentDomain.FriendlyName, (Exception) args.ExceptionObject);
            };
        }
        #endregion
        public void LoadAssemblyFromPath(string path)
        {
            var friendlyName = AppDomain.CurrentDomain.FriendlyName;
            var assembly = Assembly.Load(File.ReadAllBytes(path));
        }

        public Assembly OnAssemblyResolveForInnerDomain(object sender, ResolveEventArgs args)
        {
            var simpleAssemblyName = args.Name.Split(',')[0];
            var alreadyLoadedAssemblyInInnerDomain = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Split(',')[0] == simpleAssemblyName);
            if (alreadyLoadedAssemblyInInnerDomain != null)
                return alreadyLoadedAssemblyInInnerDomain;

            var assemblyName = string.Empty;
            var extensions = new[] { ".dll", ".exe" };
            var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)?.ToString();
            if (assemblyPath == null) { return null; }

            var assemblyNameWithExtension = string.Empty;
            bool foundInSearchPath = false;
            var assembliesInSearchPath = new System.Collections.Generic.Dictionary<Version, string>();
            foreach (var extension in extensions)
            {
                // A requested name that already ends in the extension is used whole; otherwise the
                // simple name gets the extension, e.g. "Foo.dll".
                assemblyName = args.Name.EndsWith(extension, true, System.Globalization.CultureInfo.CurrentCulture) ? args.Name : args.Name.Split(',')[0] + extension;
                var paths = new System.Collections.Generic.List<string> { assemblyPath };
                paths.AddRange(_assembliesSearchPaths);
                foreach (var path in paths)
                {
                    var assemblyPathWithName = Path.Combine(path, assemblyName);
                    if (File.Exists(assemblyPathWithName))
                    {
                        Version version;
                        // Files whose FileVersion does not parse are skipped, and the first file
                        // seen for a version is kept. So the executing folder wins over extra
                        // paths, and .dll wins over .exe.
                        if (!Version.TryParse(FileVersionInfo.GetVersionInfo(assemblyPathWithName).FileVersion, out version)) continue;
                        if (!assembliesInSearchPath.ContainsKey(version)) assembliesInSearchPath.Add(version, assemblyPathWithName);
                    }
                }
            }

            if (assembliesInSearchPath.Any())
            {
                foundInSearchPath = true;
                var versionToLoad = args.Name.Contains("Version=") ? new Version(args.Name.Split(',')[1].Split('=')[1]) : assembliesInSearchPath.Keys.Max();
                versionToLoad = assembliesInSearchPath.ContainsKey(versionToLoad) ? versionToLoad : assembliesInSearchPath.Keys.Max();
                assemblyNameWithExtension = assembliesInSearchPath[versionToLoad];
            }
            // Returning null lets the runtime report the load as failed.
            if (!foundInSearchPath) return null;

            return Assembly.LoadFile(assemblyNameWithExtension);
        }


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag is set only on the disposing path, so repeated Dispose calls unhook the handler
        /// once.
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

        #endregion

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DomainAssemblyResolver));
    }
}
