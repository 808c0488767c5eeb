using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Seltezo.Framework.Workers.Isolated
{
    /// <summary>
    /// Classe permettant de resoudre les chemins des assemblies a charger en cas d'assembly externe a charger uniquement necessaires <br/>
    /// aux dependances des assemblies de la partie coeur calcul.<br />
    /// </summary>
    public class DomainAssemblyResolver : MarshalByRefObject, IDisposable
    {
        #region Memebers
        /// <summary>
        /// Extra folders probed after the executing assembly's folder; a null array here makes the
        /// probing loop throw.
        /// </summary>
        private readonly string[] _assembliesSearchPaths;
        private bool _disposed;

        #endregion

        public CrossDomainLogger CustomLogger { get; set; }

        public DomainAssemblyResolver(string[] assembliesOtherSearchPaths)
        {
            _assembliesSearchPaths = assembliesOtherSearchPaths;
            // Hooked in the domain where this object is constructed, which is the worker domain
            // when created through CreateInstanceFromAndUnwrap.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolveForInnerDomain;
        }

        public List<string> GetLoadedAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.FullName).ToList();

        public void LoadAssembly(string assemblyFilePath) => Assembly.LoadFrom(assemblyFilePath);

        public Assembly OnAssemblyResolveForInnerDomain(object sender, ResolveEventArgs args)
        {
            LogDebug("Trying to resolve assembly " + args.Name);

            // Check if assembly has not been loaded yet
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
            // Returning an already loaded assembly by exact full name avoids loading a second copy
            // from another path.
            if (assembly != null)
            {
                return assembly;
            }

            string assemblyFileNameToSearch = string.Empty;
            string[] extensions = { ".dll", ".exe" };

            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (appPath == null) return null;

            string assemblyFileFullNameToTry = string.Empty;
            bool assemblyFileToLoadFound = false;
            foreach (string extension in extensions)
            {
                // Try in application base directory
                assemblyFileNameToSearch = args.Name.EndsWith(extension, true, CultureInfo.CurrentCulture) ? args.Name : (args.Name.Split(',')[0] + extension).ToLower();
                assemblyFileFullNameToTry = Path.Combine(appPath, assemblyFileNameToSearch);
                assemblyFileToLoadFound = File.Exists(assemblyFileFullNameToTry);
                if (assemblyFileToLoadFound)
                {
                    // Assembly we are searching found in application base directory
                    break;
                }

                // Then try in custom search paths, until you get a hit!
                int i = 0;
                // Stops at the first folder holding the file, so earlier search paths win over
                // later ones.
                while (!assemblyFileToLoadFound && i < _assembliesSearchPaths.Length)
                {
                    assemblyFileFullNameToTry = Path.Combine(_assembliesSearchPaths[i], assemblyFileNameToSearch);
                    i++;
                    assemblyFileToLoadFound = File.Exists(assemblyFileFullNameToTry);
                }
                
                // Assembly we are searching found in one of our search paths
                if (assemblyFileToLoadFound)
                {
                    break;
                }
                
                // Logged once per extension that failed, so a missing assembly gives two warnings
                // before the final one.
                LogWarn("Searched file " + assemblyFileNameToSearch + " not found in custom search paths.");
                
            }

            if (!assemblyFileToLoadFound)
            {
                LogWarn("Assembly " + args.Name + " not found !");
                return null;
            }

            LogDebug("Assembly found at " + assemblyFileFullNameToTry + ". Now loading it.");
            return Assembly.LoadFrom(assemblyFileFullNameToTry);
        }

        private void LogDebug(string message)
        {
            // Without an enabled custom logger, debug text goes to this domain's console instead
            // of reaching the host.
            if (CustomLogger != null && CustomLogger.IsDebugEnabled)
            {
                CustomLogger.Debug(message);
                return;
            }
            Console.WriteLine(message);
        }

        private void LogWarn(string message)
        {
            if (CustomLogger != null)
            {
                CustomLogger.Warn(message);
                return;
            }
            Console.WriteLine(message);
        }

        #region IDisposable Support
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) below.
            Dispose(true);
        }

        // This code added to correctly implement the disposable pattern.
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            // Only the explicit Dispose path unhooks the resolve handler; there is no finalizer.
            if (!disposing) return;

            _disposed = true;
            // After this, dependencies outside the application base are no longer found in this
            // domain.
            AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolveForInnerDomain;
        }


        #endregion
    }
}
