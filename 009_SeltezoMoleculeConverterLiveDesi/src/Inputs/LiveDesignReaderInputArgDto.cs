using System.Collections.Generic;
using Seltezo.MoleculeConverter.Common.Inputs;

namespace Seltezo.MoleculeConverter.LiveDesign.Common
{
    /// <summary>
    /// Serializable like the writer settings; the password travels with the object wherever it is
    /// serialized.
    /// </summary>
    [System.Serializable]
    public class  LiveDesignReaderInputArgDto : SdfReaderInputArgDto, ILiveDesignReaderInputArg
    {
        /// <summary>
        /// Sets the reader tag and an empty escape list so callers can add characters without first
        /// checking for null.
        /// </summary>
        public LiveDesignReaderInputArgDto()
        {
            // ReaderType is matched as a plain string, so this spelling must stay in step with
            // whatever dispatches on it.
            ReaderType = "LiveDesign";
            // A fresh list per instance, so escape characters added to one reader never leak into
            // another.
            ExtraCharactersToEscape = new List<char>();
        }

        /// <summary>
        /// the id of the table
        /// </summary>
        public  int LiveReportId { get; set; }

        /// <summary>
        /// Url of LiveDesignInstance
        /// </summary>
        public  string LiveDesignServerUrl { get; set; }

        /// <summary>
        /// Id of the LiveDesign session
        /// </summary>
        public string LiveDesignSessionId { get; set; }
        
        /// <summary>
        /// Either use (SessionId) OR (login/password)
        /// </summary>
        public string LiveDesignLogin { get; set; }
        
        /// <summary>
        /// Either use (SessionId) OR (login/password)
        /// </summary>
        public string LiveDesignPassword { get; set; }

        /// <summary>
        /// API token, used instead of the session id and login/password when set
        /// </summary>
        public string LiveDesignApiToken { get; set; }
        
        /// <summary>
        /// Define the timeout (in seconds)
        /// If for some reason the query from the converter reach the timeout, the converter will resend the query 
        /// using ExportAllRows parameter to true 
        /// to ensure that he gets the report as expected.
        /// </summary>
        public int ExportTimeOut { get; set; }
        
        /// <summary>
        /// IF true, the reader will return all the rows of the table identified by LiveReportID.
        /// Else, the reader will return all the rows matching the current session's filters results.
        /// </summary>
        public bool ExportAllRows { get; set; }
        
        /// <summary>
        /// IF true, the reader will return all the columns of the table identified by LiveReportID.
        /// Else, the reader will return only the columns matching the current session's pageLayout
        /// </summary>
        public bool ExportAllColumns { get; set; }
    }
}
