/*
 * Holds the connector's main configuration and the user's LiveDesign credentials as a Spotfire
 * custom preference under the "Configuration" subcategory. The parameterless constructor registers
 * every setting through AddPreference and keeps each returned PreferenceProperty in a readonly
 * field, and the public properties forward to those fields' Value. Login, password, session id,
 * API token, latest server and gadget configuration are registered with Local scope and SUBSCRIBE
 * usage. The SavePassword and SaveApiToken flags, which decide how the password and token are
 * kept, use Server scope. Password, API token and session id pass through EncryptionHelper. When
 * saving is off, the password and token can live in non-serialized session fields instead.
 */
using System;
using log4net;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;

namespace Seltezo.DataSource.LiveDesign.Preferences
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class LiveDesignDataSourcePreferences : CustomPreference
    {
        /// <summary>
        /// Shared version string for every registration in the constructor.
        /// </summary>
        private static readonly string Version = "1.0";

        private readonly PreferenceProperty<string> _license;

        private readonly PreferenceProperty<string> _liveDesignServer;

        private readonly PreferenceProperty<string> _defaultLibraryPath;

        private readonly PreferenceProperty<int> _periodBeforeExpiration;

        private readonly PreferenceProperty<bool> _generateMolFile;

        private readonly PreferenceProperty<bool> _generatePNG;

        private readonly PreferenceProperty<bool> _generateSmiles;

        private readonly PreferenceProperty<bool> _generateInChi;

        private readonly PreferenceProperty<int> _exportTimeoutInS;

        private readonly PreferenceProperty<string> _login;

        private readonly PreferenceProperty<string> _password;

        private readonly PreferenceProperty<string> _apiToken;

        private readonly PreferenceProperty<string> _sessionId;

        private readonly PreferenceProperty<bool> _savePassword;

        private readonly PreferenceProperty<bool> _saveApiToken;

        /// <summary>
        /// Encrypted password that is read only when SavePassword is false. [NonSerialized] keeps
        /// it out of serialized copies of this object, so it exists only in this instance's memory.
        /// </summary>
        [NonSerialized]
        private string _sessionPassword;

        /// <summary>
        /// Token counterpart of _sessionPassword, governed by SaveApiToken in the same way.
        /// </summary>
        [NonSerialized]
        private string _sessionApiToken;

        private readonly PreferenceProperty<string> _defaultExportDataTableName;

        private readonly PreferenceProperty<string> _tempFolder;

        private readonly PreferenceProperty<bool> _isExportInMemory;

        private readonly PreferenceProperty<bool> _closeToolAfterAction;

        private readonly PreferenceProperty<string> _defaultDocumentPathOrId;

        private readonly PreferenceProperty<bool> _gadgetAutoLoadTemplate;

        private readonly PreferenceProperty<string> _gadgetUri;

        private readonly PreferenceProperty<string> _latestServerUsed;

        private readonly PreferenceProperty<string> _gadgetConfiguration;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourcePreferences));

        /// <summary>
        /// Only some registrations pass a default: ImportMolFile is true, ExportTimeoutInSeconds is
        /// 360, the export table name is "LiveReport Data", TempFolder is an empty string,
        /// ExportInMemory is true, CloseToolAfterAction and GadgetAutoLoadTemplate are false, and
        /// GadgetUri is a relative gadget path.
        /// </summary>
        public LiveDesignDataSourcePreferences()
        {
            _license = AddPreference(new PreferenceProperty<string>("LicenseKey", Version, PreferencePersistenceScope.Server,
                PreferenceUsage.CreateDynamicDataConnections));

            _periodBeforeExpiration = AddPreference(new PreferenceProperty<int>("PeriodBeforeExpiration", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections));

            _liveDesignServer = AddPreference(new PreferenceProperty<string>("LiveDesignServerUrl", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections));

            _defaultLibraryPath = AddPreference(new PreferenceProperty<string>("DefaultLibraryPath", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections));

            // Stored under "ImportMolFile" but exposed as GenerateMolFile. The other Import* names
            // likewise map to Generate* properties.
            _generateMolFile = AddPreference(new PreferenceProperty<bool>("ImportMolFile", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, true));

            _generatePNG = AddPreference(new PreferenceProperty<bool>("ImportPNG", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections));

            _generateSmiles = AddPreference(new PreferenceProperty<bool>("ImportSmiles", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections));

            _generateInChi = AddPreference(new PreferenceProperty<bool>("ImportInChi", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections));

            _exportTimeoutInS = AddPreference(new PreferenceProperty<int>("ExportTimeoutInSeconds", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, 360));

            // Credentials from here on use Local scope, but the SavePassword flag registered after
            // them uses Server scope.
            _login = AddPreference(new PreferenceProperty<string>("Login", Version, PreferencePersistenceScope.Local,
                PreferenceUsage.SUBSCRIBE));

            _password = AddPreference(new PreferenceProperty<string>("Password", Version, PreferencePersistenceScope.Local,
                PreferenceUsage.SUBSCRIBE));

            _sessionId = AddPreference(new PreferenceProperty<string>("SessionId", Version,
                PreferencePersistenceScope.Local, PreferenceUsage.SUBSCRIBE));

            _savePassword = AddPreference(new PreferenceProperty<bool>("SavePassword", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.SUBSCRIBE));

            _defaultExportDataTableName = AddPreference(new PreferenceProperty<string>("DefaultExportDataTableName",
                Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, "LiveReport Data"));

            _tempFolder = AddPreference(new PreferenceProperty<string>("TempFolder", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, ""));

            _isExportInMemory = AddPreference(new PreferenceProperty<bool>("ExportInMemory", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, true));

            _closeToolAfterAction = AddPreference(new PreferenceProperty<bool>("CloseToolAfterAction", Version, PreferencePersistenceScope.Server, PreferenceUsage.SUBSCRIBE, false));

            _defaultDocumentPathOrId = AddPreference(new PreferenceProperty<string>("DefaultDocumentPathOrId", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections));

            _gadgetAutoLoadTemplate = AddPreference(new PreferenceProperty<bool>("GadgetAutoLoadTemplate", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, false));

            _latestServerUsed = AddPreference(new PreferenceProperty<string>("LatestServerUsed", Version, PreferencePersistenceScope.Local, PreferenceUsage.SUBSCRIBE));

            _apiToken = AddPreference(new PreferenceProperty<string>("ApiToken", Version, PreferencePersistenceScope.Local,
                PreferenceUsage.SUBSCRIBE));

            _saveApiToken = AddPreference(new PreferenceProperty<bool>("SaveApiToken", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.SUBSCRIBE));

            _gadgetUri = AddPreference(new PreferenceProperty<string>("GadgetUri", Version,
                PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, "livedesign/gadgets/connector/spotfire"));

            _gadgetConfiguration = AddPreference(new PreferenceProperty<string>("GadgetConfiguration",
                Version,
                PreferencePersistenceScope.Local, PreferenceUsage.SUBSCRIBE));
        }

        /// <summary>
        /// Chains to this() first so every field is registered. Without it, _license and the others
        /// would still be null and the assignments below would throw.
        /// </summary>
        public LiveDesignDataSourcePreferences(string licenseKey, int expirationPeriodInDays, string liveDesignServerUrl,
            string rootLibraryPath) : this()
        {
            _license.Value = licenseKey;
            _periodBeforeExpiration.Value = expirationPeriodInDays;
            _liveDesignServer.Value = liveDesignServerUrl;
            _defaultLibraryPath.Value = rootLibraryPath;
        }

        public string License
        {
            get => _license.Value;
            set { _license.Value = value; }
        }

        public int PeriodBeforeExpiration
        {
            get => _periodBeforeExpiration.Value;
            set { _periodBeforeExpiration.Value = value; }
        }

        public string LiveDesignServerUrl
        {
            get => _liveDesignServer.Value;
            set { _liveDesignServer.Value = value; }
        }

        public string DefaultLibraryPath
        {
            get => _defaultLibraryPath.Value;
            set { _defaultLibraryPath.Value = value; }
        }

        public bool GenerateMolFile
        {
            get => _generateMolFile.Value;
            set { _generateMolFile.Value = value; }
        }

        public bool GeneratePNG
        {
            get => _generatePNG.Value;
            set { _generatePNG.Value = value; }
        }

        public bool GenerateSmiles
        {
            get => _generateSmiles.Value;
            set { _generateSmiles.Value = value; }
        }

        public bool GenerateInChi
        {
            get => _generateInChi.Value;
            set { _generateInChi.Value = value; }
        }

        public int ExportTimeoutInSecond
        {
            get => _exportTimeoutInS.Value;
            set { _exportTimeoutInS.Value = value; }
        }

        public string Login
        {
            get => _login.Value;
            set { _login.Value = value; }
        }

        public string Password
        {
            // Returns the stored value whenever SavePassword is true or no session password
            // exists. For example, with SavePassword false, SetPasswordForSession("x") puts
            // Encrypt("x") in the session field and this returns "x". Switching SavePassword to
            // true then makes it read _password instead.
            get => EncryptionHelper.Decrypt(SavePassword || _sessionPassword == null ? _password.Value : _sessionPassword);
            // When SavePassword is false the stored value is cleared to empty. Set SavePassword
            // before Password, or the new password is discarded. Either way the session's
            // password is dropped.
            set
            {
                _password.Value = SavePassword ? EncryptionHelper.Encrypt(value) : string.Empty;
                _sessionPassword = null;
            }
        }

        public string ApiToken
        {
            // Uses the same choice as Password: the stored token when SaveApiToken is true or no
            // session token exists, otherwise the in-memory one.
            get => EncryptionHelper.Decrypt(SaveApiToken || _sessionApiToken == null ? _apiToken.Value : _sessionApiToken);
            set
            {
                // As with Password, set SaveApiToken first, because a false flag stores an empty
                // string. The session token is cleared in both cases.
                _apiToken.Value = SaveApiToken ? EncryptionHelper.Encrypt(value) : string.Empty;
                _sessionApiToken = null;
            }
        }

        public string SessionId
        {
            // Decrypts whatever is stored, including the empty string that the setter writes for
            // blank input.
            get => EncryptionHelper.Decrypt(_sessionId.Value);
            // Null, empty or whitespace-only ids are stored as an empty string without encryption,
            // and any other id is encrypted before it is stored.
            set => _sessionId.Value =
                string.IsNullOrWhiteSpace(value) ? string.Empty : EncryptionHelper.Encrypt(value);
        }

        /// <summary>
        /// Read on every call by the Password getter, the Password setter and
        /// SetPasswordForSession. Changing it later switches which copy of the password is returned
        /// without moving either copy.
        /// </summary>
        public bool SavePassword
        {
            get => _savePassword.Value;
            set => _savePassword.Value = value;
        }

        /// <summary>
        /// Plays the same role for the API token that SavePassword plays for the password.
        /// </summary>
        public bool SaveApiToken
        {
            get => _saveApiToken.Value;
            set => _saveApiToken.Value = value;
        }

        public string DefaultExportDataTableName
        {
            get => _defaultExportDataTableName.Value;
            set => _defaultExportDataTableName.Value = value;
        }

        public string TempFolder
        {
            get => _tempFolder.Value;
            set => _tempFolder.Value = value;
        }

        public bool IsExportInMemory
        {
            get => _isExportInMemory.Value;
            set => _isExportInMemory.Value = value;
        }

        public bool CloseToolAfterAction
        {
            get => _closeToolAfterAction.Value;
            set => _closeToolAfterAction.Value = value;
        }

        public string DefaultDocumentPathOrId { get => _defaultDocumentPathOrId.Value; 
            set => _defaultDocumentPathOrId.Value = value; 
        }

        public bool GadgetAutoLoadTemplate
        {
            get => _gadgetAutoLoadTemplate.Value;
            set => _gadgetAutoLoadTemplate.Value = value;
        }
        public string GadgetUri
        {
            get => _gadgetUri.Value;
            set => _gadgetUri.Value = value;
        }
        public string LatestServerUsed { get => _latestServerUsed.Value; set => _latestServerUsed.Value = value; }

        public string GadgetConfiguration
        {
            get => _gadgetConfiguration.Value;
            set => _gadgetConfiguration.Value = value;
        }

        /// <summary>
        /// Same category as the advanced settings, so the two preference classes differ only in
        /// subcategory.
        /// </summary>
        public override string Category => "Seltezo LiveDesign Connector";

        public override string SubCategory => "Configuration";

        /// <summary>
        /// Stores the password encrypted; when SavePassword is false it is kept in memory only, so a
        /// session can use it without the user opting to save it.
        /// </summary>
        public void SetPasswordForSession(string password)
        {
            // Unlike the Password setter, this never erases the stored value. With SavePassword
            // false it sets only the session copy and leaves any previously saved password in
            // _password.
            if (SavePassword)
                _password.Value = EncryptionHelper.Encrypt(password);
            else
                _sessionPassword = EncryptionHelper.Encrypt(password);
        }

        /// <summary>
        /// Stores the token encrypted; when SaveApiToken is false it is kept in memory only,
        /// matching SetPasswordForSession.
        /// </summary>
        public void SetApiTokenForSession(string apiToken)
        {
            // Mirrors SetPasswordForSession, so a token saved earlier stays in _apiToken when
            // SaveApiToken is false.
            if (SaveApiToken)
                _apiToken.Value = EncryptionHelper.Encrypt(apiToken);
            else
                _sessionApiToken = EncryptionHelper.Encrypt(apiToken);
        }
    }
}
