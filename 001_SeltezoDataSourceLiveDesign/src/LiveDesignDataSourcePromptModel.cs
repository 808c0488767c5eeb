/*
 * Carries the connection, report and import options for one LiveDesign import. The parameterless
 * constructor takes its defaults from LiveDesignDataSourceContext; the other takes explicit
 * values. Validate checks server URL, report id and credentials in that order with short-circuit
 * &&, so only the first failing check is logged. GetSecuredClone copies the model without
 * credentials, and ToString masks the password and session.
 */
namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// The Model for the Prompting 
    /// </summary>
    public class LiveDesignDataSourcePromptModel
    {
        #region Constructor

        /// <summary>
        /// Creates a new <see cref="LiveDesignDataSourcePromptModel"/>.
        /// </summary>
        public LiveDesignDataSourcePromptModel()
        {
            DestinationDataTable = LiveDesignDataSourceContext.DefaultDestinationTable;
            // The options may be null; each flag then falls back to false, except
            // GenerateLiveReportImage, which falls back to true.
            var imageOptions = LiveDesignDataSourceContext.GetDefaultImageImportOptions();

            GenerateMolFile = imageOptions?.ImportMolFile ?? false;
            GeneratePNG = imageOptions?.ImportPNG ?? false;
            GenerateSmiles = imageOptions?.ImportSmiles ?? false;
            GenerateInChi = imageOptions?.ImportInChi ?? false;
            GenerateLiveReportImage = imageOptions?.ImportLiveReportImage ?? true;
        }

        /// <summary>
        /// Creates a new <see cref="LiveDesignDataSourcePromptModel"/>.
        /// </summary>
        public LiveDesignDataSourcePromptModel(string liveDesignServerUrl, string reportId,
            string destinationDataTable = "",
            string ldLogin = "",
            string ldPassword = "",
            string ldSession = "",
            bool generateMolFile= false,
            bool generatePNG = false,
            bool generateSmiles = false,
            bool generateInChi = false,
            bool generateLiveReportImage = true
            )
        {
            LiveDesignServerUrl = liveDesignServerUrl;
            ReportId = reportId;
            // A null, empty or whitespace-only argument, such as "  ", is replaced by
            // DefaultDestinationTable, so blank values are not kept.
            DestinationDataTable = !string.IsNullOrWhiteSpace(destinationDataTable) ? destinationDataTable : LiveDesignDataSourceContext.DefaultDestinationTable;
            Login = ldLogin;
            Password = ldPassword;
            JSessionId = ldSession;

            GenerateMolFile = generateMolFile;
            GeneratePNG = generatePNG;
            GenerateSmiles = generateSmiles;
            GenerateInChi = generateInChi;
            GenerateLiveReportImage = generateLiveReportImage;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets the LiveDesign login.
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Gets or sets the LiveDesign password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the LiveDesign Session.
        /// </summary>
        public string JSessionId { get; set; }

        /// <summary>
        /// Gets or sets the URL of the LiveDesign Server.
        /// </summary>
        public string LiveDesignServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the LiveDesign report id.
        /// </summary>
        public string ReportId { get; set; }

        public string DestinationDataTable { get; set; }

        public bool GenerateMolFile { get; set; }
        public bool GeneratePNG { get; set; }
        public bool GenerateSmiles { get; set; }
        public bool GenerateInChi { get; set; }
        public bool GenerateLiveReportImage { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Validates this prompt model.
        /// </summary>
        /// <returns></returns>
        public virtual bool Validate()
            => ValidateLiveDesignServerUrl()
               && ValidateReportId()
               && ValidateLiveDesignLoginInfos();

        /// <summary>
        /// Runs only if the server URL check passed; null, empty and whitespace-only ids all fail.
        /// </summary>
        private bool ValidateReportId()
        {
            var reportIdIsValid = !string.IsNullOrWhiteSpace(ReportId);
            if (!reportIdIsValid)
            {
                Logger.Error("Report Id is empty");
            }

            return reportIdIsValid;
        }

        /// <summary>
        /// The first check in Validate; when it fails, the report id and credentials are not
        /// checked or logged.
        /// </summary>
        private bool ValidateLiveDesignServerUrl()
        {
            var ldServerUrlIsValid = !string.IsNullOrWhiteSpace(LiveDesignServerUrl);
            if (!ldServerUrlIsValid)
            {
                Logger.Error("LiveDesign Server has empty value");
            }
            return ldServerUrlIsValid;
        }

        private bool ValidateLiveDesignLoginInfos()
        {
            // Passes with both a non-blank login and a non-blank password, or with a non-blank
            // session id alone. For example, Login "a", Password "" and JSessionId "x" passes
            // through the session.
            var ldLoginInfosAreValid =
                (!string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(Login)) ||
                (!string.IsNullOrWhiteSpace(JSessionId));

            if (!ldLoginInfosAreValid)
            {
                var message = "Authentication are empty : ";
                // This branch is reached only when the session is blank and the login or password
                // is blank, so both notes are always appended to the message.
                if (string.IsNullOrWhiteSpace(Password) || string.IsNullOrWhiteSpace(Login))
                {
                    message += " Login/Password empty. ";
                }

                if (string.IsNullOrWhiteSpace(JSessionId))
                {
                    message += " No Session Id.";
                }
                Logger.Error(message);
            }
            return ldLoginInfosAreValid;
        }

        public LiveDesignDataSourcePromptModel GetSecuredClone()
        {
            // The login, password and session become empty strings. The generate flags take the
            // constructor defaults (false, false, false, false, true), not this model's values.
            // Destination passes the blank check again unchanged.
            return new LiveDesignDataSourcePromptModel(LiveDesignServerUrl, ReportId, DestinationDataTable, "", "", "");
        }

        /// <summary>
        /// Returns a string that represents the current model
        /// </summary>
        /// <returns></returns>
        public override string ToString() => "LiveDesignServerUrl : " + LiveDesignServerUrl +
                                             " \nLiveDesignReportId : " + ReportId +
                                             " \nLiveDesignLogin : " + Login +
                                             " \nLiveDesignPassword : ***" +
                                             " \nLiveDesignSession : ***" +
                                             " \nDestinationDataTable : " + DestinationDataTable +
                                             " \n" + $"GenerateMolFile : {GenerateMolFile}" +
                                             " \n" + $"GeneratePNG : {GeneratePNG}" +
                                             " \n" + $"GenerateSmiles : {GenerateSmiles}" +
                                             " \n" + $"GenerateInChi : {GenerateInChi}" +
                                             " \n" + $"GenerateLiveReportImage : {GenerateLiveReportImage}"
        ;

        #endregion Methods

        #region Fields

        /// <summary>
        /// Shared by all instances; receives the validation error messages.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LiveDesignDataSourcePromptModel));

        #endregion Fields
    }
}
