/*
 * Diagnostic status and message, which start as Ok and "Ok" until a check overwrites them.
 */
namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public class DiagnosticResult
    {
        public DiagnosticResult()
        {
            Status = ResultStatus.Ok;
            Message = "Ok";
        }

        public ResultStatus Status { get; set; }

        public string Message { get; set; }
    }
}
