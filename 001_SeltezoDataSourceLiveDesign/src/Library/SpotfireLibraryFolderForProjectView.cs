using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Library
{
    public class SpotfireLibraryFolderForProjectView : SpotfireLibraryFolderView
    {
        /// <summary>
        /// Contains the LiveDesignProjectId
        /// </summary>
        [JsonProperty("liveDesignProjectId")]
        public int LiveDesignProjectId { get; set; }

        /// <summary>
        /// Contains the LiveDesign project name
        /// </summary>
        [JsonProperty("liveDesignProjectName")]
        public string LiveDesignProjectName { get; set; }

        /// <summary>
        /// Determine if this is a LiveDesign global folder
        /// </summary>
        /// <returns></returns>
        public bool IsGlobalProjectFolder()
        {
            // A project id of zero marks the global folder, which is also the value when the JSON
            // omits the id.
            return this.LiveDesignProjectId == 0;
        }
    }
}
