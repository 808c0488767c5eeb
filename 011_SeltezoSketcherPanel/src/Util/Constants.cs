/*
 * Holds notification titles, including the one the license check uses for expiry messages.
 */
namespace Seltezo.Sketcher.Panel.Util
{
    public class Constants
    {
        public static readonly string NotificationTitle = "Seltezo Sketcher";
        public static readonly string LicenseExpiration = "License Expiration";
    }
}
