/*
 * Declares read-write settings for reaching a LiveDesign server: its URL, a live report id, a
 * session id and login credentials.
 */
namespace Seltezo.MoleculeConverter.Common
{
    public interface ILiveDesignArgs {
    
        string LiveDesignServerUrl { get; set; }
        int LiveReportId { get; set; }
        string LiveDesignSessionId { get; set; }
        string LiveDesignLogin { get; set; }
        string LiveDesignPassword { get; set; }
    }
}
