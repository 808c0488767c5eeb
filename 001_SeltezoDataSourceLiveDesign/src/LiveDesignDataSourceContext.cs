/*
 * Holds static state for the connector across the process. Init copies the temp folder, default
 * server and default structure and image choices into static properties, taking them from the
 * preferences and the open document. The parameterless GetDefaultImageImportOptions returns those
 * values until the next Init. CheckLicense runs the licence checks in a fixed order and reports
 * the first failure. Session ids and API tokens are kept in thread-safe maps keyed by user and
 * server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using log4net;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// State shared by the connector in the process: preferences and services, licence check, defaults
    /// taken from the preferences at Init, and the LiveDesign session id / API token of each user and server.
    /// </summary>
    public static class LiveDesignDataSourceContext
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourceContext));

        private const string ProductName = "LiveDesign Connector for Spotfire";

        public static readonly string LicenseProjectName = "SELTEZOLDCONNECTOR";

        public static readonly string DefaultDestinationTable = "LiveReport Data";

        public static readonly string LegacyDefaultDestinationTable = "LiveDesign Data";

        /// <summary>
        /// Tables removed from a document when it is opened.
        /// </summary>
        public static readonly List<string> WorkaroundToDeleteTables = new List<string>();

        /// <summary>
        /// Both maps are keyed by Key(user, server), start empty and live as long as the process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> SessionIds = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> ApiTokens = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// These start as empty, false, or true for the LiveReport image, and keep those values
        /// until Init runs.
        /// </summary>
        public static string TempFolder { get; private set; } = string.Empty;

        public static string DefaultLiveDesignServerUrl { get; private set; } = string.Empty;

        public static bool IsJavaScriptContext { get; private set; }

        public static bool GenerateMolFile { get; private set; }
        public static bool GeneratePNG { get; private set; }
        public static bool GenerateSmiles { get; private set; }
        public static bool GenerateInChi { get; private set; }
        public static bool GenerateLiveReportImage { get; private set; } = true;

        /// <summary>
        /// The application must supply a PreferenceManager. The image choices come from
        /// GetDefaultImageImportOptions, so a document's saved choices override the preferences
        /// here too. IsJavaScriptContext stays false when no document is open.
        /// </summary>
        public static void Init(AnalysisApplication application)
        {
            var preferences = GetPreferences(application);
            TempFolder = preferences.TempFolder ?? string.Empty;
            DefaultLiveDesignServerUrl = preferences.LiveDesignServerUrl ?? string.Empty;
            var options = GetDefaultImageImportOptions(application);
            GenerateMolFile = options.ImportMolFile;
            GeneratePNG = options.ImportPNG;
            GenerateSmiles = options.ImportSmiles;
            GenerateInChi = options.ImportInChi;
            GenerateLiveReportImage = options.ImportLiveReportImage;
            IsJavaScriptContext = application.Document != null && application.Document.IsExecutedFromJavascript();
        }

        public static void Init(Document document)
        {
            Init(document.GetService<AnalysisApplication>());
        }

        /// <summary>
        /// Returns null when the provider has no service of type T or that service is not a T.
        /// </summary>
        public static T GetService<T>(IServiceProvider serviceProvider) where T : class
        {
            return serviceProvider.GetService(typeof(T)) as T;
        }

        public static LiveDesignDataSourcePreferences GetPreferences(IServiceProvider serviceProvider)
        {
            return GetPreferences<LiveDesignDataSourcePreferences>(serviceProvider);
        }

        public static LiveDesignDataSourcePreferences GetPreferences(DocumentNode node)
        {
            return GetPreferences(node.GetService<AnalysisApplication>());
        }

        /// <summary>
        /// The provider must supply a PreferenceManager, since the result of GetService is
        /// dereferenced without a check.
        /// </summary>
        public static T GetPreferences<T>(IServiceProvider serviceProvider) where T : CustomPreference
        {
            return GetService<PreferenceManager>(serviceProvider).GetPreference<T>();
        }

        /// <summary>
        /// The document's own import choices (saved with an import) win over the preferences; the
        /// LiveReport image is imported unless the document says otherwise.
        /// </summary>
        public static ImageImportOptions GetDefaultImageImportOptions(IServiceProvider serviceProvider)
        {
            var preferences = GetPreferences(serviceProvider);
            var document = GetService<AnalysisApplication>(serviceProvider)?.Document;
            // The LiveReport image has no preference of its own, so its fallback is true.
            return new ImageImportOptions
            {
                ImportMolFile = DocumentChoice(document, DocumentExtensions.SeltezoLiveDesignImportMolFilePropertyName, preferences.GenerateMolFile),
                ImportPNG = DocumentChoice(document, DocumentExtensions.SeltezoLiveDesignImportPNGPropertyName, preferences.GeneratePNG),
                ImportSmiles = DocumentChoice(document, DocumentExtensions.SeltezoLiveDesignImportSmilesPropertyName, preferences.GenerateSmiles),
                ImportInChi = DocumentChoice(document, DocumentExtensions.SeltezoLiveDesignImportInChiPropertyName, preferences.GenerateInChi),
                ImportLiveReportImage = DocumentChoice(document, DocumentExtensions.SeltezoLiveDesignImportLiveReportImagePropertyName, true)
            };
        }

        /// <summary>
        /// The defaults taken at the last Init.
        /// </summary>
        public static ImageImportOptions GetDefaultImageImportOptions()
        {
            return new ImageImportOptions { ImportMolFile = GenerateMolFile, ImportPNG = GeneratePNG, ImportSmiles = GenerateSmiles, ImportInChi = GenerateInChi, ImportLiveReportImage = GenerateLiveReportImage };
        }

        /// <summary>
        /// A missing document, a missing property or a value that is not a bool falls back to
        /// defaultValue; a stored false overrides a true preference.
        /// </summary>
        private static bool DocumentChoice(Document document, string propertyName, bool defaultValue)
        {
            var property = document?.GetDataProperty(propertyName, DataType.Boolean);
            return property?.Value is bool value ? value : defaultValue;
        }

        /// <summary>
        /// Discards the message text; without showErrors a failure is only logged.
        /// </summary>
        public static bool CheckLicense(IServiceProvider serviceProvider, bool showErrors = false)
        {
            return CheckLicense(serviceProvider, out _, showErrors);
        }

        public static bool CheckLicense(DocumentNode node, bool showErrors = false)
        {
            return CheckLicense(node.GetService<AnalysisApplication>(), out _, showErrors);
        }

        public static bool CheckLicense(DocumentNode node, out string message, bool showErrors = false)
        {
            return CheckLicense(node.GetService<AnalysisApplication>(), out message, showErrors);
        }

        /// <summary>
        /// The licensed function must be granted, the licence key preference set and the key valid;
        /// with showErrors the failure (or a coming expiry) is notified.
        /// </summary>
        public static bool CheckLicense(IServiceProvider serviceProvider, out string message, bool showErrors = false)
        {
            // Without showErrors the notification service is null, and the LicenseNotifications
            // calls below are passed null.
            var notifications = showErrors ? GetService<NotificationService>(serviceProvider) : null;
            var preferences = GetPreferences(serviceProvider);
            message = string.Empty;
            // Checks run in order and stop at the first failure: the licensed function must be
            // granted, the key preference must not be blank, and the key must be valid for
            // LicenseProjectName. The message names only that first failure.
            if (!GetService<LicenseManager>(serviceProvider).IsEnabled(LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction))
            {
                message = LicenseNotifications.NotActivatedMessage(ProductName);
                LicenseNotifications.NotActivated(notifications, ProductName);
            }
            else if (string.IsNullOrWhiteSpace(preferences.License))
            {
                message = LicenseNotifications.MissingKeyMessage(ProductName);
                LicenseNotifications.MissingKey(notifications, ProductName);
            }
            else if (!SeltezoLicensing.CheckLicense.CheckLicenseKey(preferences.License, LicenseProjectName))
            {
                message = LicenseNotifications.ExpiredOrInvalidMessage(ProductName);
                LicenseNotifications.ExpiredOrInvalid(notifications, ProductName);
            }
            else
            {
                // A valid key still succeeds when it is near expiry; the days are truncated for
                // the warning, so 12.7 becomes 12.
                if (IsLicenseInExpirationPeriod(serviceProvider, out var days))
                    LicenseNotifications.ExpiringSoon(notifications, ProductName, (int)days);
                return true;
            }
            Logger.Warn(message);
            return false;
        }

        /// <summary>
        /// True when the key expires within the PeriodBeforeExpiration preference (in days).
        /// </summary>
        public static bool IsLicenseInExpirationPeriod(IServiceProvider serviceProvider, out double daysBeforeExpiration)
        {
            var preferences = GetPreferences(serviceProvider);
            // Days are fractional and measured from local now, so a key expiring in twelve and a
            // half days gives 12.5.
            daysBeforeExpiration = (SeltezoLicensing.CheckLicense.GetLicenseExpirationDate(preferences.License) - DateTime.Now).TotalDays;
            // A period of 0 or less turns the warning off. With a period of 30, 12.5 days left
            // returns true and 45 returns false.
            return preferences.PeriodBeforeExpiration > 0 && daysBeforeExpiration < preferences.PeriodBeforeExpiration;
        }

        /// <summary>
        /// A null server counts as empty and trailing slashes are dropped, so user u1 with server
        /// srv/ or srv// maps to u1|srv. A null user gives a key starting with the bar. Matching is
        /// case-sensitive.
        /// </summary>
        private static string Key(string user, string serverUrl)
        {
            return user + "|" + (serverUrl ?? string.Empty).TrimEnd('/');
        }

        /// <summary>
        /// A missing entry and a stored empty value both return empty, so callers cannot tell them
        /// apart.
        /// </summary>
        public static string GetSessionId(string user, string serverUrl)
        {
            return SessionIds.TryGetValue(Key(user, serverUrl), out var id) ? id : string.Empty;
        }

        public static void SetSessionId(string user, string serverUrl, string sessionId)
        {
            // A null session id is stored as empty, and setting again replaces the previous value.
            SessionIds[Key(user, serverUrl)] = sessionId ?? string.Empty;
        }

        public static string GetApiToken(string user, string serverUrl)
        {
            return ApiTokens.TryGetValue(Key(user, serverUrl), out var token) ? token : string.Empty;
        }

        /// <summary>
        /// Follows the same rules as SetSessionId, but in a separate map.
        /// </summary>
        public static void SetApiToken(string user, string serverUrl, string apiToken)
        {
            ApiTokens[Key(user, serverUrl)] = apiToken ?? string.Empty;
        }
    }
}
