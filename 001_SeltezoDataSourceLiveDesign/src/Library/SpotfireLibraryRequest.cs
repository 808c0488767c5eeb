/*
 * Plain property bags for requests to a LiveDesign server: the abstract base carries the server
 * URL and credentials (username and password, session id, or API token), and each subclass adds
 * its target.
 */
namespace Seltezo.DataSource.LiveDesign.Library {
    public abstract class SpotfireLibraryToLiveDesignViewRequest {
        public string ServerUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string JSessionId { get; set; }
        public string ApiToken { get; set; }
  }

    /// <summary>
    /// Targets a live report by integer project and report ids.
    /// </summary>
    public class SpotfireLibraryToLiveDesignViewForLiveReportRequest : SpotfireLibraryToLiveDesignViewRequest {
        public int ProjectId { get; set; }
        public int ReportId { get; set; }
    }

    public class SpotfireLibraryToLiveDesignViewForFolderRequest : SpotfireLibraryToLiveDesignViewRequest {
        public string Folder { get; set; }
    }
}
