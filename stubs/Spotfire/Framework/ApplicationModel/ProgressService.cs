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
    }

    public sealed class Progress
    {
        public void ExecuteSubtask(string title)
        {
            Console.WriteLine("[progress] " + title);
        }

        public void CheckCancel()
        {
        }

        public void TryReportProgress()
        {
        }
    }
}
