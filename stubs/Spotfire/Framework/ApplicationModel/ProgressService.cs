// Stands in for the host API: progress is printed; an operation is never cancelled.
using System;

namespace Spotfire.Dxp.Framework.ApplicationModel
{
    public delegate void ProgressOperation();

    public sealed class ProgressService
    {
        public static Progress CurrentProgress { get; } = new Progress();

        public void ExecuteWithProgress(string title, string description, ProgressOperation operation)
        {
            Console.WriteLine("[progress] " + title + ": " + description);
            operation();
        }

        public void Update(string description, int done, int total, bool canCancel)
        {
            Console.WriteLine("[progress] " + description + " (" + done + "/" + total + ")");
        }
    }

    public sealed class Progress
    {
        public void ExecuteSubtask(string title)
        {
            Console.WriteLine("[progress] " + title);
        }

        public void ExecuteSubtask(string title, int total, string format, ProgressOperation operation)
        {
            Console.WriteLine("[progress] " + title);
            operation();
        }

        /// <summary>
        /// CheckCancel does nothing in this stub, whereas in Spotfire it throws once the user has
        /// cancelled the running operation.
        /// </summary>
        public void CheckCancel()
        {
        }

        public void TryReportProgress()
        {
        }

        public void BeginSubtask(string title, int total, string format)
        {
            Console.WriteLine("[progress] " + title);
        }

        public void TryReportProgress(int increment)
        {
        }
    }
}
