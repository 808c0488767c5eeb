/*
 * Holds user-scoped Helm renderer settings: the image service URL and a timeout that is stored in
 * seconds and also offered in milliseconds.
 */
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;
using System;

namespace Seltezo.Renderers.Preferences
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class HelmRendererPreferences : BaseRendererPreferences
    {
        /// <summary>
        /// Registers both preferences under their display names with user-data scope and user
        /// access. The timeout defaults to 60 seconds, and the URL has no default given here.
        /// </summary>
        public HelmRendererPreferences() : base()
        {
            _helm2SvgUrl= AddPreference<string>(new PreferenceProperty<string>("Helm2Svg Service Url", Version, PreferencePersistenceScope.UserData, PreferenceUsage.UserAccess));
            _rendererTimeout = AddPreference<int>(new PreferenceProperty<int>("Renderer Timeout (s)", Version, PreferencePersistenceScope.UserData, PreferenceUsage.UserAccess, 60));
        }

        private readonly PreferenceProperty<string> _helm2SvgUrl;
        private readonly PreferenceProperty<int> _rendererTimeout;
        
        public override string SubCategory
        {
            get { return "Helm"; }
        }

       
        
        public string Helm2SvgUrl
        {
            get { return _helm2SvgUrl.Value; }
            set { _helm2SvgUrl.Value = value; }
        }
        public int RendererTimeoutInSeconds
        {
            get { return _rendererTimeout.Value; }
            set { _rendererTimeout.Value = value; }
        }
        public int RendererTimeoutInMilliSeconds
        {
            // Converts by whole seconds. The default 60 reads as 60000, and setting 1500 stores 1
            // because integer division drops the remainder.
            get { return _rendererTimeout.Value * 1000; }
            set { _rendererTimeout.Value = value / 1000; }
        }
    }
}
