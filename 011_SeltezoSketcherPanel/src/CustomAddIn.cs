/*
 * Registers the sketcher extension with Spotfire: the panel type with its factory, the view that
 * renders that panel, a tool on the analysis application, and the sketcher preference. Each
 * override calls the base implementation before adding its own registration.
 */
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.Sketcher.Panel
{
    public sealed class CustomAddIn : AddIn
    {
        private static ILog Logger = LogManager.GetLogger(typeof(CustomAddIn));

        protected override void RegisterPanels(PanelRegistrar registrar)
        {
            base.RegisterPanels(registrar);
            registrar.Register<SketcherCustomPanel>(new SketcherCustomPanelFactory());
        }

        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Ties the view type to the panel model, so a SketcherCustomPanelView is built for
            // each SketcherCustomPanel.
            registrar.Register(typeof(CustomPanelView), typeof(SketcherCustomPanel), typeof(SketcherCustomPanelView));
        }

        protected override void RegisterTools(ToolRegistrar registrar)
        {
            base.RegisterTools(registrar);
            registrar.Register<AnalysisApplication>(new SketcherCustomTool());
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            registrar.Register<SketcherPreference>();
        }
    }
}
