/*
 * JSON-shaped node of a library folder tree. Each folder holds its subfolders and templates, so a
 * tree is one root SpotfireFolder nesting others to any depth.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// A library folder and the folders and templates below it.
    /// </summary>
    public class SpotfireFolder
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
        /// Starts as an empty list, so a folder whose JSON omits the key can be iterated and
        /// serialized without null checks.
        /// </summary>
        [JsonProperty("folders")]
        public List<SpotfireFolder> Folders { get; set; } = new List<SpotfireFolder>();

        /// <summary>
        /// Same rule as Folders: starts empty when the key is absent.
        /// </summary>
        [JsonProperty("templates")]
        public List<SpotfireTemplate> Templates { get; set; } = new List<SpotfireTemplate>();
    }
}
