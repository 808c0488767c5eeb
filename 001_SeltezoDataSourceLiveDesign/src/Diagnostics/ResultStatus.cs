namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    /// <summary>
    /// Outcome of a diagnostic.
    /// </summary>
    public enum ResultStatus
    {
        Ok,
        Warning,
        Ko
    }

    /// <summary>
    /// State of a diagnostic worker: Run (idle or finished) or Running.
    /// </summary>
    public enum DiagnosticState
    {
        Run,
        Running
    }
}
