/*
 * Prompt model describing one LiveDesign import: server, LiveReport id, credentials and session,
 * the destination table and five chemical format flags. Each constructor starts from the context's
 * default destination table; the application-based one also reads the default image-import
 * options. GetSecuredClone drops the credentials, and ToString reports only whether a password or
 * session is present. Validation combines the base rules with a LiveReport id check.
 */
using Seltezo.DataSource.LiveDesign.Assistant;
using log4net;
using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign
{
    public class LiveDesignDataSourceModel : BaseLiveDesignDataSourceModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourceModel));

        /// <summary>
        /// The context default becomes the destination table, so a model deserialized from JSON
        /// without that field keeps it.
        /// </summary>
        public LiveDesignDataSourceModel() : base() {
            DestinationDataTable = LiveDesignDataSourceContext.DefaultDestinationTable;
        }

        public LiveDesignDataSourceModel(AnalysisApplication app):this()
        {
            // With no options the four format flags fall back to false and the LiveReport image
            // flag to true.
            ImageImportOptions options = LiveDesignDataSourceContext.GetDefaultImageImportOptions(app);
            GenerateMolFile = options?.ImportMolFile ?? default;
            GeneratePNG = options?.ImportPNG ?? default;
            GenerateSmiles = options?.ImportSmiles ?? default;
            GenerateInChi = options?.ImportInChi ?? default;
            GenerateLiveReportImage = options?.ImportLiveReportImage ?? true; 
        }

        public LiveDesignDataSourceModel(string liveDesignServerUrl, string reportId, string destinationDataTable="", string ldLogin="", string ldPassword="", string ldSession="", bool generateMolFile=false, bool generatePNG=false, bool generateSmiles=false, bool generateInChi=false, bool generateLiveReportImage=true) : base()
        {
            LiveDesignServerUrl = liveDesignServerUrl;
            ReportId = reportId;
            // A blank destination table, including the default empty string, falls back to the
            // context default.
            DestinationDataTable = !string.IsNullOrWhiteSpace(destinationDataTable)?destinationDataTable:LiveDesignDataSourceContext.DefaultDestinationTable;
            Login = ldLogin;
            Password = ldPassword;
            JSessionId = ldSession;
            GenerateMolFile = generateMolFile;
            GeneratePNG = generatePNG;
            GenerateSmiles = generateSmiles;
            GenerateInChi = generateInChi;
            GenerateLiveReportImage = generateLiveReportImage;
        }

        public string DestinationDataTable { get; set; }

	    /// <summary>
	    /// Each format flag is tagged with the format name used by ChemicalImportFormat.
	    /// </summary>
	    [ChemicalImportFormat("MolFile")]
        public bool GenerateMolFile { get; set; }
	    [ChemicalImportFormat("PNG")]
        public bool GeneratePNG { get; set; }
		[ChemicalImportFormat("Smiles")]
        public bool GenerateSmiles { get; set; }
		[ChemicalImportFormat("InChi")]
        public bool GenerateInChi { get; set; }
		[ChemicalImportFormat("LiveReportImage")]
        public bool GenerateLiveReportImage { get; set; }

       
        /// <summary>
        /// Return a clone with Password and JsessionId removed
        /// </summary>
        /// <returns></returns>
        public LiveDesignDataSourceModel GetSecuredClone()
        {
            // Password, login and session are blanked, and the format flags are reset to their
            // defaults (all false, LiveReport image true) rather than copied.
            return new LiveDesignDataSourceModel(this.LiveDesignServerUrl, this.ReportId, this.DestinationDataTable, "", "", "", false,false,false,false,true);
        }

        public override string ToString()
        {
            string modelToString = "LiveDesignServerUrl : " + this.LiveDesignServerUrl + " \n" +
            "LiveDesignReportId : " + this.ReportId + " \n" +
            "LiveDesignLogin : " + this.Login + " \n" +
            "LiveDesignPassword : *** # " + (string.IsNullOrEmpty(this.Password)?"No Password":"With Password")+ "\n"+
            "LiveDesignSession : *** # " + (string.IsNullOrEmpty(this.JSessionId) ? "No SessionId" : "With SessionId") + " \n" +
            "DestinationDataTable : " + this.DestinationDataTable + " \n" +
            $"GenerateMolFile : {this.GenerateMolFile} \n" +
            $"GeneratePNG : {this.GeneratePNG} \n" +
            $"GenerateSmiles : {this.GenerateSmiles} \n" +
            $"GenerateInChi : {this.GenerateInChi} \n" +
            $"GenerateLiveReportImage : {this.GenerateLiveReportImage}";

            return modelToString;
        }

        public override bool Validate()
        {
            // Base rules are checked first, so the report id check runs only when they pass.
            return base.Validate() && ValidateReportId();
        }

        
    }

   
}
