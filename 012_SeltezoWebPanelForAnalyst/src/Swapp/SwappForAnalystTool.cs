/*
 * Menu tool that opens or prepares a document and points a mashup web panel at the URL from
 * SwappPreference. ExecuteCore runs in order. It stops if the license check reports expiry. If no
 * document is open, it opens the start document from preferences by library GUID, then by library
 * path, and otherwise creates a new one. It then chooses or creates the start page and makes it
 * active, and reuses or adds a MashupWebPanelPresenter there and shows it. Finally, if
 * SwappPreference exists and has a URL, it navigates the panel on the application thread.
 */
using log4net;
using ClientAutomationCommon.Core;
using Seltezo.Swapp.Preferences;
using Seltezo.Swapp.Tools;
using Seltezo.WebPanelForAnalyst.Properties;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Presenters;
using MashupWebPanel.Core.Utils;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using static Spotfire.Dxp.Application.Extension.AddIn;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Preferences;
using System;
using System.Linq;

namespace Seltezo.WebPanelForAnalyst.Swapp
{
    public class SwappForAnalystTool : CustomTool<AnalysisApplication>
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SwappForAnalystTool));

        public SwappForAnalystTool() : base(
                         text: "SWAPP",
                         license: MashupWebPanelLicense.Functions.seltezoWPLicense,
                         category: MenuCategory.CreateCustom(MashupWebPanelApplicationContext.GetTopMenuCategory()),
                         icon: Resources.swapp_icon.ToBitmap()
                        )
        {
     
        }


        /// <summary>
        /// Registration failures, such as a duplicate registration, are logged as a warning so the
        /// caller can keep registering other tools.
        /// </summary>
        public static void RegisterTool(Spotfire.Dxp.Application.Extension.AddIn.ToolRegistrar registrar)
        {
            try
            {
                registrar.Register(new SwappForAnalystTool());
            }
            catch (Exception exc)
            {
                Logger.Warn($"Tool may already be present", exc);
            }
        }

        protected T GetPreference<T>(PreferenceManager pm) where T : Preference
        {
            return pm.GetPreference<T>();
        }

        /// <summary>
        /// Virtual so a subclass can return its own preference type; ExecuteCore and
        /// GetDefaultFilePath both read preferences through it.
        /// </summary>
        protected virtual Preference GetPreference(PreferenceManager pm)
        {
            return GetPreference<Preference>(pm);
        }

        protected virtual string GetDefaultFilePath(AnalysisApplication app)
        {
            
            var preferenceManager = app.GetService<PreferenceManager>();
            Preference prefs = GetPreference(preferenceManager);
            
            // A blank or whitespace StartDoc counts as unset and yields the built-in default id.
            if (!string.IsNullOrWhiteSpace(prefs.StartDoc))
            {
                return prefs.StartDoc;
            }
            return Constants.DefaultStartDocumentId;
        }

        protected override void ExecuteCore(AnalysisApplication context)
        {

            PreferenceManager preferenceManager = context.GetService<PreferenceManager>();

            NotificationService notificationService = context.GetService<NotificationService>();
            Preference prefs = GetPreference(preferenceManager);
            var swappPrefs = preferenceManager.GetPreference<SwappPreference>();

            //error if license invalid or expired
            if (WebPanelHelpers.CheckLicenseExpired(ApplicationContext.LicenseProjectName, preferenceManager, notificationService))
            {
                // The license check is given the notification service, and this log entry only
                // points to it; nothing else runs after an expired license.
                Logger.Warn($"License expired. Check notifications.");
                return;
            }

            // Open the default start document if none is opened yet in the analysis environment
            if (context.Document == null)
            {
               
                // Only reached when no document is open; the value may be a library item GUID or a
                // library path.
                string defaultLaunch = GetDefaultFilePath(context);
                if (!string.IsNullOrWhiteSpace(defaultLaunch))
                {

                    var libraryManager = context.GetService<LibraryManager>();
                    // If a GUID is provided in the SeltezoClientAutomationStartDoc preference, retrieve the path from the library
                    if (Guid.TryParse(defaultLaunch, out Guid defaultLaunchGuid) && libraryManager.TryGetItem(defaultLaunchGuid, out LibraryItem defaultLaunchItem))
                    {
                        context.Open(defaultLaunchItem, new Spotfire.Dxp.Application.DocumentOpenSettings { AutoConfigure = true, AutoCreateFilters = true });
                    }
                    // If not found with GUID, try to find it in the library by path
                    else if (libraryManager.TryGetItem(defaultLaunch, LibraryItemType.Analysis, out LibraryItem defaultLaunchItem2))
                    {
                        context.Open(defaultLaunchItem2, new Spotfire.Dxp.Application.DocumentOpenSettings { AutoConfigure = true, AutoCreateFilters = true });
                    }
                    else
                    {
                        // Failing to open anything here is not treated as an error: the warning is
                        // logged and an empty document is created next.
                        var notFoundInLibraryMessage = $"Could not find default start document \"{defaultLaunch}\" in library. Either unexisting or unaccessible GUID or path set in the SeltezoWebPanel > Configuration > StartDocumentPath preference. Creating an empty document.";
                        Logger.Warn(notFoundInLibraryMessage);
                    }
                }

                // If we didn't manage to open anything, open a new document
                if (context.Document == null)
                {
                    // Also covers a blank start path and an open call that left no document
                    // loaded.
                    context.OpenNew();
                }
            }


            if (context.Document != null)
            {
                var doc = context.Document;
               

                // Retrieve the starting page for the client automation
                string startPageName = null;
                // StartPage is read only when the client automation preference exists. A null
                // value means unset and falls back to the panel page title configured at startup.
                if (preferenceManager.PreferenceExists<Preference>())
                {
                    startPageName = preferenceManager.GetPreference<Preference>().StartPage;
                }
                // If null, defaults to the title defined in the application context
                if (startPageName == null)
                {
                    startPageName = MashupWebPanelApplicationContext.PanelPageTitle;
                }

                // Retrieve existing or add new page named after DefaultStartPageTitle
                Page startPage = doc.ActivePageReference;
                // An empty or whitespace start page name skips the lookup and keeps the active
                // page as the start page.
                if (!string.IsNullOrWhiteSpace(startPageName))
                {

                    // When several pages share the title, the first one is used; a missing title
                    // creates and auto-configures a new page.
                    if (doc.Pages.All(p => p.Title != startPageName))
                    {
                        startPage = doc.Pages.AddNew(startPageName);
                        startPage.AutoConfigure();
                    }
                    else
                    {
                        startPage = doc.Pages.FirstOrDefault(p => p.Title == startPageName);
                    }

                    // Set page as active
                    doc.ActivePageReference = startPage;
                }


                // If no page named after DefaultStartPageTitle, fallback on active page
                if (doc.ActivePageReference == null)
                {
                    // Only reached when the document had no active page and no start page name was
                    // used; an untitled page is added and made active.
                    startPage = doc.Pages.AddNew();
                    startPage.AutoConfigure();
                    doc.ActivePageReference = startPage;
                }

                if (startPage != null)
                {
                    // Retrieve existing panel or create a new one
                    if (!startPage.Panels.TryGetPanel(out MashupWebPanelPresenter panel))
                    {
                        panel = startPage.Panels.AddNew<MashupWebPanelPresenter>();
                    }

                    // Make panel visible/expanded
                    panel.Visible = true;

                    //check if SWAPP preference is not null and proceed
                    if (preferenceManager.PreferenceExists<SwappPreference>())
                    {
                        // A SwappPreference with a blank URL raises a warning notification naming
                        // its category and stops before navigation; the panel stays visible.
                        if (string.IsNullOrWhiteSpace(swappPrefs.SwappUrl))
                        {
                            notificationService.AddWarningNotification("SWAPP URL not defined", "SWAPP URL not defined",
                                    $"The SWAPP URL is not defined in the \"{swappPrefs.Category} > {swappPrefs.SubCategory}\" Spotfire preference(s). Please define it to use SWAPP functionality.");
                            return;
                        }
                        // Navigation is queued to run asynchronously on the application thread
                        // rather than inside this call; the lambda captures the panel and the
                        // preference object.
                        context.GetService<ApplicationThread>().InvokeAsynchronously(() => { panel.NavigateUrl(swappPrefs.SwappUrl); });

                    }
                }
            }
            else
            {
                // Reports through an application notification using the menu text, and points the
                // user to the client automation preference category.
                context.Notify(LogLevel.Warning, GetMenuTextCore(), "No document opened", $"No document opened and no default document defined in the \"{prefs.Category} > {prefs.SubCategory}\" Spotfire preference(s) ");
                return;
            }
        }
    }
}
