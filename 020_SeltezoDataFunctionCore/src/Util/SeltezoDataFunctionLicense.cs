/*
 * Validates the license key from preferences and warns when expiry is near, reporting problems
 * through log4net and Spotfire notifications; the nested Functions class declares the licensed
 * function. Check returns true when the key passes and false otherwise.
 */
using System;
using System.Reflection;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.License;
using log4net;
using Spotfire.Dxp.Framework.ApplicationModel;
using SeltezoLicensing;
using Spotfire.Dxp.Application;
using Seltezo.DataFunctionCore.Properties;

namespace Seltezo.DataFunctionCore.Util
{
    /// <summary>
    /// Define the Seltezo Pipeline Pilot data function license used for this project.
    /// </summary>
    public sealed class SeltezoDataFunctionLicense : CustomLicense
    {
		private static ILog m_logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static bool Check(DataFunctionConnectorPreference.Data p_preferenceData
			, NotificationService p_notiService)
		{
			try
			{
				// A key rejected for this project is turned into an exception so that it reaches
				// the same catch as any other failure.
				if (!CheckLicense.CheckLicenseKey(p_preferenceData.LicenseKey, Resources.LicenseProjectName))
				{
					throw new Exception();
				}
				DateTime v_expirationDate = CheckLicense.GetLicenseExpirationDate(p_preferenceData.LicenseKey);

				int v_expirationDays;
				// The warning is shown only when ExpirationPeriod parses as a whole number. For
				// example, with "30" and a key expiring ten days from today, the date falls within
				// today + 30 and the message says 10 days. A non-numeric period skips the warning.
				if (Int32.TryParse(p_preferenceData.ExpirationPeriod, out v_expirationDays))
				{
					if (v_expirationDate <= DateTime.Today.AddDays(v_expirationDays))
					{
						TimeSpan v_raminingDays = v_expirationDate - DateTime.Today;
						string v_warning = "Your license key will expire in " + v_raminingDays.Days.ToString() + " days.";
						m_logger.Warn(v_warning);
						p_notiService.AddWarningNotification("Seltezo Pipeline Pilot Data Functions",
							v_warning, "");
					}
				}
			}
			catch (Exception)
			{
				// Every failure, whether an invalid key or an exception from the key checks, is
				// reported with this same expired message.
				m_logger.Error("Your license has expired.");
				p_notiService.AddErrorNotification("Seltezo Pipeline Pilot Data Functions",
							"Your license has expired.", "");
				return false;
			}

			return true;
		}

        /// <summary>
        /// Functions provided by licence.
        /// </summary>
        public sealed class Functions : CustomLicense.Functions
        {
            /// <summary>
            /// The Seltezo Pipeline pilot data function license.
            /// </summary>
            public static LicensedFunction SeltezoDataFunctionLicense =
                CreateLicensedFunction("seltezoDataFunctions", "Seltezo Pipeline Pilot Data Functions",
                "License for the Seltezo Pipeline Pilot Data Functions connector for Spotfire by Seltezo");
        }
    }
}
