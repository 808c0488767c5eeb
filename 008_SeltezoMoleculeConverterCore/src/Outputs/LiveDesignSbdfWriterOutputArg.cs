/*
 * Holds the settings for writing an SBDF file from a LiveDesign live report, including server
 * connection details, which columns, rows and structure formats to export, and escaping options.
 * The parameterless constructor sets the writer type and blank connection strings. The DTO
 * constructor chains to it, then copies the DTO's values over them. TryValidate checks the minimum
 * values a writer needs.
 */
using System;

using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;

namespace Seltezo.MoleculeConverter.Core.Outputs
{
    public class LiveDesignSbdfWriterOutputArg : SbdfWriterOutputArg, ILiveDesignSbdfWriterOutputArg
    {
        public LiveDesignSbdfWriterOutputArg() : base()
        {
            WriterType = "LiveDesign";

            LiveDesignServerUrl = string.Empty;
            LiveDesignSessionId = string.Empty;
            LiveDesignLogin = string.Empty;
            LiveDesignPassword = string.Empty;
            LiveDesignApiToken = string.Empty;
        }

        /// <summary>
        /// Chaining to the parameterless constructor sets WriterType to "LiveDesign" before the
        /// DTO's values are copied in.
        /// </summary>
        public LiveDesignSbdfWriterOutputArg(LiveDesignSbdfWriterOutputArgDto dto) : this()
        {
            LiveDesignServerUrl = dto.LiveDesignServerUrl;
            LiveDesignSessionId = dto.LiveDesignSessionId;
            LiveDesignLogin = dto.LiveDesignLogin;
            LiveDesignPassword = dto.LiveDesignPassword;
            LiveDesignApiToken = dto.LiveDesignApiToken;

            GenerateInChi = dto.GenerateInChi;
            GenerateMolFile = dto.GenerateMolFile;
            GenerateLiveDesignImage = dto.GenerateLiveDesignImage;
            GeneratePng = dto.GeneratePng;
            GenerateSmiles = dto.GenerateSmiles;
            SbdfFilePath = dto.SbdfFilePath;
            ExcludeFreeformTags = dto.ExcludeFreeformTags;
            ExportAllColumns = dto.ExportAllColumns;
            ExportAllRows = dto.ExportAllRows;
            LiveReportId = dto.LiveReportId;
            ProjectId = dto.ProjectId;
            FromSdf = dto.FromSdf;

            // A null list from the DTO is skipped, so the value left by the base constructor is
            // kept.
            if (dto.ExtraCharactersToEscape != null)
            {
                ExtraCharactersToEscape = dto.ExtraCharactersToEscape;
            }

            SanitizeRGroupSmiles = dto.SanitizeRGroupSmiles;
        }


        public int LiveReportId { get; set; }

        public int ProjectId { get; set; }

        public bool GenerateLiveDesignImage { get; set; }

        public string LiveDesignServerUrl { get; set; }
        public string LiveDesignSessionId { get; set; }
        public string LiveDesignLogin { get; set; }
        public string LiveDesignPassword { get; set; }

        public bool ExcludeFreeformTags { get; set; }

        public bool ExportAllRows { get; set; }
        public bool ExportAllColumns { get; set; }
        public string LiveDesignApiToken { get; set; }
        public bool SanitizeRGroupSmiles { get; set; }

        /// <summary>
        /// Each failed check overwrites ex, so only the last failure is reported. For example, a
        /// wrong writer type together with a LiveReportId of 0 yields "No LiveReportId specified".
        /// Returns true only when every check passes.
        /// </summary>
        public override bool TryValidate(out Exception ex)
        {
            ex = null;

            if (WriterType != "LiveDesign")
            {
                ex = new WrongWriterTypeException("SBDFForLiveDesign");
            }

            if (String.IsNullOrWhiteSpace(SbdfFilePath))
            {
                ex = new ArgumentException("No SBDF output file path specified");
            }

            // Zero, the int default, counts as no LiveReportId given.
            if (LiveReportId == 0)
            {
                ex = new ArgumentException("No LiveReportId specified");
            }

            return ex == null;
        }
    }
}
