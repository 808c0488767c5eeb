/*
 * Defines the Ideation preference set shown under the Seltezo Ideation category. Beyond the base
 * preference it stores a user-group list of extra characters to escape during SDF export.
 * Registration with the add-in logs a warning rather than failing when the type was already
 * registered.
 */
using ClientAutomationCommon.Core;
using Seltezo.Ideation.Utils;
using log4net;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.Persistence;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seltezo.Ideation.Preferences
{
    [Serializable()]
    [PersistenceVersion(1, 0)]
    public class IdeationPreferences : ClientAutomationCommon.Core.Preference
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IdeationPreferences));
        private readonly PreferenceProperty<char[]> _extraCharactersToEscape;
        private static readonly string Version = "1.0";

        public override string Category => Constants.PreferencesCategory;

        public override string SubCategory => "Configuration";

        public IdeationPreferences() : base(String.Empty, String.Empty, String.Empty)
        {
            // Reflects into PreferenceBase's private name2PropertyMap and removes any entries
            // named Licensekey and PeriodBeforeExpiration. This lets the AddPreference calls below
            // add those names again with this class's version and server scope. If the field is
            // not found, the lookup yields null and the removal is skipped.
            var prefValues = typeof(PreferenceBase).GetField(@"name2PropertyMap", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(this) as Dictionary<string, PreferencePropertyBase>;
            if (prefValues != null)
            {
                prefValues.Remove("Licensekey");
                prefValues.Remove("PeriodBeforeExpiration");
            }
            
            _licenseKey = AddPreference(new PreferenceProperty<string>("Licensekey", Version, PreferencePersistenceScope.Server, PreferenceUsage.SingleUser));
            _expirationPeriod = AddPreference(new PreferenceProperty<string>("PeriodBeforeExpiration", Version, PreferencePersistenceScope.Server, PreferenceUsage.SingleUser));
            // Defaults to an empty array, so the export sees no extra characters until a value is
            // stored.
            _extraCharactersToEscape = AddPreference(new PreferenceProperty<char[]>("ExtraCharactersToEscape", Version, PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, new char[0]));
        }

        /// <summary>
        /// Registration exceptions are caught and logged as warnings, so a duplicate registration
        /// does not propagate out of the add-in.
        /// </summary>
        public static void RegisterPreference(AddIn.PreferenceRegistrar registrar)
        {
            try
            {
                registrar.Register<IdeationPreferences>();
            }
            catch (Exception ex)
            {
                Logger.Warn(
                    String.Format(
                        "Error while registering {0}. It may have already been registered",
                        typeof(IdeationPreferences)), ex);
            }
        }

        public char[] ExtraCharactersToEscape
        {
            get { return this._extraCharactersToEscape.Value; }
            set { this._extraCharactersToEscape.Value = value; }
        }
    }
}
