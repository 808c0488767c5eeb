/*
 * Defines a second Spotfire custom preference with three user-scoped, AdminstratorVisible
 * settings, filed under the connector's category with the subcategory Development. Its properties
 * are read-only, and DataFunctionConnectorPreference.Data copies all three when it is given an
 * instance.
 */
using System;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// Development settings: fixed Pipeline Pilot credentials tried when no session is valid.
    /// </summary>
    [Serializable, PersistenceVersion(1, 0)]
    public class DataFunctionDevPreference : CustomPreference
    {
        private readonly PreferenceProperty<bool> _useDevMode;
        private readonly PreferenceProperty<string> _fixedPipelineUserName;
        private readonly PreferenceProperty<string> _fixedPipelineUserPassword;

        public DataFunctionDevPreference()
        {
            // UseDevMode defaults to false, so development mode is off unless set; the two
            // credentials get no default here.
            _useDevMode = AddPreference(new PreferenceProperty<bool>("UseDevMode", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible, false));
            _fixedPipelineUserName = AddPreference(new PreferenceProperty<string>("FixedPipelineUserName", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _fixedPipelineUserPassword = AddPreference(new PreferenceProperty<string>("FixedPipelineUserPassword", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
        }

        public override string Category
        {
            // Matches the category string of DataFunctionConnectorPreference, so both preferences
            // share it.
            get { return "SeltezoPipelinePilotDataFunction"; }
        }

        public override string SubCategory
        {
            get { return "Development"; }
        }

        /// <summary>
        /// There are no setters here; the values come from the stored preferences.
        /// </summary>
        public bool UseDevMode
        {
            get { return _useDevMode.Value; }
        }

        public string FixedPipelineUserName
        {
            get { return _fixedPipelineUserName.Value; }
        }

        public string FixedPipelineUserPassword
        {
            get { return _fixedPipelineUserPassword.Value; }
        }
    }
}
