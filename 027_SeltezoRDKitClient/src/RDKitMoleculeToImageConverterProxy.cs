namespace Seltezo.RDKit.Client
{
    using System;
    using System.Security;
    using Common;
    using Framework.Workers.Isolated;
    using log4net;
    /// <summary>
    /// Proxy class for interacting with RDKit molecule converter for 2D image generation.
    /// </summary>
    public class RdKitMoleculeToImageConverterProxy : WorkerProxy<IRdKitMoleculeToImageConverter>, IRdKitMoleculeToImageConverter
    {
        /// <summary>
        /// Used in Dispose, where the settable Logger property may not have been assigned.
        /// </summary>
        private static readonly ILog ClassLogger = LogManager.GetLogger(typeof(RdKitMoleculeToImageConverterProxy));
        /// <summary>
        /// Separate from the format converter proxy's lock, so the two proxy types each create
        /// their own shared domain.
        /// </summary>
        private static readonly object WorkerDomainLock = new object();
        
        /// <summary>
        /// Shared by every instance of this class; once set, later instances reuse it.
        /// </summary>
        private static AppDomain GlobalWorkerDomain = null;
        
        private static DomainAssemblyResolver GlobalWorkerDomainAssembliesResolver = null;
        
        /// <summary>
        /// One process-wide sponsor keeps the shared resolver's remoting lease from expiring
        /// between calls.
        /// </summary>
        private static WorkerSponsor GlobalSponsor = new WorkerSponsor();

        /// <summary>
        /// Initializes a new instance of the <see cref="RdKitMoleculeToImageConverterProxy"/> class.
        /// </summary>
        public RdKitMoleculeToImageConverterProxy() : base("Seltezo.RDKit.Core.dll", "Seltezo.RDKit.Core.RdKitMoleculeToImageConverter") { }
        
        // Need to use a singleton appdomain to share between all instance use of rdkit visualization.
        /// <summary>
        /// Creates a new worker processs domain.
        /// </summary>
        protected override  void CreateWorkerDomain()
        {
           
            // The unlocked check lets calls after the first skip the lock.
            if (GlobalWorkerDomain == null || GlobalWorkerDomainAssembliesResolver == null)
            {
                lock (WorkerDomainLock)
                {
                    // Checked again under the lock so two threads racing past the first check
                    // create only one domain.
                    if (GlobalWorkerDomain == null || GlobalWorkerDomainAssembliesResolver == null)
                    {
                        // The base call sets the instance fields; they are copied into the statics
                        // right after so later instances find them.
                        base.CreateWorkerDomain();
                        GlobalWorkerDomain = WorkerDomain;
                        GlobalWorkerDomainAssembliesResolver = WorkerDomainAssembliesResolver;

                        // The resolver is a remote object, so without a sponsor its lease could
                        // expire and later calls into the domain would fail.
                        System.Runtime.Remoting.Lifetime.ILease lease = System.Runtime.Remoting.RemotingServices.GetLifetimeService(WorkerDomainAssembliesResolver) as System.Runtime.Remoting.Lifetime.ILease;
                        lease.Register(GlobalSponsor);
                    }
                }
            }
            // Runs whether or not this call created the domain, so every instance uses the same
            // one.
            WorkerDomain = GlobalWorkerDomain;
            WorkerDomainAssembliesResolver = GlobalWorkerDomainAssembliesResolver;
        }
       
        /// <summary>
        /// Generates a depiction of a molecule in SVG format.
        /// </summary>
        /// <param name="moleculeInMolBlockFormat">A molecule in mol file format.</param>
        /// <param name="options">The depiction options.</param>
        /// <returns>The molecule depiction in SVG format.</returns>
        public string FromMolToSvg(string moleculeInMolBlockFormat, ConverterOption options = null)
        {
            // The call crosses into the worker domain; arguments and the result are passed through
            // remoting.
            return Worker.FromMolToSvg(moleculeInMolBlockFormat,  options);
        }

        /// <summary>
        /// Generates a depiction of molecule in SVG format from a molecule in SMILES format.
        /// </summary>
        /// <param name="moleculeInSmilesFormat">The molecule in SMILES format.</param>
        /// <param name="options">The depiction options.</param>
        /// <returns>The molecule depiction in SVG format.</returns>
        public string FromSmilesToSvg(string moleculeInSmilesFormat, ConverterOption options = null)
        {
            return Worker.FromSmilesToSvg(moleculeInSmilesFormat, options);
        }

        /// <summary>
        /// Generates a depiction of molecule in PNG format from a molecule in SMILES format
        /// </summary>
        /// <param name="moleculeInSmilesFormat">The molecule in SMILES format</param>
        /// <param name="options">The depiction options</param>
        /// <returns> The molecule depiction in PNG format</returns>
        public string FromSmilesToPng(string moleculeInSmilesFormat, ConverterOption options = null)
        {
            // The PNG result comes back as a string rather than bytes.
            return Worker.FromSmilesToPng(moleculeInSmilesFormat, options);
        }

        /// <summary>
        /// Generates a depiction of a molecule in PNG image format.
        /// </summary>
        /// <param name="moleculeInMolBlockFormat">The molecule in mol format</param>
        /// <param name="options">The depiction options</param>
        /// <returns>The molecule depiction in PNG format</returns>
        public string FromMolToPng(string moleculeInMolBlockFormat, ConverterOption options = null)
        {
            return Worker.FromMolToPng(moleculeInMolBlockFormat, options);
        }

        /// <summary>
        /// Generates a depiction of a molecule in SVG format.
        /// </summary>
        /// <param name="moleculeInInChiFormat"> The molecule in InChi format. </param>
        /// <param name="options"> The depiction options. </param>
        /// <returns> The molecule depiction in SVG format </returns>
        public string FromInChiToSvg(string moleculeInInChiFormat, ConverterOption options = null)
        {
            return Worker.FromInChiToSvg(moleculeInInChiFormat, options);
        }

        /// <summary>
        /// Generates a depiction of a molecule in PNG format prom a molecule in InChi format.
        /// </summary>
        /// <param name="moleculeInInchiFormat"> The molecule in Inchi format </param>
        /// <param name="options"> The depitcion options. </param>
        public string FromInChiToPng(string moleculeInInchiFormat, ConverterOption options = null)
        {
            return Worker.FromInChiToPng(moleculeInInchiFormat, options);
        }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        public ICustomLogger Logger { get; set; }

        /// <summary>
        /// Generates en svg depiction from a molecule in helm format.
        /// </summary>
        /// <param name="moleculeInHELMFormat">A molecule in helm text.</param>
        /// <param name="options">The depiction options </param>
        /// <returns> The molecule depiction in SVG or png depending on options.</returns>
        public string FromHelmToSvg(string moleculeInHELMFormat, ConverterOption options = null)
        {
            return Worker.FromHelmToSvg(moleculeInHELMFormat, options);
        }

        /// <summary>
        ///  Generates a depiction of a molecule inhelm format to png format
        /// </summary>
        /// <param name="moleculeInHELMFormat"> The molecule in helm format </param>
        /// <param name="options"> The depiction options. </param>
        public string FromHelmToPng(string moleculeInHELMFormat, ConverterOption options = null)
        {
            return Worker.FromHelmToPng(moleculeInHELMFormat, options);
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
                // Teardown only runs on an explicit Dispose call; a call with disposing false just
                // returns.
                if (disposing)
                {
                    try
                    {
                        Worker.Logger.OnLogMessage -= WorkerLogger_OnLogMessage;
                        // Only the per-instance worker lease is released; the shared domain and
                        // its global sponsor are left for other instances.
                        System.Runtime.Remoting.Lifetime.ILease lease = System.Runtime.Remoting.RemotingServices.GetLifetimeService(Worker as MarshalByRefObject) as System.Runtime.Remoting.Lifetime.ILease;
                        if (lease != null)
                        {
                            lease.Unregister(Sponsor);
                        }
                        // The worker is disposed only if it implements IDisposable.
                        if (Worker is IDisposable)
                        {
                            Worker.Dispose();
                        }
                        // Checked because the finally block may already have set Sponsor to null.
                        if (Sponsor != null)
                        {
                            Sponsor.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged through the class logger and not rethrown, so disposal always
                        // completes.
                        ClassLogger.Error(string.Format("Error disposing worker :\n{0}", ex));
                    }
                    finally
                    {
                        // Runs even after a failed teardown, so the instance is always marked
                        // disposed and keeps no reference to the worker.
                        Sponsor = null;
                        Worker = null;
                        Disposed = true;
                    }
                }
            }
        }
    }
}
