/*
 * Adds a menu command under the custom Seltezo category, tied to the connector's licensed
 * function. It shows only while a document is open. It acts only after a licence check that
 * notifies any failure.
 */
using Seltezo.DataSource.LiveDesign.Connector;
using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign.Tools
{
    /// <summary>
    /// Menu tool that shows the LiveDesign Connector panel on the active page, adding it when the
    /// page has none.
    /// </summary>
    public class LiveDesignConnectorTool : BaseLiveDesignTools
    {
        public LiveDesignConnectorTool()
            : base("LiveDesign Connector", LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction, MenuCategory.CreateCustom("Seltezo"))
        {
        }

        /// <summary>
        /// The document is checked first, so the base visibility rule never runs without one.
        /// </summary>
        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            return context.Document != null && base.IsVisibleCore(context);
        }

        protected override void ExecuteCore(AnalysisApplication context)
        {
            if (!LiveDesignDataSourceContext.CheckLicense(context, true))
            {
                return;
            }

            var panels = context.Document.ActivePageReference.Panels;
            // Only the active page is searched, so other pages keep their own panel or none.
            if (!panels.TryGetPanel(out LiveDesignConnectorCustomPanel panel))
            {
                panel = panels.AddNew<LiveDesignConnectorCustomPanel>();
            }
            panel.Visible = true;
        }
    }
}
