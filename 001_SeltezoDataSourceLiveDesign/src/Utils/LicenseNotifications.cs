using log4net;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Notifications and messages related to the plugin license.
    /// </summary>
    public static class LicenseNotifications
    {
        /// <summary>
        /// Support contact, shown in license notifications and analysis error pages.
        /// </summary>
        public const string SupportEmail = "support@vendor.example";

        /// <summary>
        /// Feature name shown in the license messages, used in the preference path
        /// "&lt;Feature&gt; > Configuration > LicenseKey".
        ///
        /// Note that the "for Spotfire" suffix is dropped from the product name.
        /// </summary>
        private static string FeatureName(string productName)
        {
            // For example, "LiveDesign Connector for Spotfire" becomes "Seltezo LiveDesign
            // Connector". The Replace is case-sensitive, and every occurrence of the suffix is
            // removed.
            return "Seltezo " + productName.Replace(" for Spotfire", "").Trim();
        }
        /// <summary>
        /// Main license expiration message.
        /// </summary>
        public static string ExpiringSoonMessage(string productName, int daysLeft) =>
            $"Your {productName} license will expire in {daysLeft} days. " +
            $"The \"{FeatureName(productName)} > Configuration > LicenseKey\" preference needs to be updated. " +
            $"Please contact Seltezo Support ({SupportEmail}) soon to get a new license key before expiration.";

        /// <summary>
        /// Main license expired/invalid message, shown both as a notification and on the
        /// analysis error page.
        /// </summary>
        public static string ExpiredOrInvalidMessage(string productName) =>
            $"Your {productName} license has expired or is invalid. " +
            $"The \"{FeatureName(productName)} > Configuration > LicenseKey\" preference needs to be updated. " +
            $"Please contact Seltezo Support ({SupportEmail}) in order to get a new license key.";

        /// <summary>
        /// Main license feature disabled message, shown both as a notification and on the
        /// analysis error page.
        /// </summary>
        public static string NotActivatedMessage(string productName) =>
            $"You do not have access to the {productName}. " +
            $"The license feature \"{FeatureName(productName)}\" is disabled. " +
            $"Please ask your administrator to enable it from Spotfire license administration or to add your user in the relevant group in order to get access.";

        /// <summary>
        /// Main license key preference not set message, shown both as a notification and on
        /// the analysis error page.
        /// </summary>
        public static string MissingKeyMessage(string productName) =>
            $"You do not have access to the {productName}. " +
            $"The \"{FeatureName(productName)} > Configuration > LicenseKey\" preference is not set. " +
            $"Please ask your administrator to fill it in from Spotfire preferences administration or to add your user in the relevant group in order to get access.";

        /// <summary>
        /// Notifies the user that the license will expire soon.
        /// </summary>
        public static void ExpiringSoon(
            NotificationService notificationService,
            string productName,
            int daysLeft)
        {
            // A null service skips the notification silently; the same holds for the methods
            // below.
            notificationService?.AddWarningNotification(
                $"{productName} License",
                "License key will expire soon",
                ExpiringSoonMessage(productName, daysLeft));
        }

        /// <summary>
        /// Notifies the user that the license has expired or is invalid.
        /// </summary>
        public static void ExpiredOrInvalid(NotificationService notificationService, string productName)
        {
            notificationService?.AddErrorNotification(
                $"{productName} License",
                "License key has expired or is invalid",
                ExpiredOrInvalidMessage(productName));
        }

        /// <summary>
        /// Notifies the user that the license feature is disabled.
        /// </summary>
        public static void NotActivated(NotificationService notificationService, string productName)
        {
            notificationService?.AddErrorNotification(
                $"{productName} License",
                "License feature is disabled",
                NotActivatedMessage(productName));
        }

        /// <summary>
        /// Notifies the user that the license key preference is not set.
        /// </summary>
        public static void MissingKey(NotificationService notificationService, string productName)
        {
            notificationService?.AddErrorNotification(
                $"{productName} License",
                "License key is not set",
                MissingKeyMessage(productName));
        }

    }
}
