/*
 * Adds an export timeout and all-rows and all-columns flags for reading from LiveDesign.
 */
namespace Seltezo.MoleculeConverter.LiveDesign.Common
{
    public interface ILiveDesignReaderInputArg : ILiveDesignArg
    {
        int ExportTimeOut { get; set; }

        bool ExportAllRows { get; set; }
        bool ExportAllColumns { get; set; }
    }
}
