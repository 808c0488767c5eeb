/*
 * Per-user license check result: validity, a message for the user, and a Displayed flag.
 */
namespace Seltezo.Renderers.Utils
{
    public class LicenseStatus
    {
        public bool IsOk { get; set; }
        public string Message { get; set; }
        public bool Displayed { get; set; }
    }
}
