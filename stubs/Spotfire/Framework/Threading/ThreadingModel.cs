// Stands in for the host API: how many threads the host gives an extension's work.
namespace Spotfire.Dxp.Framework.Threading
{
    public sealed class ThreadingModel
    {
        private ThreadingModel(int threadCount)
        {
            ThreadCount = threadCount;
        }

        internal int ThreadCount { get; }

        public static ThreadingModel CreateDedicatedThreadingModel(int threadCount)
        {
            return new ThreadingModel(threadCount);
        }
    }
}
