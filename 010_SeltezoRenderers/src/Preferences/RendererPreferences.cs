/*
 * Holds user-scoped renderer settings for a license key and a period before expiration, each
 * stored as a framework preference property.
 */
using System;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.Renderers.Preferences
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class RendererPreferences : BaseRendererPreferences
    {

        /// <summary>
        /// Both preferences are registered with user-data scope and user access, and neither is
        /// given a default value here.
        /// </summary>
        public RendererPreferences()
            : base()
        {
            _license = AddPreference<string>(new PreferenceProperty<string>("LicenseKey", Version, PreferencePersistenceScope.UserData, PreferenceUsage.UserAccess));
            _periodBeforeExpiration = AddPreference<int>(new PreferenceProperty<int>("PeriodBeforeExpiration", Version, PreferencePersistenceScope.UserData, PreferenceUsage.UserAccess));
        }

        private readonly PreferenceProperty<string> _license;
        private readonly PreferenceProperty<int> _periodBeforeExpiration;
        
        public string License
        {
            get { return _license.Value; }
            set { _license.Value = value; }
        }
        
        /// <summary>
        /// Reads and writes go straight through to the registered preference, with no range check.
        /// </summary>
        public int PeriodBeforeExpiration
        {
            get { return _periodBeforeExpiration.Value; }
            set { _periodBeforeExpiration.Value = value; }
        }

    }
}
