/*
 * Checks the license key held in the sketcher preferences and tells the user through Spotfire
 * notifications when it fails or is close to expiring. Check validates the key against the project
 * name from resources and reads its expiration date. It raises a warning when that date falls
 * within the configured number of days. Any exception, including a rejected key, produces an error
 * notification and a false result.
 */
using SeltezoLicensing;
using log4net;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.License;
using System;
using System.Reflection;

namespace Seltezo.Sketcher.Panel.Util
{
    public sealed class SeltezoSketcherLicense : CustomLicense
    {
        private static ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public sealed class Functions : CustomLicense.Functions
        {
            public static LicensedFunction SeltezoDataFunctionLicense =
                CreateLicensedFunction("seltezoSketcher", "Seltezo Sketcher", "License for the Seltezo Sketcher for Spotfire by Seltezo");
        }

        public static bool Check(SketcherPreference.Data p_preferenceData, NotificationService p_notiService)
        {
            try
            {
                if (!CheckLicense.CheckLicenseKey(p_preferenceData.LicenseKey, Properties.Resources.LicenseProjectName))
                {
                    // Throwing sends a rejected key into the catch block, which reports it with
                    // the same expiry notification as any other failure.
                    throw new Exception();
                }
                DateTime expirationDate = CheckLicense.GetLicenseExpirationDate(p_preferenceData.LicenseKey);
                // For example, a period of "30" with expiry 12 days from today gives 12 <= 30, so
                // the warning says 12 days. A missing or non-numeric period skips the warning but
                // still returns true.
                if (int.TryParse(p_preferenceData.ExpirationPeriod, out int period))
                {
                    if (expirationDate <= DateTime.Today.AddDays(period))
                    {
                        TimeSpan remainingTime = expirationDate - DateTime.Today;
                        var noti = "Seltezo Sketcher license will expire in " + remainingTime.Days.ToString() + " days.";
                        m_logger.Warn(noti);
                        p_notiService.AddWarningNotification(Constants.LicenseExpiration, noti, $"Your Seltezo Sketcher license will expire in {remainingTime.Days} days. Please contact Seltezo support at support@vendor.example.\r\n");
                    }
                }

            }
            catch (Exception)
            {
                m_logger.Error("Seltezo Sketcher license has expired.");
                p_notiService.AddErrorNotification(Constants.LicenseExpiration, "Seltezo Sketcher license has expired.", "Your Seltezo Sketcher license has expired. Please contact Seltezo support at support@vendor.example.\r\n");
                return false;
            }
            return true;
        }
    }
}
