/*
 * Checks a preference's licence key, then its expiry, and only then opens or keeps a document and
 * shows a web panel. ExecuteCore runs these steps in that order and stops with an error
 * notification at the first failed check. Subclasses supply the preference through GetPreference,
 * the start document through GetDefaultFilePath and the panel through ShowPanel.
 * KeepOpenedDocument decides whether an already opened document is reused or replaced by the start
 * document.
 */
using System;
using System.Drawing;
using ClientAutomationCommon.Core;
using log4net;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Presenters;
using MashupWebPanel.Core.Utils;
using SeltezoLicensing;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Preferences;

namespace MashupWebPanel.Core.Tools
{
    /// <summary>
    /// Shows a web panel once the licence key of its preference is valid and not expired, opening the
    /// start document when none is open or when the opened one is not to be kept.
    /// </summary>
    public abstract class ConnectorWebPanelTool : CustomTool<AnalysisApplication>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConnectorWebPanelTool));
        /// <summary>
        /// Used as the log prefix and as the title of every error notification this tool raises.
        /// </summary>
        private readonly string m_menuText;

        protected ConnectorWebPanelTool(string menuText, LicensedFunction licensedFunction, Image icon, params string[] menuPath)
            : base(menuText, licensedFunction, MenuCategory.CreateCustom(menuPath), icon)
        {
            m_menuText = menuText;
        }

        /// <summary>
        /// Uses the application context's tool icon, so subclasses need not pass one.
        /// </summary>
        protected ConnectorWebPanelTool(string menuText, LicensedFunction licensedFunction, params string[] menuPath)
            : this(menuText, licensedFunction, MashupWebPanelApplicationContext.GetToolIcon(), menuPath)
        {
        }

        /// <summary>
        /// The licence project checked; when unset, the one registered for the preference's type.
        /// </summary>
        public string LicenseProjectName { get; set; }

        public bool KeepOpenedDocument { get; set; }

        protected override void ExecuteCore(AnalysisApplication context)
        {
            PreferenceManager pm = context.GetService<PreferenceManager>();
            NotificationService notifier = context.GetService<NotificationService>();
            Preference preference = GetPreference(pm);
            // The project is LicenseProjectName when set; otherwise it is the one registered for
            // the preference's runtime type, and WebPanelHelpers falls back to
            // ApplicationContext.LicenseProjectName when that type has none.
            if (!License.Check(preference.LicenseKey, LicenseProjectName ?? WebPanelHelpers.GetLicenseProjectName(preference.GetType())))
            {
                Logger.Warn(m_menuText + ": the licence key is not valid");
                notifier.AddErrorNotification(m_menuText, "The licence key is not valid.",
                    $"Please set a valid licence key in the \"{preference.Category} > {preference.SubCategory}\" preferences.");
                return;
            }
            // Expiry is checked only after the key is valid; it reads the preference again through
            // GetPreference.
            if (CheckLicenseExpired(pm, notifier))
                return;
            OpenDocumentAndShowPanel(context);
        }

        /// <summary>
        /// Opens the start document (a library analysis given by id or path, else a new document)
        /// unless the opened one is kept, then shows the panel.
        /// </summary>
        protected void OpenDocumentAndShowPanel(AnalysisApplication context)
        {
            // A new or start document replaces the open one unless KeepOpenedDocument is true and
            // a document is open.
            if (context.Document == null || !KeepOpenedDocument)
            {
                string start = GetDefaultFilePath(context);
                LibraryManager library = context.GetService<LibraryManager>();
                LibraryItem item = null;
                // A start value that parses as a Guid is looked up by library id, anything else by
                // analysis path; a blank value skips the lookup and the warning.
                if (!string.IsNullOrWhiteSpace(start) && !(Guid.TryParse(start, out Guid id) ? library.TryGetItem(id, out item) : library.TryGetItem(start, LibraryItemType.Analysis, out item)))
                    Logger.Warn(m_menuText + ": no start document " + start + " in the library, a new document is opened");
                // The item is still null when the start value is blank or the lookup failed, so a
                // new empty document is opened.
                if (item != null)
                    context.Open(item, new DocumentOpenSettings());
                else
                    context.OpenNew();
            }
            // Runs in every case, on whichever document is now current.
            ShowPanel(context);
        }

        /// <summary>
        /// The start document preference, null when unset.
        /// </summary>
        protected virtual string GetDefaultFilePath(AnalysisApplication app)
        {
            return GetPreference(app.GetService<PreferenceManager>()).StartDoc;
        }

        protected abstract void ShowPanel(AnalysisApplication context);

        protected void ShowTypedPanel<T>(AnalysisApplication context) where T : ConnectorWebPanel, new()
        {
            // Each call builds a fresh panel model, which places itself on the application's
            // current document.
            new T().Display(context);
        }

        /// <summary>
        /// Overriding this changes the preference used by ExecuteCore, GetDefaultFilePath and
        /// CheckLicenseExpired alike.
        /// </summary>
        protected virtual Preference GetPreference(PreferenceManager pm)
        {
            return GetPreference<Preference>(pm);
        }

        protected Preference GetPreference<T>(PreferenceManager pm) where T : Preference
        {
            return pm.GetPreference<T>();
        }

        protected virtual bool CheckLicenseExpired(PreferenceManager pm, NotificationService notifier)
        {
            // An expiration date at or before the current local time counts as expired.
            if (CheckLicense.GetLicenseExpirationDate(GetPreference(pm).LicenseKey) > DateTime.Now)
                return false;
            notifier.AddErrorNotification(m_menuText, "The licence has expired.", "Please contact your administrator to renew it.");
            return true;
        }
    }
}
