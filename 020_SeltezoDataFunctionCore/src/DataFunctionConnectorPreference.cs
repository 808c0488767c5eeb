/*
 * Defines a Spotfire custom preference whose eleven user-scoped settings are registered in the
 * constructor through AddPreference. They are then read or written through the fields that
 * AddPreference returns. Setting SessionID stores the value and then raises SessionChangeEvent.
 * The nested Data class copies the values once into a snapshot that the login code passes around.
 * Only SaveLogin writes back, updating the snapshot and the preference together and then saving.
 * Data can also read a session ID from a property of the attached document.
 */
using System;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// The connector's preferences (section "SeltezoPipelinePilotDataFunction"): the Pipeline Pilot
    /// server, its protocol root, the session and credentials of the last login, the license and
    /// the data function defaults.
    /// </summary>
    [Serializable, PersistenceVersion(1, 0)]
    public class DataFunctionConnectorPreference : CustomPreference
    {
        /// <summary>
        /// Document property that may hold a Pipeline Pilot session ID for this document.
        /// </summary>
        private const string DocumentSessionIdProperty = "PipelinePilotSessionID";

        /// <summary>
        /// Each field holds the property object that AddPreference returns; its Value is the stored
        /// setting.
        /// </summary>
        private readonly PreferenceProperty<string> _serverRoot;
        private readonly PreferenceProperty<string> _xmldbRoot;
        private readonly PreferenceProperty<string> _sessionId;
        private readonly PreferenceProperty<string> _licenseKey;
        private readonly PreferenceProperty<string> _expirationPeriod;
        private readonly PreferenceProperty<bool> _useSbdfAsSource;
        private readonly PreferenceProperty<string> _defaultDocumentPathOrId;
        private readonly PreferenceProperty<string> _defaultLibraryPath;
        private readonly PreferenceProperty<string> _pipelineUserName;
        private readonly PreferenceProperty<string> _pipelineUserPassword;
        private readonly PreferenceProperty<bool> _savePassword;

        /// <summary>
        /// Raised when a login stores a new session ID.
        /// </summary>
        public event EventHandler<SessionChangeEventArgs> SessionChangeEvent;

        public DataFunctionConnectorPreference()
        {
            // The arguments are the name, version, scope, usage and an optional default value;
            // ServerRoot is given no default here.
            _serverRoot = AddPreference(new PreferenceProperty<string>("ServerRoot", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            // XMLDBRoot defaults to "Protocols", the folder that PipelinePilotProtocolsView starts
            // its tree from.
            _xmldbRoot = AddPreference(new PreferenceProperty<string>("XMLDBRoot", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible, "Protocols"));
            // The session and the login settings use UserAccess; the rest use AdminstratorVisible.
            _sessionId = AddPreference(new PreferenceProperty<string>("SessionID", "1.0", PreferencePersistenceScope.User, PreferenceUsage.UserAccess));
            _licenseKey = AddPreference(new PreferenceProperty<string>("LicenseKey", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _expirationPeriod = AddPreference(new PreferenceProperty<string>("PeriodBeforeExpiration", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _useSbdfAsSource = AddPreference(new PreferenceProperty<bool>("UseSbdfAsSource", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible, true));
            _defaultDocumentPathOrId = AddPreference(new PreferenceProperty<string>("DefaultDocumentPathOrId", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _defaultLibraryPath = AddPreference(new PreferenceProperty<string>("DefaultLibraryPath", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _pipelineUserName = AddPreference(new PreferenceProperty<string>("PipelineUserName", "1.0", PreferencePersistenceScope.User, PreferenceUsage.UserAccess));
            _pipelineUserPassword = AddPreference(new PreferenceProperty<string>("PipelineUserPassword", "1.0", PreferencePersistenceScope.User, PreferenceUsage.UserAccess));
            // SavePassword starts false, and SaveLogin overwrites it with each login's choice.
            _savePassword = AddPreference(new PreferenceProperty<bool>("SavePassword", "1.0", PreferencePersistenceScope.User, PreferenceUsage.UserAccess, false));
        }

        public override string Category
        {
            // DataFunctionDevPreference uses the same category, and the subcategory below tells
            // the two apart.
            get { return "SeltezoPipelinePilotDataFunction"; }
        }

        public override string SubCategory
        {
            get { return "Configuration"; }
        }

        public string BaseURLServer
        {
            get { return _serverRoot.Value; }
            set { _serverRoot.Value = value; }
        }

        public string SessionID
        {
            get { return _sessionId.Value; }
            // The value is stored before the event is raised, so handlers reading the preference
            // see the new ID. The event is raised even when the value is unchanged or null.
            set
            {
                _sessionId.Value = value;
                SessionChangeEvent?.Invoke(this, new SessionChangeEventArgs(value));
            }
        }

        /// <summary>
        /// Nothing in this class writes this setting, and Data does not copy it.
        /// </summary>
        public string DefaultDocumentPathOrId
        {
            get { return _defaultDocumentPathOrId.Value; }
        }

        /// <summary>
        /// The preference values read once, with the document the data functions run in and the
        /// development settings when they are installed.
        /// </summary>
        public class Data
        {
            /// <summary>
            /// Used only by GetSessionIdFromDocument, and only when m_isAttached is true.
            /// </summary>
            private readonly AnalysisApplication m_application;
            private readonly bool m_isAttached;

            /// <summary>
            /// The shorter overloads chain down, passing false for attachment and null for
            /// development settings.
            /// </summary>
            public Data(DataFunctionConnectorPreference p_preference, AnalysisApplication p_application)
                : this(p_preference, p_application, false)
            {
            }

            public Data(DataFunctionConnectorPreference p_preference, AnalysisApplication p_application, bool p_isAttached)
                : this(p_preference, p_application, p_isAttached, null)
            {
            }

            public Data(DataFunctionConnectorPreference p_preference, AnalysisApplication p_application, bool p_isAttached, DataFunctionDevPreference p_devPreference)
            {
                // Every value is copied here once, so later direct changes to the preference are
                // not seen by this object; SaveLogin updates both.
                Preference = p_preference;
                m_application = p_application;
                m_isAttached = p_isAttached;
                BaseURLServer = p_preference.BaseURLServer;
                SessionID = p_preference.SessionID;
                // As a nested class, Data reads the outer class's private fields for settings that
                // have no public property.
                XMLDBRoot = p_preference._xmldbRoot.Value;
                LicenseKey = p_preference._licenseKey.Value;
                ExpirationPeriod = p_preference._expirationPeriod.Value;
                UseSbdfAsSource = p_preference._useSbdfAsSource.Value;
                DefaultLibraryPath = p_preference._defaultLibraryPath.Value;
                PipelineUserName = p_preference._pipelineUserName.Value;
                PipelineUserPassword = p_preference._pipelineUserPassword.Value;
                SavePassword = p_preference._savePassword.Value;
                // Without development settings, UseDevMode keeps false and both fixed credentials
                // stay null.
                if (p_devPreference != null)
                {
                    UseDevMode = p_devPreference.UseDevMode;
                    FixedPipelineUserName = p_devPreference.FixedPipelineUserName;
                    FixedPipelineUserPassword = p_devPreference.FixedPipelineUserPassword;
                }
            }

            /// <summary>
            /// The live preference behind the snapshot, which SaveLogin writes through.
            /// </summary>
            internal DataFunctionConnectorPreference Preference { get; }

            /// <summary>
            /// Only the login values have internal setters, for SaveLogin; the others are fixed
            /// once constructed.
            /// </summary>
            public string BaseURLServer { get; internal set; }
            public string SessionID { get; internal set; }
            public string XMLDBRoot { get; }
            public string LicenseKey { get; }
            public string ExpirationPeriod { get; }
            public bool UseSbdfAsSource { get; }
            public string DefaultLibraryPath { get; }
            public string PipelineUserName { get; internal set; }
            public string PipelineUserPassword { get; internal set; }
            public bool SavePassword { get; internal set; }
            public bool UseDevMode { get; }
            public string FixedPipelineUserName { get; }
            public string FixedPipelineUserPassword { get; }

            /// <summary>
            /// The session ID the attached document holds, or null.
            /// </summary>
            public string GetSessionIdFromDocument()
            {
                DataProperty l_property;
                // Three conditions must all hold: the data was built as attached, the application
                // has an open document, and the document has the property. Otherwise the result is
                // null.
                if (m_isAttached && m_application?.Document != null
                    && m_application.Document.Data.Properties.TryGetProperty(DataPropertyClass.Document, DocumentSessionIdProperty, out l_property))
                {
                    // A value that is not a string also yields null, through the as cast.
                    return l_property.Value as string;
                }
                return null;
            }

            /// <summary>
            /// Stores a successful login in the preferences; the password only when it is to be
            /// saved.
            /// </summary>
            internal void SaveLogin(string p_serverUrl, string p_sessionId, string p_userName, string p_password, bool p_savePassword)
            {
                // Each chained assignment sets the preference property and the snapshot property
                // to the same value.
                BaseURLServer = Preference.BaseURLServer = p_serverUrl;
                PipelineUserName = Preference._pipelineUserName.Value = p_userName;
                // When the password is not to be saved, null is written, which also clears a
                // password saved by an earlier login.
                PipelineUserPassword = Preference._pipelineUserPassword.Value = p_savePassword ? p_password : null;
                SavePassword = Preference._savePassword.Value = p_savePassword;
                SessionID = p_sessionId;
                // The preference's SessionID setter raises SessionChangeEvent. It runs after the
                // server and user are written, so handlers find the whole login already stored.
                Preference.SessionID = p_sessionId;
                // Persists the values set above through the preference system.
                Preference.Save();
            }
        }
    }
}
