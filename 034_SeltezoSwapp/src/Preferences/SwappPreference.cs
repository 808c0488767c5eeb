/*
 * Holds the address of the SWAPP web application as a user-scoped preference that administrators
 * can see. It is listed under the shared configuration category with "SWAPP" as its subcategory,
 * and panels read it through SwappUrl.
 */
using System;
using ClientAutomationCommon.Core;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.Swapp.Preferences
{
    /// <summary>
    /// Where the SWAPP web application is.
    /// </summary>
    [Serializable, PersistenceVersion(1, 0)]
    public class SwappPreference : CustomPreference
    {
        private readonly PreferenceProperty<string> _swappUrl;

        public SwappPreference()
        {
            // Adding the property registers it with the base preference, which stores and loads it
            // under the name "SwappUrl" and version "1.0".
            _swappUrl = AddPreference(new PreferenceProperty<string>("SwappUrl", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
        }

        public static void Register(AddIn.PreferenceRegistrar registrar)
        {
            registrar.Register<SwappPreference>();
        }

        public string SwappUrl
        {
            // No setter: the value is only read from what the preference framework loaded.
            get { return _swappUrl.Value; }
        }

        public override string Category
        {
            get { return ApplicationContext.ConfigurationCategory; }
        }

        public override string SubCategory
        {
            get { return "SWAPP"; }
        }
    }
}
