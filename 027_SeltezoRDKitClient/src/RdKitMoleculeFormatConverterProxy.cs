namespace Seltezo.RDKit.Client
{
    using Common;
    using Framework.Workers.Isolated;
    using System;
    
    /// <summary>
    /// Proxy class for interacting with RDKit molecule format converter.
    /// </summary>
    public class RdKitMoleculeFormatConverterProxy : WorkerProxy<IRDKitMoleculeFormatConverter>, IRDKitMoleculeFormatConverter
    {
        /// <summary>
        /// Serializes first-time creation of the shared worker domain across all instances of this
        /// proxy type.
        /// </summary>
        private static readonly object WorkerDomainLock = new object();
        
        /// <summary>
        /// Shared by every instance of this class; once set, later instances reuse it instead of
        /// creating their own domain.
        /// </summary>
        private static AppDomain GlobalWorkerDomain = null;
        
        private static DomainAssemblyResolver GlobalWorkerDomainAssembliesResolver = null;
        
        /// <summary>
        /// One sponsor for the whole process keeps the shared resolver's remoting lease alive.
        /// </summary>
        private static WorkerSponsor GlobalSponsor = new WorkerSponsor(); 

        /// <summary>
        /// Initializes a new instance of the <see cref="RdKitMoleculeFormatConverterProxy"/> class.
        /// </summary>
        public RdKitMoleculeFormatConverterProxy() : base("Seltezo.RDKit.Core.dll", "Seltezo.RDKit.Core.RDKitMoleculeFormatConverter") { }
        
        /// <summary>
        /// Gets or sets the logger
        /// </summary>
        public ICustomLogger Logger { get; set; }

        // Need to use a sigleton appdomain to share between all instance use of rdkit visualization.
        /// <summary>
        /// Creates a new worker processs domain.
        /// </summary>
        protected override  void CreateWorkerDomain()
        {
            // Both fields are checked because the domain is only reusable when the resolver was
            // captured with it.
            if (GlobalWorkerDomain == null || GlobalWorkerDomainAssembliesResolver == null)
            {
                lock (WorkerDomainLock)
                {
                    // Checked again inside the lock so two threads that both saw null create the
                    // domain only once.
                    if (GlobalWorkerDomain == null || GlobalWorkerDomainAssembliesResolver == null)
                    {
                        // The base call fills the instance fields, which are then copied into the
                        // statics for reuse.
                        base.CreateWorkerDomain();
                        GlobalWorkerDomain = WorkerDomain;
                        GlobalWorkerDomainAssembliesResolver = WorkerDomainAssembliesResolver;

                        System.Runtime.Remoting.Lifetime.ILease lease = System.Runtime.Remoting.RemotingServices.GetLifetimeService(WorkerDomainAssembliesResolver) as System.Runtime.Remoting.Lifetime.ILease;
                        // Registered once, when the domain is created, so the sponsor covers the
                        // resolver for the process lifetime.
                        lease.Register(GlobalSponsor);
                    }
                }
            }

            // Runs on every call, so each instance points at the shared domain whether it created
            // it or not.
            WorkerDomain = GlobalWorkerDomain;
            WorkerDomainAssembliesResolver = GlobalWorkerDomainAssembliesResolver;
        }
        
        /// <summary>
        ///  Converts a molecule in mol file format to a  helm format version.
        /// </summary>
        /// <param name="moleculeInMolfileFormat">A molecule in mol file format.</param>
        /// <returns>The molecule in helm format.</returns>
        public string FromMolToHelm(string moleculeInMolfileFormat)
        {
            return Worker.FromMolToHelm( moleculeInMolfileFormat);

        }
                
        /// <summary>
        /// Disposes the proxy and its running worker.
        /// </summary>
        /// <param name="disposing">A value indicating whether the worker is being disposed indirectly.</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls do nothing once Disposed is set.
            if (!Disposed)
            {
                if (disposing)
                {
                    try
                    {
                        Worker.Logger.OnLogMessage -= WorkerLogger_OnLogMessage;
                        // The worker lives in the other domain, so its lease must be released
                        // before the proxy drops it.
                        System.Runtime.Remoting.Lifetime.ILease lease = System.Runtime.Remoting.RemotingServices.GetLifetimeService(Worker as MarshalByRefObject) as System.Runtime.Remoting.Lifetime.ILease;
                        if (lease != null)
                        {
                            lease.Unregister(Sponsor);
                        }
                        if (Worker is IDisposable)
                        {
                            Worker.Dispose();
                        }
                        Sponsor.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // Teardown errors are logged rather than thrown, so disposal always
                        // reaches the finally block.
                        Logger.Error(string.Format("Error disposing worker :\n{0}", ex));
                    }
                    finally
                    {
                        // Cleared even when teardown failed, so the proxy is never left
                        // half-disposed.
                        Sponsor = null;
                        Worker = null;
                        Disposed = true;
                    }
                }
            }
        }
    }
}
