/*
 * Adds a licensed "3D viewer [Beta]" command that opens the 3D viewer panel on the active page.
 * The command is placed under a custom "Seltezo" menu or the default Tools menu, depending on the
 * constructor. When run, it checks the license, then reuses the page's existing viewer panel or
 * adds one, and makes it visible. When no document is open, it shows an error notification
 * instead.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Seltezo.DataSource.LiveDesign.Properties;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    /// <summary>
    /// Menu text, license function, menu category and icon are all passed through to the base tool
    /// class.
    /// </summary>
    public class ThreedViewerCustomTool : BaseLiveDesignTools
    {


        private static readonly ILog Logger =
            LogManager.GetLogger(typeof(ThreedViewerCustomTool));

        /// <summary>
        /// Holds the panel most recently shown by ExecuteCore, replaced on each run.
        /// </summary>
        public ThreedViewerCustomPanel currentPanel;

        /// <summary>
        /// Menu path used when the tool is placed outside the default Tools menu; it is also joined
        /// with " &gt; " for the creation log message.
        /// </summary>
        private static readonly string[] LiveDesignConnector3DToolPath = new[] { "Seltezo" };

        private static MenuCategory GetSeltezoToolsMenuCategory(bool isInToolsMenu = false)
        {
            // When the flag is false the tool goes under the custom "Seltezo" menu path; when
            // true it goes to the default Tools menu.
            if (!isInToolsMenu)
            {
                return MenuCategory.CreateCustom(LiveDesignConnector3DToolPath);
            }
            else
            {
                return MenuCategory.Default;
            }
        }
        /// <summary>
        /// The parameterless constructor always uses the custom "Seltezo" category, the same as
        /// passing false to the other constructor.
        /// </summary>
        public ThreedViewerCustomTool() : base("3D viewer [Beta]", LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction, MenuCategory.CreateCustom(new string[] { "Seltezo" }), Resources._3dViz)
        {
        }

        public ThreedViewerCustomView customView;

        /// <summary>
        /// Picks the menu category from the flag and logs where the tool was placed.
        /// </summary>
        public ThreedViewerCustomTool(bool isInToolsMenu)
            : base("3D viewer [Beta]", LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction, GetSeltezoToolsMenuCategory(isInToolsMenu), Resources._3dViz)
        {
            string msg = isInToolsMenu ? "3D viewer [Beta] tool created under Tools menu" : "3D viewer [Beta] tool created under " + string.Join(" > ", LiveDesignConnector3DToolPath) + " tools menu";
            Logger.Info(msg);
        }
        /// <summary>
        /// Always enabled; the license is checked when the tool runs, not when the menu is drawn.
        /// </summary>
        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            return true;
        }

        /// <summary>
        /// Hidden when no document is open, otherwise the base class decides.
        /// </summary>
        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            if (context.Document == null) { return false; }

            return base.IsVisibleCore(context);
        }

        protected override bool GetSupportsPromptingCore()
        {
            return true;
        }

        /// <summary>
        /// Runs the same logic as a plain execution, then returns whatever prompts the base class
        /// supplies.
        /// </summary>
        protected override IEnumerable<object> ExecuteAndPromptCore(AnalysisApplication context)
        {
            this.ExecuteCore(context);

            return base.ExecuteAndPromptCore(context);
        }

        protected override void ExecuteCore(AnalysisApplication context)
        {
            // Returns silently when the license check fails, so no panel is created or shown.
            if (!LiveDesignDataSourceContext.CheckLicense(context, false))
            {
                return;
            }

            NotificationService notifier = context.GetService<NotificationService>();

            //display the custom panel
            if (context.Document != null)
            {
                // Reuses a viewer panel that already exists on the active page, so repeated runs
                // do not stack several viewers on one page.
                if (context.Document.ActivePageReference
                    .Panels.TryGetPanel(
                        out ThreedViewerCustomPanel currentPanel)
                )
                {
                    this.currentPanel = currentPanel;

                }
                else
                {
                    // A new panel is created by the page's panel collection and added to it; its
                    // default constructor gives it a fresh session id.
                    this.currentPanel = context.Document.ActivePageReference.Panels.AddNew<ThreedViewerCustomPanel>();
                }

                this.currentPanel.Visible = true;
            }
            else
            {
                // Reached only when no document is open, which IsVisibleCore normally prevents by
                // hiding the command.
                notifier.AddErrorNotification("3d viewer Error", "No document opened when trying to open the 3d viewer panel", "No document opened when trying to open the 3d viewer panel : contact your Spotfire Administrator");
            }
        }
    }
}
