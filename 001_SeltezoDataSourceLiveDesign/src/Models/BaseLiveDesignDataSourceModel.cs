/*
 * Holds the LiveDesign server address, the credentials (login and password, session id or API
 * token) and the linked report and project, and checks them before use. Validate runs the URL
 * check first and then the login check; because of the short circuit, only the first failing check
 * logs an error. Subclasses may override either virtual check, and ValidateReportId is left for
 * them to add.
 */
using System.Xml.Serialization;
using Seltezo.DataSource.LiveDesign.DataTables;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Models
{
    /// <summary>
    /// Base class for all LiveDesignFile model used in the context of SBDF files
    /// extracted from LiveDesign server
    /// </summary> 
    public abstract class BaseLiveDesignDataSourceModel : IBaseLiveDesignDataSourceModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BaseLiveDesignDataSourceModel));

        public string Login { get; set; }
        public string Password { get; set; }
        public bool SavePassword { get; set; }
        public string JSessionId { get; set; }
        public string ApiToken { get; set; }

        public string LiveDesignServerUrl { get; set; }

        [LinkedLiveDesignDataTableProperty("LiveReportId")]
        public string ReportId { get; set; }

        [LinkedLiveDesignDataTableProperty("LiveReportName")]
        public string ReportName { get; set; }

        [LinkedLiveDesignDataTableProperty("ProjectId")]
        public string ProjectId { get; set; }

        [LinkedLiveDesignDataTableProperty("ProjectName")]
        public string ProjectName { get; set; }

        /// <summary>
        /// Validates the report identifier.
        /// </summary>
        /// <returns></returns>
        public bool ValidateReportId()
        {
            // A value made only of spaces, such as "  ", counts as empty and fails.
            var result = !string.IsNullOrWhiteSpace(ReportId);
            if (!result)
            {
                Logger.Error("Report Id is empty");
            }

            return result;
        }

        public virtual bool Validate()
        {
            // If the URL is blank, the login check never runs, so nothing is logged about missing
            // credentials.
            return ValidateLiveDesignServerUrl() &&
                ValidateLiveDesignLoginInfos();
        }

        /// <summary>
        /// Validates the live design server URL.
        /// </summary>
        /// <returns></returns>
        protected virtual bool ValidateLiveDesignServerUrl()
        {
            var result = !string.IsNullOrWhiteSpace(LiveDesignServerUrl);
            if (!result)
            {
                Logger.Error("LiveDesign Server has empty value");
            }

            return result;
        }

        /// <summary>
        /// Validates the live design login infos. Get it from model.
        /// </summary>
        /// <returns></returns>
        protected virtual bool ValidateLiveDesignLoginInfos()
        {
            // Any one way of signing in is enough. For example, Login "a" with a blank Password
            // and ApiToken "t" passes. Login "a" with a blank Password and nothing else fails.
            var result =
                (!string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(Login)) ||
                    !string.IsNullOrWhiteSpace(JSessionId) || !string.IsNullOrWhiteSpace(ApiToken);

             if (!result)
             {
                 // When result is false, all three conditions below are true, so the message
                 // always lists all three missing kinds.
                 var message = "Authentication are empty : ";
                 if (string.IsNullOrWhiteSpace(Password) || string.IsNullOrWhiteSpace(Login))
                 {
                     message += " Login/Password empty. ";
                 }
                 if (string.IsNullOrWhiteSpace(JSessionId))
                 {
                     message += " No Session Id.";
                 }
                 if (string.IsNullOrWhiteSpace(ApiToken))
                 {
                     message += " No API Token.";
                 }

                 Logger.Error(message);
            }

            return result;
        }
    }
}
