/*
 * JSON body for searching a project's column folder tree; the view deserializes it for the panel's
 * GetColumnFolderNodes. It carries a project and a parent folder id, free text, sets of addable
 * column, display column and value types, and four exclusion flags.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client.LiveDesignColumns;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// A search of the column folder tree of a project.
    /// </summary>
    public class GetColumnFolderNodeRequest
    {
        /// <summary>
        /// The JSON key here is "loginInfo", not the "loginInput" used by the other requests, so
        /// the page must send credentials under this name.
        /// </summary>
        [JsonProperty("loginInfo")]
        public LiveDesignLoginInput LoginInfo { get; set; }

        [JsonProperty("projectId")]
        public int ProjectId { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        [JsonProperty("fullTextSearch")]
        public string FullTextSearch { get; set; }

        /// <summary>
        /// The type filters are sets, so a type listed twice in the JSON is kept once.
        /// </summary>
        [JsonProperty("addableColumnTypes")]
        public HashSet<AddableColumnType> AddableColumnTypes { get; set; }

        [JsonProperty("displayColumnTypes")]
        public HashSet<DisplayColumnType> DisplayColumnTypes { get; set; }

        [JsonProperty("valueTypes")]
        public HashSet<LiveDesignValueType> ValueTypes { get; set; }

        [JsonProperty("excludeAddAll")]
        public bool ExcludeAddAll { get; set; }

        [JsonProperty("excludeCreate")]
        public bool ExcludeCreate { get; set; }

        [JsonProperty("excludeClusteringModels")]
        public bool ExcludeClusteringModels { get; set; }

        [JsonProperty("excludeParameterizableModels")]
        public bool ExcludeParameterizableModels { get; set; }
    }
}
