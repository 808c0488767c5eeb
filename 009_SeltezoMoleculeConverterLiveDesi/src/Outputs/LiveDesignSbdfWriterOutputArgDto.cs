using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.MoleculeConverter.LiveDesign.Common
{
    /// <summary>
    /// Marked serializable so the settings object can be stored or passed whole; every public
    /// property here becomes part of that serialized form, including the password.
    /// </summary>
    [System.Serializable]
    public class LiveDesignSbdfWriterOutputArgDto : SbdfWriterOutputArgDto, ILiveDesignSbdfWriterOutputArg
    {
        /// <summary>
        /// Defaults set in the constructor apply to every instance, including deserialized ones,
        /// before any stored values are assigned.
        /// </summary>
        public LiveDesignSbdfWriterOutputArgDto()
        {
            // WriterType is a plain string tag, so any code that selects a writer by it must match
            // this exact spelling.
            WriterType = "LiveDesign";
            // FromSdf starts true for every writer of this kind; callers must clear it explicitly
            // if the data does not come from SDF.
            FromSdf = true;
        }

        /// <summary>
        /// The ID of the report that the output will overwrite
        /// </summary>
        public int LiveReportId { get; set; }
        
        /// <summary>
        /// The ID of the project that the report belongs to
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// Is the image for the report regenerated or not?
        /// </summary>
        public  bool GenerateLiveDesignImage { get; set; }

        /// <summary>
        /// LiveDesign server url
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
        /// When the molecule is written into the output the freeform tags are not written into the output
        /// </summary>
        public bool ExcludeFreeformTags { get; set; }

        /// <summary>
        /// IF true, the reader will return all the rows of the table identified by LiveReportID
        /// Else, the reader will return all the rows matching the current session's filters' results
        /// </summary>
        public bool ExportAllRows { get; set; }
        
        /// <summary>
        /// IF true, the reader will return all the columns of the table identified by LiveReportID
        /// Else, the reader will return only the columns matching the current session's pageLayout
        /// </summary>
        public bool ExportAllColumns { get; set; }

        /// <summary>
        /// IF true, the R-group SMILES of the report are repaired before they are written
        /// </summary>
        public bool SanitizeRGroupSmiles { get; set; }
    }
}
