/*
 * Declares the connector's per-user diagnostic preferences: a config tool path, a default
 * bootstrap file and that file's password. Each is a string PreferenceProperty registered with the
 * base class through AddPreference. The parameterless constructor creates and registers all three
 * properties, and the three-argument constructor chains to it before assigning values. Each public
 * property reads or writes the Value of its backing property.
 */
using System;

using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.Persistence;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    /// <summary>
    /// Per-user diagnostic settings shown under the "Seltezo LiveDesign Connector" / "Diagnostic"
    /// preference category. The persistence version 1.0 matches the version string given to each
    /// property.
    /// </summary>
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class LiveDesignDiagnosticPreferences : CustomPreference
    {
        /// <summary>
        /// Each field holds what AddPreference returned for its key; the public properties below
        /// only forward to that object's Value.
        /// </summary>
        private readonly PreferenceProperty<string> _configToolPath;
        private readonly PreferenceProperty<string> _defaultBootStrapFile;
        private readonly PreferenceProperty<string> _defaultBootStrapFilePassword;

        public override string Category
        {
            get
            {
                return "Seltezo LiveDesign Connector";
            }
        }
        public override string SubCategory
        {
            get
            {
                return "Diagnostic";
            }
        }
        public LiveDesignDiagnosticPreferences()
        {
            var preferenceVersion = "1.0";

            _configToolPath = AddPreference(new PreferenceProperty<string>(
                "ConfigToolPath",
                preferenceVersion,
                PreferencePersistenceScope.User,
                default(PreferenceUsage)));

            _defaultBootStrapFile = AddPreference(new PreferenceProperty<string>(
                "DefaultBootStrapFile",
                preferenceVersion,
                PreferencePersistenceScope.User,
                default(PreferenceUsage)));

            // The key is spelled "Bootstrap", unlike the field's "BootStrap"; the string passed
            // here is the preference's name, so changing it changes which stored value this
            // property refers to.
            _defaultBootStrapFilePassword = AddPreference(new PreferenceProperty<string>(
                "DefaultBootstrapFilePassword",
                preferenceVersion,
                PreferencePersistenceScope.User,
                default(PreferenceUsage)));
        }

        /// <summary>
        /// Chaining to this() is required because the three PreferenceProperty fields are created
        /// there; without it the assignments below would dereference null fields.
        /// </summary>
        public LiveDesignDiagnosticPreferences(string configToolPath,
            string defaultBootstrapFile,
            string bootstrapPassword) : this()
        {
            _configToolPath.Value = configToolPath;
            _defaultBootStrapFile.Value = defaultBootstrapFile;
            _defaultBootStrapFilePassword.Value = bootstrapPassword;
        }

        public string ConfigToolPath
        {
            get
            {
                return _configToolPath.Value;
            }

            set
            {
                _configToolPath.Value = value;
            }
        }

        public string DefaultBootstrapFile
        {
            get
            {
                return _defaultBootStrapFile.Value;
            }

            set
            {
                _defaultBootStrapFile.Value = value;
            }
        }

        public string DefaultBootstrapFilePassword
        {
            get
            {
                return _defaultBootStrapFilePassword.Value;
            }

            set
            {
                _defaultBootStrapFilePassword.Value = value;
            }
        }
    }
}
