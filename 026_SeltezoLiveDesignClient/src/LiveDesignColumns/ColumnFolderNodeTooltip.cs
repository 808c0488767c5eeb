using Newtonsoft.Json;
using System;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    /// <summary>
    /// Represent information about the node used to displae a tool tip
    /// </summary>
    public class ColumnFolderNodeTooltip
    {
        /// <summary>
        /// Gets/Sets the node last modification date/time in LiveDsign
        /// </summary>
        [JsonProperty("modified_date")]
        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// Gets/Sets the node last modifying user in Live Design
        /// </summary>
        [JsonProperty("modified_user")]
        public string ModifiedUser { get; set; }

        /// <summary>
        /// Gets/Sets the node description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
