using System;
using System.Collections.Concurrent;
using ClientAutomationCommon.Core;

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
    }
}
