using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.Persistence;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// Preferences of the LiveDesign Data Source tool.
    /// </summary>
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class LiveDesignDataSourcePreferences : CustomPreference
    {
        /// <summary>
        /// Every preference below is registered once in the constructor through AddPreference. The
        /// public properties only read and write those registered values.
        /// </summary>
        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(typeof(LiveDesignDataSourcePreferences));

        //The password is only used to connect to the LD server
        private static readonly byte[] AesKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Both arrays are 16 bytes: a 128-bit AES key, and an IV equal to the AES block size.
        /// Encrypt and decrypt must use the same pair, or stored passwords can no longer be read
        /// back.
        /// </summary>
        private static readonly byte[] InitializationVector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private readonly PreferenceProperty<string> _license;
        private readonly PreferenceProperty<string> _liveDesignServer;
        private readonly PreferenceProperty<string> _defaultLibraryPath;
        private readonly PreferenceProperty<int> _periodBeforeExpiration;
        private readonly PreferenceProperty<string> _pythonVersion;
        private readonly PreferenceProperty<string> _liveDesignVersion;
        private readonly PreferenceProperty<string> _defaultPageTitle;
        private readonly PreferenceProperty<bool> _generateMolFile;
        private readonly PreferenceProperty<bool> _generatePNG;
        private readonly PreferenceProperty<bool> _generateSmiles;
        private readonly PreferenceProperty<bool> _generateInChi;
        private readonly PreferenceProperty<bool> _generateLiveReportImage;
        private readonly PreferenceProperty<int> _exportTimeoutInS;
        private readonly PreferenceProperty<string> _login;
        private readonly PreferenceProperty<string> _password;
        private readonly PreferenceProperty<bool> _savePassword;
        private readonly PreferenceProperty<string> _defaultExportDataTableName;
        private readonly PreferenceProperty<string> _tempFolder;
        private readonly PreferenceProperty<bool> _isExportInMemory;
        private readonly PreferenceProperty<bool> _usePython;
        private readonly PreferenceProperty<bool> _closeToolAfterAction;
        private readonly PreferenceProperty<string> _defaultDocumentPathOrId;

        /// <summary>
        /// Construct preferences of Live Design Data Source with default values.
        /// </summary>
        public LiveDesignDataSourcePreferences()
        {
            //Tool preference
            var L_Version = "1.0";
            // The key strings are the persisted names, so renaming a key orphans values already
            // stored under the old one. All preferences share the same version string.
            _license = this.AddPreference(new PreferenceProperty<string>(
                key: "LicenseKey",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User));
            _periodBeforeExpiration = this.AddPreference(new PreferenceProperty<int>(
                key: "PeriodBeforeExpiration",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User));

            _liveDesignServer = this.AddPreference(new PreferenceProperty<string>(
                key: "LiveDesignServerUrl",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User));
            _defaultLibraryPath = this.AddPreference(new PreferenceProperty<string>(
                key: "DefaultLibraryPath",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User));


            _liveDesignVersion = this.AddPreference(new PreferenceProperty<string>(
                key: "LiveDesignVersion",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User));

            _pythonVersion = this.AddPreference(new PreferenceProperty<string>(
                key: "PythonVersion",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User));

            _defaultPageTitle = this.AddPreference(new PreferenceProperty<string>(
                key: "DefaultPageTitle",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User,
                defaultValue: "[Default]"));
            // The persisted keys use the Import prefix while the field and property names use
            // Generate. Only the key decides which stored value is loaded.
            _generateMolFile = this.AddPreference(new PreferenceProperty<bool>(
                key: "ImportMolFile",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User,
                defaultValue: true));
            _generatePNG = this.AddPreference(new PreferenceProperty<bool>(
                key: "ImportPNG",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User));
            _generateSmiles = this.AddPreference(new PreferenceProperty<bool>(
                key: "ImportSmiles",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User));
            _generateInChi = this.AddPreference(new PreferenceProperty<bool>(
                key: "ImportInChi",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User));
            _generateLiveReportImage = this.AddPreference(new PreferenceProperty<bool>(
                key: "ImportLiveReportImage",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User,
                defaultValue: false));
            // The default timeout is 360 seconds, which is 6 minutes.
            _exportTimeoutInS = this.AddPreference(new PreferenceProperty<int>(
                key: "ExportTimeoutInSeconds",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User,
                defaultValue: 360));

            // Login, Password and SavePassword use Personal usage, unlike the User usage of the
            // connection and import settings.
            _login = this.AddPreference(new PreferenceProperty<string>(
                key: "Login",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.Personal));
            // This holds the Base64 ciphertext produced by EncryptPassword, never the plain
            // password. Read it only through the Password property.
            _password = this.AddPreference(new PreferenceProperty<string>(
                key: "Password",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.Personal));
            // SavePassword must already be true when Password is assigned. Otherwise the setter
            // stores an empty string instead of the password.
            _savePassword = this.AddPreference(new PreferenceProperty<bool>(
                key: "SavePassword",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.Personal));

            _defaultExportDataTableName = this.AddPreference(new PreferenceProperty<string>(
                key: "DefaultExportDataTableName",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User,
                defaultValue: "LiveReport Data"));
            _tempFolder = this.AddPreference(new PreferenceProperty<string>(
                key: "TempFolder",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User,
                defaultValue: ""));
            _isExportInMemory = this.AddPreference(new PreferenceProperty<bool>(
                key: "ExportInMemory",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User,
                defaultValue: true));


            _closeToolAfterAction = this.AddPreference(new PreferenceProperty<bool>(
                key: "CloseToolAfterAction",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,//workgroup necessary
                preferenceUsage: PreferenceUsage.Personal,
                defaultValue: false));

            _usePython = this.AddPreference(new PreferenceProperty<bool>(
                key: "UsePython",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User,
                defaultValue: false));

            _defaultDocumentPathOrId = this.AddPreference(new PreferenceProperty<string>(
                key: "DefaultDocumentPathOrId",
                version: L_Version,
                persistenceScope: PreferencePersistenceScope.Workgroup,
                preferenceUsage: PreferenceUsage.User,
                defaultValue: LiveDesignDataSourceContext.DefaultEmptyDocumentId));
        }

        /// <summary>
        /// Construct preferences of Live Design Data Source with specific values.
        /// </summary>
        public LiveDesignDataSourcePreferences(string licenseKey, int expirationPeriodInDays,
            string liveDesignServerUrl, string rootLibraryPath, string defaultPageTitle)
            : this()
        {
            // this() runs first so that every preference is registered before these values are
            // set. All other preferences keep their declared defaults.
            _license.Value = licenseKey;
            _periodBeforeExpiration.Value = expirationPeriodInDays;
            _liveDesignServer.Value = liveDesignServerUrl;
            _defaultLibraryPath.Value = rootLibraryPath;
            _defaultPageTitle.Value = defaultPageTitle;
        }

        /// <summary>
        /// License of the component (in base64 format).
        /// </summary>
        public string License
        {
            get { return _license.Value; }
            set { _license.Value = value; }
        }

        /// <summary>
        /// Number of days before expiration of the license to show alerts and warn user.
        /// </summary>
        public int PeriodBeforeExpiration
        {
            get { return _periodBeforeExpiration.Value; }
            set { _periodBeforeExpiration.Value = value; }
        }

        /// <summary>
        /// Default LiveDesign server URL.
        /// </summary>
        public string LiveDesignServerUrl
        {
            get { return _liveDesignServer.Value; }
            set { _liveDesignServer.Value = value; }
        }

        /// <summary>
        /// Default LiveDesign library to load.
        /// </summary>
        public string DefaultLibraryPath
        {
            get { return _defaultLibraryPath.Value; }
            set { _defaultLibraryPath.Value = value; }
        }

        /// <summary>
        /// Python version to use previously for Python script, can be 2 or 3.
        /// </summary>
        public string PythonVersion
        {
            get { return _pythonVersion.Value; }
            set { _pythonVersion.Value = value; }
        }

        /// <summary>
        /// LiveDesign server's version.
        /// </summary>
        public string LiveDesignVersion
        {
            get { return _liveDesignVersion.Value; }
            set { _liveDesignVersion.Value = value; }
        }

        /// <summary>
        /// Default page title to select when export page.
        /// </summary>
        public string DefaultPageTitle
        {
            get { return _defaultPageTitle.Value; }
            set { _defaultPageTitle.Value = value; }
        }

        /// <summary>
        /// Generate as default molecule in MolFile format (<c>true</c>), <c>false</c> otherwise.
        /// </summary>
        public bool GenerateMolFile
        {
            get { return _generateMolFile.Value; }
            set { _generateMolFile.Value = value; }
        }

        /// <summary>
        /// Generate as default molecule in PNG format (<c>true</c>), <c>false</c> otherwise.
        /// </summary>
        public bool GeneratePNG
        {
            get { return _generatePNG.Value; }
            set { _generatePNG.Value = value; }
        }

        /// <summary>
        /// Generate as default molecule in Smiles format (<c>true</c>), <c>false</c> otherwise.
        /// </summary>
        public bool GenerateSmiles
        {
            get { return _generateSmiles.Value; }
            set { _generateSmiles.Value = value; }
        }

        /// <summary>
        /// Generate as default molecule in InChi format (<c>true</c>), <c>false</c> otherwise.
        /// </summary>
        public bool GenerateInChi
        {
            get { return _generateInChi.Value; }
            set { _generateInChi.Value = value; }
        }

        /// <summary>
        /// Generate as default molecule in LiveReport format (<c>true</c>), <c>false</c> otherwise.
        /// </summary>
        public bool GenerateLiveReportImage
        {
            get { return _generateLiveReportImage.Value; }
            set { _generateLiveReportImage.Value = value; }
        }

        /// <summary>
        /// Timeout in seconds to export LD data. If it reaches, it cancels the export job.
        /// </summary>
        public int ExportTimeoutInSecond
        {
            get { return _exportTimeoutInS.Value; }
            set { _exportTimeoutInS.Value = value; }
        }

        /// <summary>
        /// Location where files should be temporary saved.
        /// </summary>
        public string TempFolder
        {
            get { return _tempFolder.Value; }
            set { _tempFolder.Value = value; }
        }

        /// <summary>
        /// Login of the user.
        /// </summary>
        public string Login
        {
            get { return _login.Value; }
            set { _login.Value = value; }
        }

        /// <summary>
        /// Decrypted password of the user.
        /// </summary>
        public string Password
        {
            // Here we open the password as "view only". We don't permit to set decrypted password (without remembering consequently)
            get { return DecryptPassword(_password.Value); }
            // Each read decrypts the stored text. An empty or unreadable stored value comes back
            // as an empty string rather than an exception.
            set { _password.Value = SavePassword ? EncryptPassword(value) : string.Empty; }
        }

        /// <summary>
        /// Should password be saved.
        /// </summary>
        public bool SavePassword
        {
            get { return _savePassword.Value; }
            set { _savePassword.Value = value; }
        }

        /// <summary>
        /// Default data table name showing LD Export in Spotfire.
        /// </summary>
        public string DefaultExportDataTableName
        {
            get { return _defaultExportDataTableName.Value; }
            set { _defaultExportDataTableName.Value = value; }
        }

        /// <summary>
        /// Should export be in memory data (true) or database (SFDT in Local Workgroup) (false).
        /// </summary>
        public bool IsExportInMemory
        {
            get { return _isExportInMemory.Value; }
            set { _isExportInMemory.Value = value; }
        }

        /// <summary>
        /// Should plugin use Python or Json-based query to export LD data ?
        /// </summary>
        public bool UsePython
        {
            get { return _usePython.Value; }
            set { _usePython.Value = value; }
        }

        /// <summary>
        /// Close tool after action (sync or by document)
        /// </summary>
        public bool CloseToolAfterAction
        {
            get { return _closeToolAfterAction.Value; }
            set { _closeToolAfterAction.Value = value; }
        }

        /// <summary>
        /// Default document path or id to load with "LD by document id" action. Can be locked to prevent 
        /// loading to an external/unwanted document.
        /// </summary>
        public string DefaultDocumentPathOrId
        {
            get { return _defaultDocumentPathOrId.Value; }
            set { _defaultDocumentPathOrId.Value = value; }
        }

        /// <inheritdoc />
        public override string Category
        {
            get { return "Seltezo LiveDesign Connector"; }
        }

        /// <inheritdoc />
        public override string SubCategory
        {
            get { return "Configuration"; }
        }

        #region Password
        /// <summary>
        /// Encrypt the password with a hardcoded AES mechanism.
        /// </summary>
        /// <param name="decryptedPassword"> Password that needs to be encrypted to be saved in settings</param>
        public string EncryptPassword(string decryptedPassword)
        {
            try
            {
                // Null, empty and whitespace-only input is not encrypted. Such a password
                // therefore round-trips as an empty string.
                if (string.IsNullOrWhiteSpace(decryptedPassword)) return string.Empty;

                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                {
                    aes.Key = AesKey;
                    aes.IV = InitializationVector;

                    ICryptoTransform encryptor = aes.CreateEncryptor();//It is a requirement to have ICryptoTransform interface to make it work with the CryptoStream class

                    using (var MemStr = new MemoryStream())
                    {
                        using (var CrypStr = new CryptoStream(MemStr, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer flushes it and closes the CryptoStream, which
                            // writes the final padded block. Reading the memory stream before this
                            // point would miss that last block.
                            using (StreamWriter Sw = new StreamWriter(CrypStr))
                            {
                                Sw.Write(decryptedPassword);
                            }

                            // ToArray still works after the memory stream has been closed by the
                            // disposal above. With the default PKCS7 padding the output rounds up
                            // to whole 16-byte blocks. For example, a 5-character ASCII password
                            // gives 16 bytes and 24 Base64 characters, while 20 characters give 32
                            // bytes and 44 characters.
                            return Convert.ToBase64String(MemStr.ToArray());
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure yields an empty string. Through the Password setter this replaces
                // the stored password with empty.
                Logger.Error("Error while encrypting password", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Decrypt encrypted password with hardcoded AES mechanism.
        /// </summary>
        /// <param name="encryptedPassword"> Password that needs to be decrypted to use it later </param>
        public string DecryptPassword(string encryptedPassword)
        {
            try
            {
                // An empty stored value decrypts to an empty string without touching AES.
                if (string.IsNullOrWhiteSpace(encryptedPassword)) return string.Empty;

                // These are still the encrypted bytes. Text that is not valid Base64 throws here
                // and ends in the catch below.
                byte[] decryptedData = Convert.FromBase64String(encryptedPassword);

                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                {
                    aes.Key = AesKey;
                    aes.IV = InitializationVector;

                    ICryptoTransform decryptor = aes.CreateDecryptor();//It is a requirement to have ICryptoTransform interface to make it work with the CryptoStream class

                    using (var MemStr = new MemoryStream(decryptedData))
                    {
                        using (var CrypStr = new CryptoStream(MemStr, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader Sr = new StreamReader(CrypStr))
                            {
                                // A wrong key or IV, or corrupted ciphertext, usually fails the
                                // padding check while reading. That throws, and the catch below
                                // turns it into an empty result.
                                return Sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any decryption failure returns an empty string, so callers cannot tell a failed
                // decryption from an unset password.
                Logger.Error("Error while decrypting password.", e);
                return string.Empty;
            }
        }
        #endregion
    }
    
}
