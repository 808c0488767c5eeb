/*
 * Registers the extension's web-side pieces with the host: the data source type, the web views for
 * its models and panels, preferences, an application event handler, value renderers, tools and
 * panels. Each override calls the base registration first and then adds its own entries. A static
 * constructor attaches an assembly resolver once per AppDomain, before any instance exists. A web
 * subclass of the event handler is declared but adds no behavior.
 */
using System;

using log4net;
using log4net.Config;

using Seltezo.DataSource.LiveDesign;
using Seltezo.DataSource.LiveDesign.Connector;
using Seltezo.DataSource.LiveDesign.Images;
using Seltezo.DataSource.LiveDesign.ThreedViewer;
using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.Tools;

using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using static Spotfire.Dxp.Application.Extension.AddIn;
using Spotfire.Dxp.Application.Tools;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Data.Import;
using Spotfire.Dxp.Web.Forms;

namespace Seltezo.DataSource.LiveDesign.Web
{
    public sealed class LiveDesignDataSourceWebAddIn : LiveDesignAddin
    {
        /// <summary>
        /// The static constructor runs once, before the first use of the type. The resolver is
        /// therefore attached before any Register method here is called.
        /// </summary>
        static LiveDesignDataSourceWebAddIn()
        {
            AppDomain.CurrentDomain.AssemblyResolve += HandleAssemblyResolve;
        }

        public LiveDesignDataSourceWebAddIn()
        {
        }

        protected override void RegisterDataSources(DataSourceRegistrar registrar)
        {
            base.RegisterDataSources(registrar);

            // Registers the data source under its type identifier, gated by the licensed function,
            // so its availability follows that license.
            registrar.Register<LiveDesignDataSource>(LiveDesignDataSourceTypeIdentifier.LiveDesignDataSource, LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction);
        }

        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Each entry maps a model type to the web view built for it. For example, when a
            // PromptControl is needed for a LiveDesignAttachmentDownloadModel, the host uses
            // LiveDesignAttachmentDownloadWebDialog, whose constructor takes that model.
            registrar.Register(typeof(PromptControl), typeof(LiveDesignDataSourceModel), typeof(LiveDesignDataSourceWebDialog));
            registrar.Register(typeof(PromptControl), typeof(LiveDesignAttachmentDownloadModel), typeof(LiveDesignAttachmentDownloadWebDialog));
            registrar.Register(typeof(CustomPanelView), typeof(LiveDesignConnectorCustomPanel), typeof(LiveDesignConnectorCustomView));
            registrar.Register(typeof(CustomPanelView), typeof(ThreedViewerCustomPanel), typeof(ThreedViewerCustomView));
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            registrar.Register<LiveDesignDataSourcePreferences>();
            registrar.Register<AdvancedConfigurationPreferences>();
        }

        protected override void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar)
        {
            base.RegisterApplicationEventHandlers(registrar);
            // The base handler type is registered here, not the web subclass declared below.
            registrar.Register(new LiveDesignDataSourceApplicationEventHandler());
        }

        protected override void RegisterValueRenderers(ValueRendererRegistrar registrar)
        {
            base.RegisterValueRenderers(registrar);
            registrar.Register(
                new MoleculeRendererFactory(
                    MoleculeRendererTypeIdentifiers.MoleculeRenderer,
                    LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction));
            registrar.Register(new LiveDesignColumnImageRendererFactory(LiveDesignColumnImageRendererTypeIdentifiers.LiveDesignColumnImageRenderer, LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction));
        }

        protected override void RegisterTools(ToolRegistrar registrar)
        {
            base.RegisterTools(registrar);
            // Tools registered for AnalysisApplication act on the whole application. The last two
            // are registered for TablePlotCellContext, which ties them to table plot cells.
            registrar.Register<AnalysisApplication>(new LiveDesignInitializeRequiredPropertiesTool());
            registrar.Register<AnalysisApplication>(new LiveDesignDataSourcePreferenceExportTool());
            registrar.Register<AnalysisApplication>(new LiveDesignDataSourceViewExportTool());
            registrar.Register<AnalysisApplication>(new LiveDesignPythonTool());
            registrar.Register<AnalysisApplication>(new LiveDesignDataSourceWebTool());
            registrar.Register<AnalysisApplication>(new LiveDesignConnectorTool());
            registrar.Register<AnalysisApplication>(new ThreedViewerCustomTool());
            registrar.Register<TablePlotCellContext>(new ThreedViewerPickRowCustomTool());
            registrar.Register<TablePlotCellContext>(new LiveDesignAttachmentDownloadTool());
        }

        protected override void RegisterPanels(PanelRegistrar registrar)
        {
            base.RegisterPanels(registrar);
            registrar.Register(new LiveDesignConnectorCustomPanelFactory());
            registrar.Register(new ThreedViewerCustomPanelFactory());
        }
    }

    /// <summary>
    /// Only adds an empty constructor, so it behaves exactly like
    /// LiveDesignDataSourceApplicationEventHandler.
    /// </summary>
    public class LiveDesignDataSourceWebApplicationEventHandler : LiveDesignDataSourceApplicationEventHandler
    {
            public LiveDesignDataSourceWebApplicationEventHandler()
            {
            }
    }
}
