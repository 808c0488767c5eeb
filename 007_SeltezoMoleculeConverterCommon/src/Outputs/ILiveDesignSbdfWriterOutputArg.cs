/*
 * Combines SBDF writer arguments with the shared LiveDesign connection arguments, adding project,
 * image-generation, freeform-tag and row and column export options.
 */
namespace Seltezo.MoleculeConverter.Common.Outputs
{
    public interface ILiveDesignSbdfWriterOutputArg : ISbdfWriterOutputArg, ILiveDesignArg
    {
        int ProjectId { get; set; }
        bool GenerateLiveDesignImage { get; set; }
        bool ExcludeFreeformTags { get; set; }
        
        bool ExportAllRows { get; set; }
        bool ExportAllColumns { get; set; }
    }
}
