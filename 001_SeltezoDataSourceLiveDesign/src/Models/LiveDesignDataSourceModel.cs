using Spotfire.Dxp.Application;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Models
{
    /// <summary>
    /// Class LiveDesignFileModel.
    /// Implements the <see cref="Seltezo.DataSource.LiveDesign.Models.BaseLiveDesignDataSourceModel" />
    /// </summary>
    /// <seealso cref="Seltezo.DataSource.LiveDesign.Models.BaseLiveDesignDataSourceModel" />
    public class LiveDesignDataSourceModel : BaseLiveDesignDataSourceModel
	{
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourceModel));

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether this instance is debug mode.
		/// </summary>
		/// <value><c>true</c> if this instance is debug mode; otherwise, <c>false</c>.</value>
		public bool IsDebugMode { get; set; }

		/// <summary>
		/// Gets or sets the destination data table.
		/// </summary>
		public string DestinationDataTable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [generate mol file], if the LiveDesign server supports it (i.e. IPC)
		/// </summary>
		/// <value><c>true</c> if [generate mol file]; otherwise, <c>false</c>.</value>
		[ChemicalImportFormat("MolFile")]
		public bool GenerateMolFile { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [generate PNG], if the LiveDesign server supports it (i.e. IPC)
		/// </summary>
		/// <value><c>true</c> if [generate PNG]; otherwise, <c>false</c>.</value>
		[ChemicalImportFormat("PNG")]
		public bool GeneratePNG { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [generate smiles].
		/// Default is true. Smiles is usefull to generate the Png image of a molecule with the R package Rcdk
		/// </summary>
		/// <value><c>true</c> if [generate smiles]; otherwise, <c>false</c>.</value>
		[ChemicalImportFormat("Smiles")]
		public bool GenerateSmiles { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [generate in chi], if the LiveDesign server supports it (i.e. IPC)
		/// </summary>
		/// <value><c>true</c> if [generate in chi]; otherwise, <c>false</c>.</value>
		[ChemicalImportFormat("InChi")]
		public bool GenerateInChi { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [generate live report image], if the LiveDesign server supports it (i.e. IPC)
		/// </summary>
		/// <value><c>true</c> if [generate live report image]; otherwise, <c>false</c>.</value>
		[ChemicalImportFormat("LiveReportImage")]
		public bool GenerateLiveReportImage { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [convert freeform to tags].
		/// </summary>
		/// <value><c>true</c> if [convert freeform to tags]; otherwise, <c>false</c>.</value>
		public bool ConvertFreeformToTags { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [export all columns].
		/// </summary>
		/// <value><c>true</c> if [export all columns]; otherwise, <c>false</c>.</value>
		public bool ExportAllColumns { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [export all rows].
		/// </summary>
		/// <value><c>true</c> if [export all rows]; otherwise, <c>false</c>.</value>
		public bool ExportAllRows { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to create a table plot.
		/// </summary>
		/// <value><c>true</c> if [create table plot]; otherwise, <c>false</c>.</value>
		public bool CreateTablePlot { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDesignDataSourceModel"/> class.
        /// </summary>
        public LiveDesignDataSourceModel()
		{
			// The parameterless path reads defaults from the shared context, and the
			// application-based constructor then overwrites the import flags.
			this.DestinationDataTable = LiveDesignDataSourceContext.DefaultDestinationTable;
			this.GenerateMolFile = LiveDesignDataSourceContext.GenerateMolFile;
			this.GeneratePNG = LiveDesignDataSourceContext.GeneratePNG;
			this.GenerateSmiles = LiveDesignDataSourceContext.GenerateSmiles;
			this.GenerateInChi = LiveDesignDataSourceContext.GenerateInChi;
			this.GenerateLiveReportImage = LiveDesignDataSourceContext.GenerateLiveReportImage;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LiveDesignDataSourceModel"/> class.
		/// </summary>
		/// <param name="app">The analysis application.</param>
		public LiveDesignDataSourceModel(AnalysisApplication app) : this()
		{
			var imageIOptions = LiveDesignDataSourceContext.GetDefaultImageImportOptions(app);
			// When no default image options can be obtained, every import flag becomes false
			// rather than keeping the context defaults.
			this.GenerateMolFile = imageIOptions?.ImportMolFile ?? false;
			this.GeneratePNG = imageIOptions?.ImportPNG ?? false;
			this.GenerateSmiles = imageIOptions?.ImportSmiles ?? false;
			this.GenerateInChi = imageIOptions?.ImportInChi ?? false;
			this.GenerateLiveReportImage = imageIOptions?.ImportLiveReportImage ?? false;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="LiveDesignDataSourceModel"/> class.
		/// </summary>
		/// <param name="liveDesignServerUrl">The live design server URL.</param>
		/// <param name="reportId">The report identifier.</param>
		/// <param name="destinationDataTable">The destination data table in Spotfire.</param>
		/// <param name="ldLogin">The live design login.</param>
		/// <param name="ldPassword">The live design password.</param>
		/// <param name="ldSession">The live design session jession Id.</param>
		/// <param name="ldApiToken">The live design api token.</param>
		/// <param name="generateMolFile">if set to <c>true</c> [generate mol file].</param>
		/// <param name="generatePNG">if set to <c>true</c> [generate PNG].</param>
        /// <param name="generateSmiles">if set to <c>true</c> [generate smiles].</param>
        /// <param name="generateInChi">if set to <c>true</c> [generate in chi].</param>
        /// <param name="generateLiveReportImage">if set to <c>true</c> [generate live report image].</param>
        /// <param name="convertFreeformToTags">if set to <c>true</c> [convert free from to tags].</param>
        /// <param name="exportAllColumns">if exports all columns.</param>
        /// <param name="exportAllRows">if exports all rows.</param>
        /// <param name="createTablePlot">True if create tableplot.</param>
        /// <param name="isDebugMode">if set to <c>true</c> [debug mode].</param>
        public LiveDesignDataSourceModel(string liveDesignServerUrl, string reportId, string destinationDataTable = "", string ldLogin ="",
		    string ldPassword = "", string ldSession ="", string ldApiToken = "", bool generateMolFile = false, bool generatePNG = false, bool generateSmiles = false,
		    bool generateInChi = false, bool generateLiveReportImage = true, bool convertFreeformToTags = false, bool exportAllColumns = false, bool exportAllRows = false,
		    bool createTablePlot = true, bool isDebugMode = false)
		{
		    this.LiveDesignServerUrl = liveDesignServerUrl;
            this.ReportId = reportId;

			// An empty or whitespace destination falls back to the context default table name.
			this.DestinationDataTable = !string.IsNullOrWhiteSpace(destinationDataTable) ? destinationDataTable : LiveDesignDataSourceContext.DefaultDestinationTable;

		    this.Login = ldLogin;
		    this.Password = ldPassword;
		    this.JSessionId = ldSession;
			this.ApiToken = ldApiToken;


			this.GenerateMolFile = generateMolFile;
            this.GeneratePNG = generatePNG;
            this.GenerateSmiles = generateSmiles;
            this.GenerateInChi = generateInChi;
            this.GenerateLiveReportImage = generateLiveReportImage;
            this.ConvertFreeformToTags = convertFreeformToTags;
            this.ExportAllColumns = exportAllColumns;
            this.ExportAllRows = exportAllRows;
            this.CreateTablePlot = createTablePlot;
            this.IsDebugMode = isDebugMode;
		}

        #endregion

		#region ILiveDesignModel members

		/// <summary>
		/// Gets the a clone of the current model that does not contain any sensitive data
		/// Can be used in diagnostic logs.
		/// </summary>
		/// <returns></returns>
		public LiveDesignDataSourceModel GetSecuredClone()
		{
			// Credentials, session id and API token are left out so the clone can appear in
			// diagnostic logs; the import flags are reset rather than copied.
			return new LiveDesignDataSourceModel(this.LiveDesignServerUrl, this.ReportId, this.DestinationDataTable)
			{
				GenerateInChi = false,
				GenerateMolFile = false,
				GeneratePNG = false,
				GenerateSmiles = false,
				GenerateLiveReportImage = true
			};
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			// Only the presence of the password and session id is logged, never their values; the
			// API token is not logged at all.
			var ldPassword = string.IsNullOrEmpty(Password) ? "No Password" : "With Password";
			var sessionId = string.IsNullOrEmpty(JSessionId) ? "No SessionId" : "With SessionId";

			return
				string.Format(
					"LiveDesignServerUrl : {0} \nLiveDesignReportId : {1} \nLiveDesignLogin : {2} \nLiveDesignPassword : *** # {3}\nLiveDesignSession : *** # {4} \nDestinationDataTable : {5} \nGenerateMolFile : {6} \nGeneratePNG : {7} \nGenerateSmiles : {8} \nGenerateInChi : {9} \nGenerateLiveReportImage : {10}\nConvertFreeformToTags : {11}\nExportAllColumns : {12}\nExportAllRows : {13}\nCreateTablePlot : {14}\nIsDebugMode : {15}",
					LiveDesignServerUrl, ReportId, Login, ldPassword, sessionId, DestinationDataTable, GenerateMolFile,
					GeneratePNG, GenerateSmiles, GenerateInChi, GenerateLiveReportImage, ConvertFreeformToTags, ExportAllColumns, ExportAllRows, CreateTablePlot, IsDebugMode);
		}

		/// <summary>
		/// Validates this instance.
		/// </summary>
		/// <returns></returns>
		public override bool Validate()
		{
			// Base URL and credential checks run first, then the report id check.
			return base.Validate() && ValidateReportId();
		}

		#endregion
	}
}
