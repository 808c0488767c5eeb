using System;
using System.Collections.Concurrent;
using ClientAutomationCommon.Core;
using MashupWebPanel.Core.Context;
using SeltezoLicensing;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Preferences;

namespace MashupWebPanel.Core.Utils
{
    public static class WebPanelHelpers
    {
        private static readonly ConcurrentDictionary<Type, string> LicenseProjectNames = new ConcurrentDictionary<Type, string>();

        /// <summary>
        /// The licence project whose key the preference of type T holds.
        /// </summary>
        public static void RegisterLicenseProjectName<T>(string licenseProjectName) where T : Preference
        {
            LicenseProjectNames[typeof(T)] = licenseProjectName;
        }

        internal static string GetLicenseProjectName(Type preferenceType)
        {
            return LicenseProjectNames.TryGetValue(preferenceType, out string name) ? name : ApplicationContext.LicenseProjectName;
        }

        /// <summary>
        /// True, with an error notification, when the web panel preference's licence key is not
        /// valid for the project or has expired.
        /// </summary>
        public static bool CheckLicenseExpired(string licenseProjectName, PreferenceManager pm, NotificationService notifier)
        {
            Preference preference = pm.GetPreference<Preference>();
            if (License.Check(preference.LicenseKey, licenseProjectName) && CheckLicense.GetLicenseExpirationDate(preference.LicenseKey) > DateTime.Now)
                return false;
            notifier.AddErrorNotification(MashupWebPanelApplicationContext.GetPanelTitle(), "The licence key is not valid or has expired.",
                $"Please set a valid licence key in the \"{preference.Category} > {preference.SubCategory}\" preferences.");
            return true;
        }
    }
}
