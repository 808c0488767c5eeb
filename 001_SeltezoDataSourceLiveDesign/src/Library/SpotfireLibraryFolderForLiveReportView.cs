using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Library
{
    /// <summary>
    /// Library folder linked to one report, identified by numeric id and name.
    /// </summary>
    public class SpotfireLibraryFolderForLiveReportView : SpotfireLibraryFolderView
    {
        /// <summary>
        /// Contains the LiveReportId
        /// </summary>
        [JsonProperty("liveReportId")]
        public int LiveReportId { get; set; }

        /// <summary>
        /// Contains the LiveReport name
        /// </summary>
        [JsonProperty("liveReportName")]
        public string LiveReportName { get; set; }
    }
}
