/*
 * Event arguments that pair a diagnostic worker with its result; both are set once in the
 * constructor and are read-only afterwards.
 */
using System;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public class WorkFinishedEventArg : EventArgs
    {
        public WorkFinishedEventArg(DiagnosticWorker worker, DiagnosticResult result)
        {
            Worker = worker;
            Result = result;
        }

        public DiagnosticWorker Worker { get; }

        public DiagnosticResult Result { get; }
    }
}
