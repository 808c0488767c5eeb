/*
 * A lease sponsor that keeps remote objects alive by renewing their leases until it is disposed.
 */
using System;
using System.Runtime.Remoting.Lifetime;

namespace Seltezo.Framework.Workers.Isolated
{
    /// <summary>
    /// Class used as Holder of the lease of another object
    /// </summary>
    public class WorkerSponsor : MarshalByRefObject, ISponsor, IDisposable
    {
        #region Members

        private bool _disposed;

        #endregion
        #region Properties
        public DateTime LastRenewalTime { get; private set; } = DateTime.Now;
        /// <summary>
        /// 43200 seconds is 12 hours, the extension granted on each renewal.
        /// </summary>
        public int LeaseRenewalTimeInSeconds { get; set; } = 43200;

        #endregion
        #region ISponsor Members

        public TimeSpan Renewal(ILease lease)
        {
            if (_disposed)
            {
                // Returning zero after disposal stops further renewal, so the lease can expire.
                return TimeSpan.Zero;
            }
            // Records when a lease last asked this sponsor for renewal.
            LastRenewalTime = DateTime.Now;
            return TimeSpan.FromSeconds(LeaseRenewalTimeInSeconds);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            _disposed = true;
        }

        #endregion
    }
}
