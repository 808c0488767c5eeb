/*
 * Plugs the LiveDesign data source into Spotfire's add-in lifecycle by overriding each
 * registration hook of the LiveDesignAddin base class. Every override calls its base
 * implementation first, then adds this add-in's panels, data source, views, preferences,
 * application event handler, value renderers and tools. A static constructor attaches the base
 * class's assembly resolver to the current AppDomain. The analysis-services hook forces the
 * preferences to load early.
 */
using System;
using Seltezo.DataSource.LiveDesign.Connector;
using Seltezo.DataSource.LiveDesign.Images;
using Seltezo.DataSource.LiveDesign.ThreedViewer;
using Seltezo.DataSource.LiveDesign.Diagnostics;
using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;

using System.Windows.Forms;
using Seltezo.DataSource.LiveDesign.Tools;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Tools;

namespace Seltezo.DataSource.LiveDesign
{
	/// <summary>
	/// Custom add-in.
	/// </summary>
	public sealed class LiveDesignDataSourceAddin : LiveDesignAddin
	{
        /// <summary>
        /// A static constructor runs at most once per AppDomain, before the type is first
        /// instantiated or any static member is used, so the resolver is attached only once and
        /// before any add-in instance exists.
        /// </summary>
        static LiveDesignDataSourceAddin()
        {
			AppDomain.CurrentDomain.AssemblyResolve += LiveDesignAddin.HandleAssemblyResolve;
        }
       
        protected override void RegisterPanels(PanelRegistrar registrar)
        {
            base.RegisterPanels(registrar);

            registrar.Register(new LiveDesignConnectorCustomPanelFactory());
            registrar.Register(new ThreedViewerCustomPanelFactory());
        }

        protected override void RegisterDataSources(DataSourceRegistrar registrar)
        {
			// Allow Spotfire to find our container and save it during session save/load.
			base.RegisterDataSources(registrar);

            // The data source is gated by the same licensed function that both value renderers
            // receive in RegisterValueRenderers.
            registrar.Register<LiveDesignDataSource>(LiveDesignDataSourceTypeIdentifier.LiveDesignDataSource, LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction);
        }

        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);

            // Each call pairs a view kind, a model type and the view type used for it. Form
            // entries bind models to dialogs or forms, while CustomPanelView entries bind the
            // connector and ThreedViewer panel models to their custom views.
            registrar.Register(typeof(Form), typeof(LiveDesignDataSourceModel), typeof(LiveDesignDataSourceDialog));
            registrar.Register(typeof(Form), typeof(LiveDesignConnectorDiagnosticToolModel), typeof(LiveDesignDiagnosticsForm));
            registrar.Register(typeof(CustomPanelView), typeof(LiveDesignConnectorCustomPanel), typeof(LiveDesignConnectorCustomView));
            registrar.Register(typeof(CustomPanelView), typeof(ThreedViewerCustomPanel), typeof(ThreedViewerCustomView));
            registrar.Register(typeof(Form), typeof(LiveDesignAttachmentDownloadModel), typeof(LiveDesignAttachmentDownloadDialog));
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);

            registrar.Register<LiveDesignDataSourcePreferences>();
            registrar.Register<LiveDesignDiagnosticPreferences>();
            registrar.Register<AdvancedConfigurationPreferences>();
        }

		protected override void OnAnalysisServicesRegistered(ServiceProvider serviceProvider)
        {
			base.OnAnalysisServicesRegistered(serviceProvider);
			// Eagerly initialize the preferences. We don't actually need the result at this time.
			var _ = LiveDesignDataSourceContext.GetPreferences(serviceProvider);
        }

        protected override void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar)
        {
            base.RegisterApplicationEventHandlers(registrar);

            registrar.Register(new LiveDesignDataSourceApplicationEventHandler());
        }

        protected override void RegisterValueRenderers(ValueRendererRegistrar registrar)
        {
            base.RegisterValueRenderers(registrar);

            registrar.Register(new MoleculeRendererFactory(MoleculeRendererTypeIdentifiers.MoleculeRenderer, LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction));
            registrar.Register(new LiveDesignColumnImageRendererFactory(LiveDesignColumnImageRendererTypeIdentifiers.LiveDesignColumnImageRenderer, LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction));
        }

        protected override void RegisterTools(ToolRegistrar registrar)
        {
            base.RegisterTools(registrar);

            // The type argument selects the context a tool is offered in. These four are
            // registered against AnalysisApplication, while the last two act on a
            // TablePlotCellContext.
            registrar.Register<AnalysisApplication>(new LiveDesignDataSourcePreferenceExportTool());
            registrar.Register<AnalysisApplication>(new LiveDesignConnectorDiagnosticTool());
			registrar.Register<AnalysisApplication>(new LiveDesignConnectorTool());
			registrar.Register<AnalysisApplication>(new ThreedViewerCustomTool());
            registrar.Register<TablePlotCellContext>(new ThreedViewerPickRowCustomTool());
            registrar.Register<TablePlotCellContext>(new LiveDesignAttachmentDownloadTool());
        }
    }
}
