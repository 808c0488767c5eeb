/*
 * Declares LiveDesign connection settings inherited by both the reader and writer argument
 * interfaces.
 */
namespace Seltezo.MoleculeConverter.Common
{
    public interface ILiveDesignArg
    {
        string LiveDesignServerUrl { get; set; }
        int LiveReportId { get; set; }
        string LiveDesignSessionId { get; set; }
        string LiveDesignLogin { get; set; }
        string LiveDesignPassword { get; set; }
    }
}
