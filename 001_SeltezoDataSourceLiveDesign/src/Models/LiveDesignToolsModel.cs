using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign.Models
{
	/// <summary>
	/// Class LiveDesignToolsModel.
	/// Implements the <see cref="Seltezo.DataSource.LiveDesign.Models.BaseLiveDesignDataSourceModel" />
	/// </summary>
	/// <seealso cref="Seltezo.DataSource.LiveDesign.Models.BaseLiveDesignDataSourceModel" />
	public class LiveDesignToolsModel : BaseLiveDesignDataSourceModel, ILiveDesignDataSourceModelForView
	{
		/// <summary>
		/// Gets or sets the application.
		/// </summary>
		/// <value>The application.</value>
		public AnalysisApplication Application { get; set; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDesignToolsModel"/> class.
        /// </summary>
        public LiveDesignToolsModel()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LiveDesignToolsModel"/> class.
		/// </summary>
		/// <param name="app">The application.</param>
		public LiveDesignToolsModel(AnalysisApplication app)
		{
			// Unlike the data-source model, no import defaults are loaded from the application.
			Application = app;
		}

		/// <summary>
		/// Clones the specified instance and keep the right type.
		/// </summary>
		/// <typeparam name="T">The type of ILiveDesignDataSourceModelForView</typeparam>
		/// <returns>ILiveDesignDataSourceModelForView.</returns>
		public ILiveDesignDataSourceModelForView Clone<T>() where T : ILiveDesignDataSourceModelForView, new()
		{
			// Uses the parameterless constructor, so any defaults the target type sets there are
			// kept, then overwritten by the copied fields.
			var result = new T();
			result.Application = this.Application;
			// Session id and API token are not copied, so a clone relying on them alone fails
			// credential validation.
			result.Login = this.Login;
			result.Password = this.Password;
			result.SavePassword = this.SavePassword;
			result.LiveDesignServerUrl = this.LiveDesignServerUrl;
			result.ReportId = this.ReportId;
			result.ReportName = this.ReportName;
			result.ProjectId = this.ProjectId;
			result.ProjectName = this.ProjectName;
			return result;
		}
		#endregion
	}
}
