using ClientAutomationCommon.Core;
using Seltezo.Ideation.Panels;
using Seltezo.Ideation.Preferences;
using Seltezo.Ideation.Properties;
using Seltezo.Ideation.Utils;
using log4net;
using MashupWebPanel.Core.Tools;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Preferences;
using System.Drawing;

namespace Seltezo.Ideation.Tools
{
    /// <summary>
    /// This class provides tools that can be used in AddIns.
    /// </summary>
    ///
    /// <para>
    /// Tools are located in menues, in toolbars and in other graphical structures, such as in panels. Tools
    /// are generally used to invoke actions, such as invoking a panel or starting a process.
    /// </para>
    /// <para>
    /// Tools are useful for organizing functionality and making it accessible to the users. You can also
    /// add keyboard shortcuts for tools, if they are located in menues.
    /// </para>
    public class IdeationTools : ConnectorWebPanelTool
    {
        /// <summary>
        /// The licence project name is set before use. KeepOpenedDocument stops the document from
        /// reloading when it was saved with options.
        /// </summary>
        public IdeationTools(string menuText, LicensedFunction licensedFunction, Image icon,
            params string[] menuPath) : base(menuText, licensedFunction, icon, menuPath)
        {
            // Sets the current project name to used for licences //
            this.LicenseProjectName = Constants.LicenceProjectName;
            // This prevent the document to be reload if it has been previously saved with the options embeded //
            KeepOpenedDocument = true;
        }

        public IdeationTools() : this("Ideation", IdeationLicense.Functions.IdeationLicensedFunction,
            Resources.panel_icon.ToBitmap(),
            Constants.MenuCategory)

        {
        }

        /// <summary>
        /// This method is called from the base class once the users clicks on the menu item.
        /// </summary>
        protected override void ShowPanel(AnalysisApplication context)
        {
            ShowTypedPanel<IdeationPanel>(context);
        }

        protected override Preference GetPreference(PreferenceManager pm)
        {
            return GetPreference<IdeationPreferences>(pm);
        }

        /// <summary>
        /// Always returning false means the expiry check never blocks the tool.
        /// </summary>
        protected override bool CheckLicenseExpired(PreferenceManager pm, NotificationService notifier)
        {
            return false;
        }
    }
}
