/*
 * JSON-shaped library item, a folder or an analysis. The view deserializes it as the body of the
 * deleteTemplate and deleteFolder calls.
 */
using System;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// A library item (folder or analysis) found by a search or to delete.
    /// </summary>
    public class SpotfireItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        [JsonProperty("lastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Nullable, so an item whose kind is absent from the JSON stays null instead of defaulting
        /// to Folder, the first enum value.
        /// </summary>
        [JsonProperty("itemType")]
        public SpotfireLibraryItemType? ItemType { get; set; }

        /// <summary>
        /// Not nullable, so an absent value reads as Global.
        /// </summary>
        [JsonProperty("accessibility")]
        public TemplateAccessibility Accessibility { get; set; }
    }
}
