using Newtonsoft.Json;
using System.Collections.Generic;
using Seltezo.LiveDesign.Client.Utils;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    /// <summary>
    /// Represents the request to search for a Column folder node in Live Design
    /// </summary>
    public class ColumnFolderNodeSearchRequest
    {
        /// <summary>
        /// Create an instance of the ColumnFolderNodeSearchRequest class
        /// </summary>
        public ColumnFolderNodeSearchRequest()
        {
            // Defaults leave out add-all nodes and parameterizable models. ExcludeCreate and
            // ExcludeClusteringModels stay false.
            this.ExcludeAddAll = true;
            this.ExcludeParameterizableModels = true;
            // By default the search covers only database and model addable columns.
            this.AddableColumnTypes = new HashSet<AddableColumnType>() { AddableColumnType.Database, AddableColumnType.Model };
            // By default the search is limited to database and computational model display
            // columns.
            this.DisplayColumnTypes = new HashSet<DisplayColumnType>() { DisplayColumnType.Database, DisplayColumnType.ComputationalModel };
            // Every value type is included, so by default the search does not filter on value
            // type.
            this.ValueTypes = EnumExtensions.GetDistinctValues<LiveDesignValueType>();
        }

        /// <summary>
        /// Gets/Sets the addable column types 
        /// </summary>
        [JsonProperty("addable_column_type", ItemConverterType = typeof(LiveDesignEnumConverter<AddableColumnType>))]
        public HashSet<AddableColumnType> AddableColumnTypes { get; set; }

        /// <summary>
        /// Gets/Sets the display column types
        /// </summary>
        [JsonProperty("display_column_type", ItemConverterType = typeof(LiveDesignEnumConverter<DisplayColumnType>))]
        public HashSet<DisplayColumnType> DisplayColumnTypes { get; set; }

        /// <summary>
        /// Gets/Sets the Live Design value types
        /// </summary>
        [JsonProperty("value_type", ItemConverterType = typeof(LiveDesignEnumConverter<LiveDesignValueType>))]
        public HashSet<LiveDesignValueType> ValueTypes { get; set; }

        /// <summary>
        /// Gets/Sets a boolean indicating if the search should exclude the add all node type
        /// </summary>
        [JsonProperty("exclude_add_all")]
        public bool ExcludeAddAll { get; set; }

        /// <summary>
        /// Gets/Sets a boolean indicating if the search should exclude the create node type
        /// </summary>
        [JsonProperty("exclude_create")]
        public bool ExcludeCreate { get; set; }

        /// <summary>
        /// Gets/Sets a boolean indicating if the search should exclude the clustering model node type
        /// </summary>
        [JsonProperty("exclude_clustering_models")]
        public bool ExcludeClusteringModels { get; set; }

        /// <summary>
        /// Gets/Sets a boolean indicating if the search should exclude the parameterizable model node type 
        /// </summary>
        [JsonProperty("exclude_parameterizable_models")]
        public bool ExcludeParameterizableModels { get; set; }

        /// <summary>
        /// Gets/Sets an optional parent it for the search
        /// </summary>
        [JsonProperty("parent_id")]
        public string ParentId { get; set; }

        /// <summary>
        /// Gets/Sets a optional full text search clause 
        /// So to specify keywords the nmatching column needs to have
        /// </summary>
        [JsonProperty("full_text_search")]
        public string FullTextSearch { get; set; }

        /// <summary>
        /// Gets/Sets the id of the node the next page starts from; left out of the JSON on the first page
        /// </summary>
        [JsonProperty("next_start_node_id", NullValueHandling = NullValueHandling.Ignore)]
        public string NextStartNodeId { get; set; }

        /// <summary>
        /// Create a copy of the request. The type sets are shared with the original.
        /// </summary>
        public ColumnFolderNodeSearchRequest Clone()
        {
            return (ColumnFolderNodeSearchRequest)this.MemberwiseClone();
        }
    }
}
