using System.Windows.Forms;

using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataSource.LiveDesign
{
	/// <summary>
	/// An add-in. This add-in registers a link data source, making it possible for users 
	/// to create new data connections of the type 'Seltezo.DataSource.LiveDesign'.
	/// </summary>
	public sealed class LiveDesignDataSourceAddin : AddIn
	{
		/// <summary>
		/// Registers a DataSource 'LiveDesignDataSource' with Spotfire.
		/// </summary>
		/// <param name="registrar">The data source registrar.</param>
		protected override void RegisterDataSources(DataSourceRegistrar registrar)
		{
			base.RegisterDataSources(registrar);
			// The type identifier links saved connections to this class, and the licensed function
			// means only users holding that license can create this data source.
			registrar.Register<LiveDesignDataSource>(LiveDesignDataSourceTypeIdentifier.LiveDesignDataSource,LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction);
		}

		/// <summary>
		/// Registers data source dialog views with Spotfire.
		/// </summary>
		/// <param name="registrar">The view registrar.</param>
		protected override void RegisterViews(ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);
			// Ties the prompt model to the dialog, so when the data source asks for input,
			// Spotfire shows this form.
			registrar.Register(typeof(Form), typeof(LiveDesignDataSourcePromptModel), typeof(LiveDesignDataSourceDialog));
		}

		/// <summary>
		/// Registers data source preferences with Spotfire.
		/// </summary>
		/// <param name="registrar">The preferences registrar.</param>
		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			registrar.Register<LiveDesignDataSourcePreferences>();
		}

        /// <summary>
        /// Runs once the analysis services exist; the preferences are read here, before any
        /// connection is opened, so the static values the data source reads are set from the start.
        /// </summary>
        protected override void OnAnalysisServicesRegistered(ServiceProvider serviceProvider)
        {
            base.OnAnalysisServicesRegistered(serviceProvider);

            // get the preference to initialize the statics
            LiveDesignDataSourceContext.GetPreferences(serviceProvider);
        }

        protected override void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar)
        {
            base.RegisterApplicationEventHandlers(registrar);
            // One handler instance is registered and shared for the whole application session.
            registrar.Register(new LiveDesignDataSourceApplicationEventHandler());
        }

        protected override void RegisterTools(ToolRegistrar registrar)
        {
            base.RegisterTools(registrar);
            registrar.Register(new LiveDesignDataSourcePreferenceExportTool());
        }
    }
}
