/*
 * Hosts a worker of type T in its own AppDomain and talks to it through remoting proxies. Init
 * runs three steps in a fixed order: it creates the domain and its assembly resolver, loads the
 * core assembly, and then instantiates the worker class from that assembly. Resolver and worker
 * log messages arrive as CrossDomainLogger events and go to WorkerLogger_OnLogMessage. One
 * WorkerSponsor keeps both remote leases alive until Dispose releases them and unloads the domain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.IO;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;
using System.Globalization;

namespace Seltezo.Framework.Workers.Isolated
{
    /// <summary>
    /// T is the type the host uses to reach the worker; the class named by
    /// FullClassNameForWorkerImplementation must be castable to it in CreateWorker.
    /// </summary>
    public abstract class WorkerProxy<T> : IDisposable where T : class, ICrossDomainWorker, IDisposable
    {
        #region Memebers

        public AppDomain WorkerDomain;
        public DomainAssemblyResolver WorkerDomainAssembliesResolver;
        protected CrossDomainLogger WorkerDomainAssembliesResolverLogger;
        /// <summary>
        /// Full path of the core assembly. It is filled in by LoadCoreAssemblyInWorkerAppDomain
        /// when empty, and CreateWorker instantiates the worker from it.
        /// </summary>
        protected string CoreAssemblyPath;
        private T _worker;
        protected bool Disposed;

        public T Worker
        {
            get { return _worker; }
            protected set { _worker = value; }
        }

        #endregion

        protected WorkerProxy(string coreAssemblyFileName, string fullClassNameForWorkerImplementation,
            params object[] workerCtorArguments)
        {
            CoreAssemblyFileName = coreAssemblyFileName;
            FullClassNameForWorkerImplementation = fullClassNameForWorkerImplementation;
            WorkerCtorArguments = new List<object>(workerCtorArguments);
            Sponsor = new WorkerSponsor();
        }

        /// <summary>
        /// Shared by the worker and resolver leases, so both stay alive while it keeps renewing.
        /// </summary>
        public WorkerSponsor Sponsor { get; set; }

        protected List<object> WorkerCtorArguments { get; set; }

        public string FullClassNameForWorkerImplementation { get; set; }

        protected string CoreAssemblyFileName { get; set; }

        /// <summary>
        /// Becomes the worker domain's ApplicationBase: the entry assembly's folder, or the current
        /// directory when GetEntryAssembly returns null.
        /// </summary>
        protected virtual string GetApplicationBasePath()
        {
            var entryAssebmly = Assembly.GetEntryAssembly();
            if (entryAssebmly != null)
                return Path.GetDirectoryName(entryAssebmly.Location);

            return Environment.CurrentDirectory;
        }

        /// <summary>
        /// Order matters: the resolver created by CreateWorkerDomain loads the core assembly, and
        /// the path set during that load is used by CreateWorker.
        /// </summary>
        public void Init()
        {
            CreateWorkerDomain();
            LoadCoreAssemblyInWorkerAppDomain(CoreAssemblyFileName);
            CreateWorker(FullClassNameForWorkerImplementation, WorkerCtorArguments.ToArray());
        }

        protected virtual void LoadCoreAssemblyInWorkerAppDomain(string assemblyFileNameToLoad)
        {
            try
            {
                // The load happens only when no path was set beforehand; a subclass that presets
                // CoreAssemblyPath skips it, and CreateWorker loads from that path instead.
                if (String.IsNullOrWhiteSpace(CoreAssemblyPath))
                {
                    // The file is looked up next to the concrete proxy type's assembly, e.g. a
                    // proxy in bin/Host.dll and the name Core.dll give bin/Core.dll.
                    CoreAssemblyPath = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location),
                        assemblyFileNameToLoad);

                    WorkerDomainAssembliesResolver.LoadAssembly(CoreAssemblyPath);
                }
            }
            catch (Exception e)
            {
                // Failures are only written to the console, so Init still goes on to CreateWorker
                // with CoreAssemblyPath already set.
                Console.WriteLine(string.Format("Error loading core assembly {0} in worker domain: {1}",
                    assemblyFileNameToLoad, e));
            }
        }

        protected virtual void CreateWorkerDomain()
        {
            // While a domain exists, later calls leave it and its resolver and logger unchanged.
            if (WorkerDomain == null)
            {
                var setupInfo = new AppDomainSetup { ApplicationBase = GetApplicationBasePath() };
                WorkerDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setupInfo);

                // Loads the assemblies defining T and the concrete proxy type into the new domain
                // before any remote object is created there.
                WorkerDomain.Load(typeof(T).Assembly.GetName());
                WorkerDomain.Load(GetType().Assembly.GetName());

                //WorkerDomainAssembliesResolver needs a custom logger
                WorkerDomainAssembliesResolverLogger =
                    new CrossDomainLogger { IsDebugEnabled = true };
                // The logger is a MarshalByRefObject created here, so resolver calls made in the
                // worker domain reach it through a proxy and raise this handler in the host
                // domain.
                WorkerDomainAssembliesResolverLogger.OnLogMessage +=
                    WorkerLogger_OnLogMessage;

                // Created inside WorkerDomain and returned as a proxy; its constructor receives
                // the search paths and hooks that domain's AssemblyResolve event.
                WorkerDomainAssembliesResolver =
                    (DomainAssemblyResolver)WorkerDomain.CreateInstanceFromAndUnwrap(
                        typeof(DomainAssemblyResolver).Assembly.Location,
                        typeof(DomainAssemblyResolver).FullName,
                        false,
                        BindingFlags.Instance | BindingFlags.Public, null,
                        new object[] { GetAppDomainSearchPaths() },
                        CultureInfo.CurrentCulture, null);

                ((ILease)RemotingServices.GetLifetimeService(WorkerDomainAssembliesResolver)).
                    Register(Sponsor);

                // Until this is set, the resolver writes its messages to the console inside the
                // worker domain.
                WorkerDomainAssembliesResolver.CustomLogger =
                    WorkerDomainAssembliesResolverLogger;
            }
        }

        /// <summary>
        /// Logger worker
        /// </summary>
        protected virtual void WorkerLogger_OnLogMessage(object sender, LogMessageArg e)
        {
            // All four levels are written to the console unchanged; subclasses can override this
            // to route messages by LogLevel.
            switch (e.LogLevel)
            {
                case LogMessageLevel.Info:
                    Console.WriteLine(e.Message);
                    break;
                case LogMessageLevel.Warning:
                    Console.WriteLine(e.Message);
                    break;
                case LogMessageLevel.Error:
                    Console.WriteLine(e.Message);
                    break;
                case LogMessageLevel.Debug:
                default:
                    Console.WriteLine(e.Message);
                    break;
            }
        }

        protected virtual string[] GetAppDomainSearchPaths()
        {
            HashSet<string> searchPaths = new HashSet<string>();
            // The HashSet drops duplicates, since several loaded assemblies can share a folder.
            searchPaths.Add(Environment.CurrentDirectory);
            var entryAssebmly = Assembly.GetEntryAssembly();
            if (entryAssebmly != null)
                searchPaths.Add(Path.GetDirectoryName(entryAssebmly.Location));
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // Assemblies without a usable file location, such as dynamic ones whose
                    // Location throws, are skipped by the empty catch.
                    searchPaths.Add(Path.GetDirectoryName(assembly.Location));
                }
                catch
                {
                }
            }

            return searchPaths.ToArray();
        }

        protected virtual T CreateWorker(string fullClassNameForWorkerImplementation, params object[] workerCtorArguments)
        {
            // Instantiates the class by full name from CoreAssemblyPath inside WorkerDomain, using
            // a public instance constructor that matches workerCtorArguments.
            Worker =
                (T)WorkerDomain.CreateInstanceFromAndUnwrap(CoreAssemblyPath, fullClassNameForWorkerImplementation, false,
                    BindingFlags.Instance | BindingFlags.Public,
                    null, workerCtorArguments, CultureInfo.CurrentCulture, null);

            // Each worker gets its own host-side logger with debug enabled, feeding the same
            // handler as the resolver's logger.
            Worker.Logger =
                    new CrossDomainLogger { IsDebugEnabled = true };
            Worker.Logger.OnLogMessage +=
                WorkerLogger_OnLogMessage;

            ((ILease)RemotingServices.GetLifetimeService(Worker as MarshalByRefObject)).Register(Sponsor);
            return Worker;
        }


        #region IDisposable Support

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            if (Disposed) return;
            // Do not change this code. Put cleanup code in Dispose(bool disposing) below.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (Disposed) return;
            if (!disposing) return;

            try
            {
                // Detaches the handler and releases both leases before the worker and sponsor are
                // disposed.
                Worker.Logger.OnLogMessage -= WorkerLogger_OnLogMessage;
                ((ILease)RemotingServices.GetLifetimeService(Worker as MarshalByRefObject))?.Unregister(Sponsor);
                ((ILease)RemotingServices.GetLifetimeService(WorkerDomainAssembliesResolver))?.Unregister(Sponsor);
                Worker?.Dispose();
                Sponsor.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Error disposing worker {0}", e));
            }
            finally
            {
                // Runs even if the cleanup above threw, so the domain is unloaded and the fields
                // are reset in every case.
                if (WorkerDomain != null)
                {
                    try
                    {
                        AppDomain.Unload(WorkerDomain);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(string.Format("Error unloading worker domain {0}", e));
                    }
                    // Cleared whether or not Unload succeeded; Unload errors are only written to
                    // the console.
                    WorkerDomain = null;
                }
                Sponsor = null;
                Worker = null;
                Disposed = true;
            }
        }

        #endregion
    }
}
