/*
 * Settings for SBDF output from LiveDesign: connection settings plus a project id and flags for
 * images, freeform tags, row and column scope, and R-group SMILES sanitizing.
 */
namespace Seltezo.MoleculeConverter.LiveDesign.Common
{
    public interface ILiveDesignSbdfWriterOutputArg: ILiveDesignArg
    {
        int ProjectId { get; set; }
        bool GenerateLiveDesignImage { get; set; }
        bool ExcludeFreeformTags { get; set; }
        bool ExportAllRows { get; set; }

        bool ExportAllColumns { get; set; }

        bool SanitizeRGroupSmiles { get; set; }
    }
}
