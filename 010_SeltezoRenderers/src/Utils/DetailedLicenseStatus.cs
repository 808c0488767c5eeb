/*
 * Lists the possible outcomes of a license check, including a not-activated state.
 */
namespace Seltezo.Renderers.Utils
{
    public enum DetailedLicenseStatus
    {
        LicenseOk,
        LicenseExpired,
        LicenseEmpty,
        SpotfireLicenseNotActivated
    }
}
