using System;
using Spotfire.Dxp.Application;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Models
{
	/// <summary>
	/// ImportLiveDesignFileModel Class.
	/// Implements the <see cref="Seltezo.DataSource.LiveDesign.Models.BaseLiveDesignDataSourceModel" />
	/// </summary>
	/// <seealso cref="Seltezo.DataSource.LiveDesign.Models.BaseLiveDesignDataSourceModel" />
	public class ImportLiveDesignReportModel : LiveDesignDataSourceModel,	ILiveDesignDataSourceModelForView
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ImportLiveDesignReportModel));

		/// <summary>
		/// Gets or sets the application.
		/// </summary>
		/// <value>The application.</value>
		public AnalysisApplication Application { get; set; }

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportLiveDesignReportModel"/> class.
		/// </summary>
		public ImportLiveDesignReportModel()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportLiveDesignReportModel"/> class.
		/// When there is a session set for the current spotfire session, we take them back
		/// </summary>
		/// <param name="analysisApplication">The analysis application.</param>
		public ImportLiveDesignReportModel(AnalysisApplication analysisApplication) : base(analysisApplication)
		{
			//only if the user have imported before the LiveDesign Report, nothing extra to do now
		}

	/// <summary>
	/// Clones the specified instance and keep the right type.
	/// </summary>
	/// <typeparam name="T">The type of ILiveDesignDataSourceModelForView</typeparam>
	/// <returns>ILiveDesignDataSourceModelForView.</returns>
	public ILiveDesignDataSourceModelForView Clone<T>() where T : ILiveDesignDataSourceModelForView, new()
	{
		// The constructor that takes the application is called by reflection, so T must declare a
		// public constructor with one matching parameter even though the constraint only demands a
		// parameterless one.
		var result = (T)Activator.CreateInstance(typeof(T), this.Application );
		result.Application = this.Application;
		// Session id, API token and the import options are not copied, so the clone authenticates
		// only with login and password.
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

		/// <summary>
		/// Validates this instance.
		/// </summary>
		/// <returns></returns>
		public override bool Validate()
		{
			// Short-circuits: the destination table is checked only after URL, credentials and
			// report id pass, so only the first failure is logged.
			return base.Validate() && ValidateExportDataTable();
		}

		/// <summary>
		/// Validates the export data table.
		/// </summary>
		/// <returns></returns>
		private bool ValidateExportDataTable()
		{
			var result = !string.IsNullOrWhiteSpace(this.DestinationDataTable);
			if (!result)
			{
				Logger.Error("Export data table has empty value");
			}

			return result;
		}
	}
}
