/*
 * Defines the administrator-visible user preferences for the tools: a debug flag, the license key,
 * a base URL, an expiration period, a start page and document, a web view flag and a temporary
 * folder. The parameterless constructor creates and registers every preference property. The other
 * constructors call it first and then assign values, so the properties exist before any
 * assignment. The preferences are grouped under the category names from ApplicationContext, and
 * the tools read the license key and debug flag through the preference manager.
 */
using log4net;
using System;
using System.Reflection;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Preferences;
using static Spotfire.Dxp.Application.Extension.AddIn;

namespace ClientAutomationCommon.Core
{
    [Serializable, PersistenceVersion(1, 0)]
    public class Preference : CustomPreference
    {
        private static ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected PreferenceProperty<string> _licenseKey;

        private PreferenceProperty<string> _baseURL;

        protected PreferenceProperty<string> _expirationPeriod;

        private PreferenceProperty<string> _startPage;

        private PreferenceProperty<string> _startDoc;

        private PreferenceProperty<bool> _debugMode;

        private readonly PreferenceProperty<bool> _useWebViewFeature;

        private readonly PreferenceProperty<string> _tempFolder;

        /// <summary>
        /// Registration errors are logged as warnings and swallowed, so a second registration does
        /// not stop loading.
        /// </summary>
        public static void RegisterPreference(PreferenceRegistrar registrar)
        {
            try
            {
                registrar.Register<Preference>();
            }
            catch (Exception ex)
            {
                m_logger.Warn("Preferences may already be present", ex);
            }
        }

        public Preference() : base()
        {
            // Each preference gets a name, a version string, user scope and administrator
            // visibility. The two boolean ones get false as their default value.
            _debugMode = AddPreference<bool>(new PreferenceProperty<bool>("DebugMode", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible, false));
            _licenseKey = AddPreference<string>(new PreferenceProperty<string>("Licensekey", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _baseURL = AddPreference<string>(new PreferenceProperty<string>("BaseURL", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _expirationPeriod = AddPreference<string>(new PreferenceProperty<string>("PeriodBeforeExpiration", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _startPage = AddPreference<string>(new PreferenceProperty<string>("StartPageName", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _startDoc = AddPreference<string>(new PreferenceProperty<string>("StartDocumentPath", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
            _useWebViewFeature = AddPreference<bool>(new PreferenceProperty<bool>("UseWebViewFeature", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible, false));
            _tempFolder = AddPreference<string>(new PreferenceProperty<string>("TempFolder", "1.0", PreferencePersistenceScope.User, PreferenceUsage.AdminstratorVisible));
        }

        /// <summary>
        /// Sets only the URL, license key and expiration period; the other preferences keep what
        /// the parameterless constructor gave them.
        /// </summary>
        public Preference(string baseURL, string licensekey, string expirationperiod) : this()
        {
            _baseURL.Value = baseURL;
            _licenseKey.Value = licensekey;
            _expirationPeriod.Value = expirationperiod;
        }

        /// <summary>
        /// Sets every preference, and both flags fall back to false when omitted.
        /// </summary>
        public Preference(string baseURL, string licensekey, string expirationperiod, string startpage, string startdoc, bool useWebViewFeature = false, bool debugMode = false) : this()
        {
            _baseURL.Value = baseURL;
            _licenseKey.Value = licensekey;
            _expirationPeriod.Value = expirationperiod;
            _startPage.Value = startpage;
            _startDoc.Value = startdoc;
            _useWebViewFeature.Value = useWebViewFeature;
            _debugMode.Value = debugMode;
        }

        /// <summary>
        /// Read by PythonTool.SetDebugMode to decide whether prompting is reported as supported.
        /// </summary>
        public bool DebugMode { get { return _debugMode.Value; } }
        /// <summary>
        /// License key and expiration period have no setter here, so only a constructor or the
        /// preference store gives them values.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                return _licenseKey.Value;
            }
        }
        public string BaseURL
        {
            get
            {
                return _baseURL.Value;
            }
            set
            {
                _baseURL.Value = value;
            }
        }

        public string ExpirationPeriod
        {
            get
            {
                return _expirationPeriod.Value;
            }
        }

        public string StartPage
        {
            get
            {
                return _startPage.Value;
            }
            set
            {
                _startPage.Value = value;
            }
        }
        public string StartDoc
        {
            get
            {
                return _startDoc.Value;
            }
            set
            {
                _startDoc.Value = value;
            }
        }

        /// <summary>
        /// Category and SubCategory come from the static ApplicationContext names, so the
        /// preference grouping follows whatever those hold.
        /// </summary>
        public override string Category
        {
            get
            {
                return ApplicationContext.ConfigurationCategory;
            }
        }

        public override string SubCategory
        {
            get
            {
                return ApplicationContext.ConfigurationSubCategory;
            }
        }


        public string TempFolder
        {
            get { return _tempFolder.Value; }
        }

        public bool UseWebViewFeature
        {
            get { return _useWebViewFeature.Value; }
            set { _useWebViewFeature.Value = value; }
        }


    }
}
