/*
 * Process-wide static state shared by the renderers. Two concurrent dictionaries keyed by username
 * cache each user's license status and content-type affinity container, and the getters add a
 * default entry when none exists. The preference helpers read typed preferences from a service
 * provider, falling back to the application thread when the direct read throws or returns null.
 * The HELM image URL and timeout properties are static, so one value applies to every user.
 */
using Seltezo.Renderers.Preferences;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.Services;
using System;
using System.Collections.Concurrent;
using log4net;

namespace Seltezo.Renderers.Utils
{
    public class RendererContext
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RendererContext));
        
        /// <summary>
        /// This name is passed to key validation in RendererApplicationEventHandler.CheckLicense.
        /// </summary>
        public static readonly string LicenseProjectName = "SELTEZORENDERERS";
        
        public static readonly ConcurrentDictionary<string, LicenseStatus> LicenseStatusByUser = new ConcurrentDictionary<string, LicenseStatus>();

        public static readonly ConcurrentDictionary<string, ContentTypeAffinityContainer> ContentTypeAffinityContainersByUser = new ConcurrentDictionary<string, ContentTypeAffinityContainer>();

        public static LicenseStatus GetLicenseStatus(IServiceProvider serviceProvider)
        {
            var userContext = serviceProvider.GetService<UserContext>();
            // Returns the status cached by the application event handler when one exists.
            if (LicenseStatusByUser.TryGetValue(userContext.Username, out var status))
            {
                return status;
            }
            
            // IsOk keeps its default of false, so a user with no cached check counts as
            // unlicensed. The entry stays until the event handler replaces it.
            status = new LicenseStatus()
            {
                Message = $"License is invalid for user {userContext.Username}"
            };
            LicenseStatusByUser.TryAdd(userContext.Username, status);
            return status;
        }

        public static RendererPreferences GetPreferences(IServiceProvider serviceProvider)
        {
            return GetPreferences<RendererPreferences>(serviceProvider);
        }
        
        
        public static AdvancedRendererPreferences GetAdvancedPreferences(IServiceProvider serviceProvider)
        {
            return GetPreferences<AdvancedRendererPreferences>(serviceProvider);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null provider. It returns null if PreferenceManager
        /// or ApplicationThread cannot be resolved.
        /// </summary>
        public static T GetPreferences<T>(IServiceProvider serviceProvider) where T : CustomPreference
        {
            T preferences = null;

            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            try
            {
                preferences = (serviceProvider.GetService(typeof(PreferenceManager)) as PreferenceManager)?.GetPreference<T>();
            }
            catch
            {
                // Any exception from the direct read is treated as a call from the wrong thread
                // and handled by the fallback below.
                Logger.Debug("Trying to get preferences of type " + typeof(T).Name + " from the wrong thread. Using ApplicationThread instead");
                preferences = null;
            }
            // The fallback runs both after an exception and when the direct read simply returned
            // null. The lambda assigns the captured local, which is what this method returns.
            if (preferences == null)
            {
                (serviceProvider.GetService(typeof(ApplicationThread)) as ApplicationThread)?.Invoke(new ApplicationInvocation(() =>
                {
                    preferences = (serviceProvider.GetService(typeof(PreferenceManager)) as PreferenceManager)?.GetPreference<T>();
                }));
            }
            return preferences;
        }

        public static string Helm2ImageUrl { get; set; }

        public static int HelmRendererTimeoutInMs { get; set; }


        public static ContentTypeAffinityContainer GetUserContentTypeAffinity(IServiceProvider serviceProvider)
        {
            var userContext = serviceProvider.GetService<UserContext>();
            var _ = serviceProvider.GetService<PreferenceManager>();
            if (ContentTypeAffinityContainersByUser.TryGetValue(userContext.Username, out var typeAffinityContainer))
            {
                return typeAffinityContainer;
            }

            // On the first request for a user, the cache is seeded from the advanced preferences.
            // If another thread added an entry first, TryAdd fails and the caller gets this new
            // container rather than the stored one.
            var advancedPreferences = GetAdvancedPreferences(serviceProvider);
            typeAffinityContainer = new ContentTypeAffinityContainer
            {
                DefaultContentTypeAffinity = advancedPreferences.DefaultContentTypeAffinity
            };
            ContentTypeAffinityContainersByUser.TryAdd(userContext.Username, typeAffinityContainer);
            return typeAffinityContainer;
        }
    }

}
