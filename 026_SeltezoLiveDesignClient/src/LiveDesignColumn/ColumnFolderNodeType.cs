using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumn
{
    /// <summary>
    /// Represent the types of column folder nodes in LiveDesign
    /// </summary>
    public enum ColumnFolderNodeType
    {
        /// <summary>
        /// Represents an add all column folder node type
        /// </summary>
        [Description("ADD_ALL")]
        AddAll,

        /// <summary>
        /// Represents an Add all assays column folder node type
        /// </summary>
        [Description("ADD_ALL_ASSAYS")]
        AddAllAssays,

        /// <summary>
        /// Represents a create button column folder node type
        /// </summary>
        [Description("CREATE_BUTTON")]
        CreateButton,

        /// <summary>
        /// Represents an inner column folder node type
        /// </summary>
        [Description("INNER")]
        Inner,

        /// <summary>
        /// Represents a leaf column folder node type
        /// </summary>
        [Description("LEAF")]
        Leaf,

        /// <summary>
        /// Represents a roll up  column folder node type
        /// </summary>
        [Description("ROLLUP")]
        RollUp,

        /// <summary>
        /// Represents a root  column folder node type
        /// </summary>
        [Description("ROOT")]
        Root,

        /// <summary>
        /// Represents a top level  column folder node type
        /// </summary>
        [Description("TOP_LEVEL")]
        TopLevel
    }
}
