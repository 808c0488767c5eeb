/*
 * JSON-shaped library analysis listed as a LiveReport template. Instances are held in
 * SpotfireFolder.Templates.
 */
using System;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// An analysis of the library used as a template for LiveReports.
    /// </summary>
    public class SpotfireTemplate
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("folderPath")]
        public string FolderPath { get; set; }

        /// <summary>
        /// Absent dates deserialize as DateTime.MinValue, since DateTime is a value type.
        /// </summary>
        [JsonProperty("created")]
        public DateTime Created { get; set; }

        [JsonProperty("lastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Not nullable, so a template whose JSON lacks an accessibility reads as Global, the first
        /// enum value.
        /// </summary>
        [JsonProperty("accessibility")]
        public TemplateAccessibility Accessibility { get; set; }
    }
}
