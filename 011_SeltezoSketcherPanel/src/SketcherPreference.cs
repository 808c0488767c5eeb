/*
 * Declares the user-scoped Spotfire preference that holds the sketcher configuration. It stores a
 * sketcher URL, the names of the document properties for molecule and reaction sketches, a license
 * key, and a warning period before license expiry. It also stores the default analysis to open and
 * which sketcher to use. The constructor registers each value with the base class under a key, the
 * version string and, for most, a default. The typed properties read through those registrations
 * and save on every set. Data copies all values into a read-only snapshot, which the license check
 * receives. Register adds the preference type to the add-in.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;
using System;

namespace Seltezo.Sketcher.Panel
{
    [Serializable, PersistenceVersion(major: 1, minor: 0)]
    public class SketcherPreference : CustomPreference
    {
        private static log4net.ILog m_logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly PreferenceProperty<string> _marvinJsUrl;
        /// <summary>
        /// With this empty default, MarvinUrl returns an empty string until a user sets a URL.
        /// </summary>
        private readonly string DEFAULT_MARVIN_URL = "";

        private readonly PreferenceProperty<string> _defaultMolDocPropName;
        private readonly string DEFAULT_MOL_DOC_PROP_NAME = "SeltezoSketcherMolecule";

        private readonly PreferenceProperty<string> _defaultReactDocPropName;
        private readonly string DEFAULT_REACT_DOC_PROP_NAME = "SeltezoSketcherReaction";
        /// <summary>
        /// The license key and the expiration period get no default in the constructor. Their
        /// getters return the stored value unchanged, which may be null.
        /// </summary>
        private readonly PreferenceProperty<string> _licenseKey;

        /// <summary>
        /// Stored as text. SeltezoSketcherLicense.Check parses it as a whole number of days and
        /// skips its warning when parsing fails.
        /// </summary>
        private readonly PreferenceProperty<string> _expirationperiod;
        private readonly PreferenceProperty<string> _defaultDocumentPathOrId;
        /// <summary>
        /// Read by SketcherCustomTool when no document is open. It is tried as a library GUID first
        /// and as an analysis path second.
        /// </summary>
        private const string DEFAULT_DOCUMENT_PATH_OR_ID_DEFAULT_VALUE = "c419057a-310d-4075-a7ee-26be60d38792";
        private readonly PreferenceProperty<AvailableSketchers> _sketcherToUse;
        private readonly AvailableSketchers DEFAULT_SKETCHER_TO_USE = AvailableSketchers.Ketcher;
        [Serializable, PersistenceVersion(major: 1, minor: 0)]
        public enum AvailableSketchers
        {
            MarvinJS,
            Ketcher
        }
        /// <summary>
        /// Passed as the version of every preference property registered in the constructor.
        /// </summary>
        private readonly string VERSION = "1.0";

        /// <summary>
        /// Create an instance of the preference including specifying its preference properties.
        /// <para/>
        /// Warning: do NOT change the minor version the AddPreference properties after
        /// you release/deliver a solution with this custom preference.
        /// </summary>
        public SketcherPreference()
        {
            // The string given here, not the C# property name, is the key each value is registered
            // under. MarvinUrl is stored as MarvinJsUrl, and DefaultMolDocPropName as
            // DefaultMoleculeDocumentProperty.
            _marvinJsUrl = base.AddPreference<string>(new PreferenceProperty<string>("MarvinJsUrl", VERSION,
                PreferencePersistenceScope.User,
                PreferenceUsage.Default,
                DEFAULT_MARVIN_URL));

            // nameof keeps this key equal to the LicenseKey property name, and the same holds for
            // DefaultDocumentPathOrId below.
            _licenseKey = base.AddPreference<string>(new PreferenceProperty<string>(nameof(LicenseKey), VERSION,
                PreferencePersistenceScope.User,
                PreferenceUsage.Default));

            _defaultMolDocPropName = base.AddPreference<string>(new PreferenceProperty<string>("DefaultMoleculeDocumentProperty", VERSION,
                PreferencePersistenceScope.User,
                PreferenceUsage.Default, DEFAULT_MOL_DOC_PROP_NAME));

            _defaultReactDocPropName = base.AddPreference<string>(new PreferenceProperty<string>("DefaultReactionDocumentProperty", VERSION,
                PreferencePersistenceScope.User,
                PreferenceUsage.Default, DEFAULT_REACT_DOC_PROP_NAME));

            _expirationperiod = base.AddPreference<string>(new PreferenceProperty<string>("PeriodBeforeExpiration", VERSION,
                PreferencePersistenceScope.User,
                PreferenceUsage.Default));
            _defaultDocumentPathOrId = base.AddPreference<string>(new PreferenceProperty<string>(nameof(DefaultDocumentPathOrId), VERSION,
                PreferencePersistenceScope.User,
                PreferenceUsage.Default, DEFAULT_DOCUMENT_PATH_OR_ID_DEFAULT_VALUE));

            _sketcherToUse = AddPreference<AvailableSketchers>(new PreferenceProperty<AvailableSketchers>("Sketcher", VERSION,
                                PreferencePersistenceScope.User,
                                PreferenceUsage.Default, DEFAULT_SKETCHER_TO_USE));
        }


        public string MarvinUrl
        {
            // A null stored value comes back as an empty string, so callers can test with
            // string.IsNullOrWhiteSpace. The next three string properties do the same.
            get => _marvinJsUrl.Value == null ? string.Empty : _marvinJsUrl.Value.ToString();
            set
            {
                // Each setter writes the value and calls Save at once, so assigning several
                // properties saves once per assignment.
                _marvinJsUrl.Value = value;
                Save();
            }
        }

        public string DefaultMolDocPropName
        {
            get => _defaultMolDocPropName.Value == null ? string.Empty : _defaultMolDocPropName.Value.ToString();
            set
            {
                _defaultMolDocPropName.Value = value;
                Save();
            }
        }

        public string DefaultReactDocPropName
        {
            get => _defaultReactDocPropName.Value == null ? string.Empty : _defaultReactDocPropName.Value.ToString();
            set
            {
                _defaultReactDocPropName.Value = value;
                Save();
            }
        }

        public string DefaultDocumentPathOrId
        {
            get => _defaultDocumentPathOrId.Value == null ? string.Empty : _defaultDocumentPathOrId.Value.ToString();
            set
            {
                _defaultDocumentPathOrId.Value = value;
                Save();
            }
        }

        public string LicenseKey
        {
            // Unlike the string properties above, no null-to-empty conversion is applied here or
            // in ExpirationPeriod.
            get => _licenseKey.Value;
            set
            {
                _licenseKey.Value = value;
                Save();
            }
        }

        public string ExpirationPeriod
        {
            get => _expirationperiod.Value;
            set
            {
                _expirationperiod.Value = value;
                Save();
            }
        }

        public AvailableSketchers SketcherToUse
        {
            get => _sketcherToUse.Value;
            set
            {
                _sketcherToUse.Value = value;
                Save();
            }
        }

        /// <summary>
        /// Category and SubCategory name the group under which these settings are listed.
        /// </summary>
        public override string Category
        {
            get { return "SeltezoSketcher"; }
        }


        public override string SubCategory
        {
            get { return "Configuration"; }
        }

        /// <summary>
        /// Snapshot of the preference values taken at construction. Later changes to the preference
        /// do not reach an existing Data, and its setters are private.
        /// </summary>
        public class Data
        {
            public string MarvinUrl { get; private set; }
            public string LicenseKey { get; private set; }
            public string DefaultMolDocPropName { get; private set; }
            public string DefaultReactDocPropName { get; private set; }
            public string DefaultDocumentPathOrId { get; private set; }
            public string ExpirationPeriod { get; private set; }
            public AvailableSketchers SketcherToUse { get; private set; }
            private Spotfire.Dxp.Application.AnalysisApplication m_analysisApplication;
            public Spotfire.Dxp.Application.AnalysisApplication AnalysisApplication { get { return m_analysisApplication; } }
            private bool m_isAttached;
            /// <summary>
            /// Values are read once through the public getters. Every string here except LicenseKey
            /// and ExpirationPeriod therefore arrives non-null.
            /// </summary>
            public Data(SketcherPreference p_preference, Spotfire.Dxp.Application.AnalysisApplication p_analysisApplication, bool p_isAttached = true)
            {
                MarvinUrl = p_preference.MarvinUrl;
                LicenseKey = p_preference.LicenseKey;
                DefaultMolDocPropName = p_preference.DefaultMolDocPropName;
                DefaultReactDocPropName = p_preference.DefaultReactDocPropName;
                DefaultDocumentPathOrId = p_preference.DefaultDocumentPathOrId;
                ExpirationPeriod = p_preference.ExpirationPeriod;
                SketcherToUse = p_preference.SketcherToUse;
                m_analysisApplication = p_analysisApplication;
                m_isAttached = p_isAttached;
            }
        }


        /// <summary>
        /// Any exception from the registrar is caught and logged as a warning, with a message that
        /// assumes an earlier registration, so the caller never sees it.
        /// </summary>
        public static void Register(Spotfire.Dxp.Application.Extension.AddIn.PreferenceRegistrar registrar)
        {
            try
            {
                registrar.Register<SketcherPreference>();
            }
            catch (Exception e)
            {
                m_logger.Warn("Preference of type " + typeof(SketcherPreference).Name + " may already have been registered.", e);
            }
        }
    }
}
