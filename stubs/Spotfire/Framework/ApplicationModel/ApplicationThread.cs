// Stands in for the host API: the application thread. Invocations run at once, one at a time.
namespace Spotfire.Dxp.Framework.ApplicationModel
{
    public delegate void ApplicationInvocation();

    public sealed class ApplicationThread
    {
        private readonly object m_sync = new object();

        public void Invoke(ApplicationInvocation invocation)
        {
            lock (m_sync)
            {
                invocation();
            }
        }

        public void InvokeAsynchronously(ApplicationInvocation invocation)
        {
            Invoke(invocation);
        }

        /// <summary>
        /// Runs the work on a background thread of its own.
        /// </summary>
        public void ExecuteOnWorkerThread(string name, System.Action work)
        {
            new System.Threading.Thread(() => work()) { Name = name, IsBackground = true }.Start();
        }
    }
}
