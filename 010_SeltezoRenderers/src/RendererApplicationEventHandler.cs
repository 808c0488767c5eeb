/*
 * Refreshes two per-user caches in RendererContext, keyed by username, each time an analysis
 * application instance is created. The first cache holds a license status computed by
 * CheckLicense. The second holds a ContentTypeAffinityContainer seeded from the advanced
 * preferences. For a user already present, the license entry is replaced with a new object, while
 * the affinity container is changed in place, so any code holding that container sees the new
 * value. CheckLicense combines the Spotfire licensed-function check with the key stored in
 * preferences.
 */
using Seltezo.Renderers.Preferences;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using System;

namespace Seltezo.Renderers
{
    using SeltezoLicensing;
    using Utils;

    public class RendererApplicationEventHandler : CustomApplicationEventHandler
    {
        protected override void OnApplicationInstanceCreated(AnalysisApplication application)
        {
            var userContext = application.GetService<Spotfire.Dxp.Framework.ApplicationModel.UserContext>();
            if (!RendererContext.LicenseStatusByUser.ContainsKey(userContext.Username))
            {
                // If another thread adds this user between the check and this call, TryAdd returns
                // false and that thread's entry is kept.
                RendererContext.LicenseStatusByUser.TryAdd(userContext.Username, CheckLicense(application));
            } else if(RendererContext.LicenseStatusByUser.TryGetValue(userContext.Username, out var previousLicenseStatus))
            {
                // TryUpdate replaces the entry only while it is still the same object that was
                // just read. LicenseStatus does not override Equals, so this is a reference
                // comparison. The replacement is a new object, so its Displayed flag starts out
                // false.
                RendererContext.LicenseStatusByUser.TryUpdate(userContext.Username, CheckLicense(application), previousLicenseStatus);
            }
            
            AdvancedRendererPreferences advancedPreferences = RendererContext.GetAdvancedPreferences(application);
            if (!RendererContext.ContentTypeAffinityContainersByUser.ContainsKey(userContext.Username))
            {
                RendererContext.ContentTypeAffinityContainersByUser.TryAdd(userContext.Username, new ContentTypeAffinityContainer
                {
                    DefaultContentTypeAffinity = advancedPreferences.DefaultContentTypeAffinity
                });
            } else if (RendererContext.ContentTypeAffinityContainersByUser.TryGetValue(userContext.Username, out var contentContent))
            {
                // The container is changed in place rather than replaced, so references obtained
                // earlier through GetUserContentTypeAffinity pick up the current preference.
                contentContent.DefaultContentTypeAffinity = advancedPreferences.DefaultContentTypeAffinity;
            }
        }

        /// <summary>
        /// Check Licenses
        /// </summary>
        /// <param name="application"></param>
        public LicenseStatus CheckLicense(AnalysisApplication application)
        {
            RendererPreferences preferences = RendererContext.GetPreferences(application);
            
            var licenseManager = application.GetService<Spotfire.Dxp.Framework.License.LicenseManager>();
            var status = new LicenseStatus();
            
            if (!licenseManager.IsEnabled(RendererLicense.Functions.RendererLicensedFunction))
            {
                status.IsOk = false;
                status.Message = $"Spotfire License \"{RendererLicense.Functions.RendererLicensedFunction.Name}\" is not activated. Please ask administrator to activate extension license in TIBCO Spotfire license administration.";
            }
            
            if (string.IsNullOrWhiteSpace(preferences.License))
            {
                status.IsOk = false;
                status.Message = $"No Seltezo Renderers License key in preferences {preferences.Category} > {preferences.SubCategory}. Please ask administrator to fill License key in preferences.";
            }

            // Validity is decided here, by checking the key from preferences against the project
            // name in RendererContext.
            status.IsOk = SeltezoLicensing.CheckLicense.CheckLicenseKey(preferences.License, RendererContext.LicenseProjectName);
            // The expiry warning applies only to a valid key, and only when a warning period above
            // zero is configured.
            if(status.IsOk && preferences.PeriodBeforeExpiration > 0)
            {
                // TimeSpan.Days truncates. For example, 9.8 days remaining gives 9, and with a
                // period of 14 the warning message is set while IsOk stays true.
                var daysBeforeExpiration = (SeltezoLicensing.CheckLicense.GetLicenseExpirationDate(preferences.License) - DateTime.Now).Days;
                if (daysBeforeExpiration < preferences.PeriodBeforeExpiration)
                {
                    status.Message = $"Seltezo Renderers license will expire in {daysBeforeExpiration} days. Please contact Seltezo Support (support@vendor.example) soon to get a new license key before expiration.";
                }
            }
            // Whenever key validation fails, the status carries this message.
            if (!status.IsOk)
            {
                status.Message =
                    "Seltezo Renderers license has expired or is invalid. Contact Seltezo Support (support@vendor.example) to get a new license key.";
            }
            return status;
        }
    }
}
