using System;
using System.Globalization;
using IO = System.IO;
using System.Linq;
using System.Reflection;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Sbdf
{
    /// <summary>
    /// Cette classe permet de gérer la résolution dynamique des assemblies.
    /// </summary>
    public class DomainAssemblyResolver : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DomainAssemblyResolver));

        /// <summary>
        /// Les differents chemins où l'on va rechercher les assemblies recherchées
        /// </summary>
        private readonly string[] _assembliesSearchPaths;

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainAssemblyResolver"/> class.
        /// </summary>
        /// <param name="assembliesOtherSearchPaths">The assemblies search paths.</param>
        public DomainAssemblyResolver(string[] assembliesOtherSearchPaths)
        {
            _assembliesSearchPaths = assembliesOtherSearchPaths;
            // The handler stays attached to the current domain until Dispose detaches it; a
            // resolver that is never disposed keeps answering resolve requests.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolveForInnerDomain;
        }

        /// <summary>
        /// Gets or sets the custom logger.
        /// </summary>
        public CrossDomainLogger CustomLogger { get; set; }

        /// <summary>
        /// Handler for resolvinga needed assembly. The assemblies path are defined in the installation xml at Spotfire\services\Seltezo.DataSource.LiveDesign.serviceconfig.xml under AssembliesSearchPath setting
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ResolveEventArgs" /> instance containing the event data.</param>
        /// <returns>
        /// The assembly compiled to .net standard or null if it can't be found
        /// </returns>
        public Assembly OnAssemblyResolveForInnerDomain (object sender, ResolveEventArgs args)
        {
            this.LogDebug("Trying to resolve assembly " + args.Name);
            // An assembly already loaded under the exact same full name is returned first, so the
            // same assembly is not loaded a second time.
            Assembly alreadyLoadedAssemblyInDomain = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);

            if (alreadyLoadedAssemblyInDomain != null)
            {
                return alreadyLoadedAssemblyInDomain;
            }

            string fileName = string.Empty;
            string[] extensions = { ".dll", ".exe" };
            // The folder of the executing assembly is always probed before any custom search path.
            string executingPath = IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (executingPath == null)
            {
                return null;
            }

            string filePath = string.Empty;
            bool exists = false;

            foreach (string extension in extensions)
            {
                fileName = args.Name.EndsWith(extension, true, CultureInfo.CurrentCulture) ? args.Name : (args.Name.Split(',')[0] + extension).ToLower();
                filePath = IO.Path.Combine(executingPath, fileName);
                exists = IO.File.Exists(filePath);

                if (exists)
                {
                    break;
                }

                int pathIndex = 0;

                // A null search path array throws here; an empty array simply skips the custom
                // paths.
                while (!exists && pathIndex < _assembliesSearchPaths.Length)
                {
                    filePath = IO.Path.Combine(_assembliesSearchPaths[pathIndex], fileName);
                    pathIndex++;
                    exists = IO.File.Exists(filePath);
                }

                if (exists)
                {
                    break;
                }

                // This warning is logged once for each extension that is not found, so a missing
                // assembly gives two warnings before the final one.
                this.LogWarn("Searched file " + fileName + " not found in custom search paths.");
            }

            if (!exists)
            {
                this.LogWarn("Assembly " + args.Name + " not found !");

                return null;
            }

            this.LogDebug("Assembly found at " + filePath + ". Now loading it.");

            // Loading by AssemblyName rather than by path keeps the assembly in the load context,
            // so later lookups by name can find it.
            return Assembly.Load(AssemblyName.GetAssemblyName(filePath));
        }

        /// <summary>
        /// Logs the debug.
        /// </summary>
        /// <param name="message">The message.</param>
        private void LogDebug(string message)
        {
            // Debug output goes to log4net whenever the custom logger is absent or has debug
            // turned off.
            if (CustomLogger != null && CustomLogger.IsDebugEnabled)
            {
                CustomLogger.Debug(message);
            } 
            else
            {
                Logger.Debug(message);
            }
        }

        /// <summary>
        /// Logs the warn.
        /// </summary>
        /// <param name="message">The message.</param>
        private void LogWarn(string message)
        {
            if (CustomLogger != null )
            {
                CustomLogger.Warn(message);
            }
            else
            {
                Logger.Warn(message);
            }
        }

        /// <summary>
        /// Flag: Has Dispose already been called?
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the
        /// runtime from inside the finalizer and you should not reference
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    _disposed = true;
                    // _disposed is set only on the disposing path, and a second Dispose call does
                    // not try to detach the handler again.
                    AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolveForInnerDomain;
                }
            }
        }
    }
}
