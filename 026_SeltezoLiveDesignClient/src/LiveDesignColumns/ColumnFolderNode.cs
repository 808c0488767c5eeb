using Newtonsoft.Json;
using System.Collections.Generic;
using Seltezo.LiveDesign.Client.Utils;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    /// <summary>
    /// Represents a Column folder node defines the properties to create a node in Live Design
    /// </summary>
    public class ColumnFolderNode
    {
        /// <summary>
        /// Create a new instance of the ColumnFolderNode class
        /// </summary>
        public ColumnFolderNode()
        {
            // Both lists start empty. A node read from JSON without "addable_column_ids" or
            // "children" keeps an empty list rather than null, so tree walks can recurse without
            // null checks.
            this.AddableColumnsIds = new List<string>();
            this.Children = new List<ColumnFolderNode>();
        }

        /// <summary>
        /// Gets/Sets id of the node  
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets/Sets the mandatory parent id of the node;
        /// </summary>
        [JsonProperty("folder_id")]
        public string FolderId { get; set; }

        [JsonProperty("display_column_id")]
        public string DisplayColumnId { get; set; }

        /// <summary>
        /// Gets/Sets the parent id of the node
        /// </summary>
        [JsonProperty("parent_id")]
        public string ParentId { get; set; }

        /// <summary>
        /// Gets/Sets the name of the node
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets/Sets the original name of the node.
        /// </summary>
        [JsonProperty("original_name")]
        public string OriginalName { get; set; }

        /// <summary>
        /// Gets/Sets the id of the project this node belongs to.
        /// </summary>
        [JsonProperty("project_id")]
        public string ProjectId { get; set; }

        /// <summary>
        /// Gets/Sets the mandatory ids of the addable columns this node represents
        /// </summary>
        [JsonProperty("addable_column_ids")]
        public List<string> AddableColumnsIds { get; set; }

        /// <summary>
        /// Gets/Sets the column folder type
        /// </summary>
        [JsonProperty("column_folder_node_type")]
        [JsonConverter(typeof(LiveDesignEnumConverter<ColumnFolderNodeType>))]
        public ColumnFolderNodeType ColumnFolderNodeType { get; set; }

        /// <summary>
        /// Gets/Sets the timestamp in second when this node was last updated in Live Design
        /// </summary>
        [JsonProperty("updated_at")]
        public int UpdatedAt { get; set; }

        /// <summary>
        /// Gets/Sets the Addable column type
        /// </summary>
        [JsonProperty("addable_column_type")]
        [JsonConverter(typeof(LiveDesignEnumConverter<AddableColumnType>))]
        public AddableColumnType AddableColumnType { get; set; }

        /// <summary>
        /// Gets/Sets the Live Design value type
        /// </summary>
        [JsonProperty("value_type")]
        [JsonConverter(typeof(LiveDesignEnumConverter<LiveDesignValueType>))]
        public LiveDesignValueType ValueType { get; set; }

        /// <summary>
        /// Gets/Sets the display Column type
        /// </summary>
        [JsonProperty("display_column_type")]
        [JsonConverter(typeof(LiveDesignEnumConverter<DisplayColumnType>))]
        public DisplayColumnType DisplayColumnType { get; set; }

        /// <summary>
        /// Gets/Sets Node metadata for when a mouse is hovering over the node
        /// </summary>
        [JsonProperty("tooltip")]
        public ColumnFolderNodeTooltip ToolTip { get; set; }

        /// <summary>
        /// Gets/Sets a boolean indicating if this node is for a parameterizable test model
        /// </summary>
        [JsonProperty("parameterizable_model")]
        public bool ParameterizableModel { get; set; }

        /// <summary>
        /// Gets/Sets a boolean indicating if this node a creator button or not
        /// </summary>
        [JsonProperty("show_create_button")]
        public bool ShowCreateButton { get; set; }

        /// <summary>
        /// Gets/Sets a boolean indicating if this node has children or not
        /// </summary>
        [JsonProperty("has_child_addable_columns")]
        public bool HasChildAddableColumns { get; set; }

        /// <summary>
        /// Gets/Sets the LiveDesing model Id
        /// </summary>
        [JsonProperty("model_id")]
        public int? ModelId { get; set; }

        /// <summary>
        /// Gets/Sets who created the Model
        /// </summary>
        [JsonProperty("creator")]
        public string Creator { get; set; }

        /// <summary>
        /// Gets/Sets the children of the current node
        /// </summary>
        [JsonProperty("children")]
        public List<ColumnFolderNode> Children { get; set; }

        /// <summary>
        /// Search this node and then its children, depth first, for the first node matching the predicate
        /// </summary>
        /// <param name="predicate">The condition the node must meet</param>
        /// <returns>The first matching node or null if none matches</returns>
        public ColumnFolderNode SearchColumnFolderNode(Func<ColumnFolderNode, bool> predicate)
        {
            if (predicate(this))
            {
                return this;
            }

            if (this.Children == null)
            {
                return null;
            }

            foreach (ColumnFolderNode child in this.Children)
            {
                ColumnFolderNode found = child.SearchColumnFolderNode(predicate);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
