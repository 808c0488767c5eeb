/*
 * Adds a menu command that makes sure an analysis is open and then shows the sketcher panel on its
 * active page. When no document is open, ExecuteCore reads DefaultDocumentPathOrId from
 * SketcherPreference and tries it first as a library GUID, then as an analysis path. If neither
 * opens anything, it falls back to a new empty analysis. It then reuses the page's existing
 * SketcherCustomPanel or adds one. An error notification is raised only when no document could be
 * obtained at all.
 */
using Seltezo.Sketcher.Panel.Util;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Filters;
using Spotfire.Dxp.Application.Panels;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Preferences;
using System;
using System.Collections.Generic;

namespace Seltezo.Sketcher.Panel
{
    /// <summary>
    /// Custom tool shown in the company menu that opens the Sketcher panel
    /// on the active page, opening the default document first if needed.
    /// </summary>
    public class SketcherCustomTool : CustomTool<AnalysisApplication>
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SketcherCustomTool));



        /// <summary>
        /// Places the tool under a custom menu category named by MenuHelpers.CompanyMenuName, with
        /// the icon bitmap from the resource class.
        /// </summary>
        public SketcherCustomTool()
            : base("Sketcher", null, MenuCategory.CreateCustom(MenuHelpers.CompanyMenuName), Panel.Properties.Resources.SeltezoSketcherIcon)
        {
        }

        /// <summary>
        /// You can pass in a non-default name that identifies the custom tool.
        /// </summary>
        public SketcherCustomTool(string menuName) : base(menuName)
        {
        }

        /// <summary>
        /// Returns true for every context; IsVisibleCore and GetSupportsPromptingCore below do the
        /// same.
        /// </summary>
        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            return true;
        }

        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            return true;
        }

        protected override bool GetSupportsPromptingCore()
        {
            return true;
        }

        protected override IEnumerable<object> ExecuteAndPromptCore(AnalysisApplication context)
        {
            base.ExecuteCore(context);
            return base.ExecuteAndPromptCore(context);
        }

        protected override void ExecuteCore(AnalysisApplication context)
        {
            var notiService = context.GetService<NotificationService>();
            var prefManager = context.GetService<PreferenceManager>();
            var pref = prefManager.GetPreference<SketcherPreference>();

            // Only an application with no open document tries the configured default; an analysis
            // that is already open is kept.
            if (context.Document == null)
            {
                var pathOrId = pref.DefaultDocumentPathOrId;
                // A null, empty or whitespace setting skips the library lookup and goes straight
                // to the new-document fallback below.
                if (!string.IsNullOrWhiteSpace(pathOrId))
                {
                    var libManager = context.GetService<LibraryManager>();
                    // A string that parses as a GUID is looked up by id first. If it parses but no
                    // item has that id, the else branch still retries the same string as an
                    // analysis path.
                    if (Guid.TryParse(pathOrId, out Guid pageGuid)
                        && libManager.TryGetItem(pageGuid, out LibraryItem libItem))
                    {
                        var dos = new DocumentOpenSettings()
                        {
                            AutoConfigure = true,
                            AutoCreateFilters = true,
                        };
                        context.Open(libItem, dos);
                    }
                    else if (libManager.TryGetItem(pathOrId, LibraryItemType.Analysis, out libItem))
                    {
                        var dos = new DocumentOpenSettings()
                        {
                            AutoConfigure = true,
                            AutoCreateFilters = true,
                        };
                        context.Open(libItem, dos);
                    }
                }
            }
            // This check runs again after the open attempts, so a failed lookup or a failed open
            // still ends with a new blank analysis.
            if (context.Document == null) { context.OpenNew(); }

            // Document can still be null here if OpenNew did not produce one, which leads to the
            // notification branch.
            if (context.Document != null)
            {
                // Reusing a panel already on the active page means repeated runs do not add
                // another sketcher panel to that page.
                if (!context.Document.ActivePageReference.Panels.TryGetPanel(out SketcherCustomPanel sketcherCustomPanel))
                {
                    sketcherCustomPanel = context.Document.ActivePageReference.Panels.AddNew<SketcherCustomPanel>();
                }
                if (sketcherCustomPanel != null) { sketcherCustomPanel.Visible = true; }
            }
            else
            {
                // The detail text asks an administrator to check the library item and the
                // preference value.
                notiService.AddErrorNotification("Seltezo Sketcher Error", "No document opened when trying to open the Sketcher panel", "No document opened when trying to open the Sketcher panel : contact your Spotfire Administrator and ask him to check if :\r\n                    - default document is in the library and used\r\n                    - if the default document has been import with another Guid, check that the guid is in the DefaultDocumentPathOrId Sketcher preference property");
            }

        }

    }
}
