/*
 * Holds the arguments of the LiveDesign SBDF writer. The constructor sets WriterType to
 * "LiveDesign", the connection fields to empty strings and the version to "0.0". TryValidate
 * accepts the object only with that writer type and a non-blank SbdfFilePath.
 */
using System;

namespace Seltezo.MoleculeConverter.Outputs
{
    public class LiveDesignSbdfWriterOutputArg : SbdfWriterOutputArg
        , Common.Outputs.ILiveDesignSbdfWriterOutputArg
    {
        public LiveDesignSbdfWriterOutputArg()
        {
            WriterType = "LiveDesign";
            LiveDesignServerUrl = string.Empty;
            LiveDesignVersion = "0.0";
            LiveDesignSessionId = string.Empty;
            LiveDesignLogin = string.Empty;
            LiveDesignPassword = string.Empty;
        }
        public bool GenerateLiveDesignImage { get; set; }

		public string LiveDesignServerUrl { get; set; }

		public string LiveDesignVersion { get; set; }

		public string LiveDesignSessionId { get; set; }

		public string LiveDesignLogin { get; set; }

		public string LiveDesignPassword { get; set; }

        /// <summary>
        /// Both checks run every time; when both fail, ex holds the later missing-path error.
        /// </summary>
        public override bool TryValidate(out Exception ex)
        {
            ex = null;
            if (WriterType != "LiveDesign")
            {
                ex = new WrongWriterTypeException("SBDFForLiveDesign");
            }
            if (string.IsNullOrWhiteSpace(SbdfFilePath))
            {
                ex = new ArgumentException("No SBDF output file path specified");
            }

            return ex == null;
        }
    }
}
