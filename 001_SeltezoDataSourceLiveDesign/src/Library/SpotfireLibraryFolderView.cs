using System.Collections.Generic;
using Newtonsoft.Json;
using Spotfire.Dxp.Framework.Library;

namespace Seltezo.DataSource.LiveDesign.Library
{
    /// <summary>
    /// Contains metadata about a Spotfire library folder
    /// </summary>
    public class SpotfireLibraryFolderView
    {
        #region Properties

        /// <summary>
        /// Contains the folder id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Contains the json directory
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Data functions.
        /// </summary>
        [JsonProperty("dataFunctions")]
        public string DataFunctions { get; set; }

        /// <summary>
        /// Indicates the display name
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// List of analysis in the folder
        /// </summary>
        [JsonProperty("analysis")]
        public List<string> Analysis { get; set; } = new List<string>();

        /// <summary>
        /// List of analyis in the folder
        /// </summary>
        [JsonIgnore]
        public List<LibraryItem> AnalysisItems { get; set; } = new List<LibraryItem>();

        /// <summary>
        /// List of sub folders
        /// </summary>
        [JsonProperty("subFolders")]
        public List<SpotfireLibraryFolderView> SubFolders { get; set; } = new List<SpotfireLibraryFolderView>();

        #endregion
    }
}
