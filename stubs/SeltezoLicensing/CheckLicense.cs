// Stands in for the SeltezoLicensing licence-key library: no key is ever valid.
using System;

namespace SeltezoLicensing
{
    public static class CheckLicense
    {
        public static bool CheckLicenseKey(string key, string project)
        {
            return false;
        }

        /// <summary>
        /// Every key reads as long expired.
        /// </summary>
        public static DateTime GetLicenseExpirationDate(string key)
        {
            return DateTime.MinValue;
        }
    }
}
