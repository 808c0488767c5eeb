/*
 * Node kinds in a column folder tree, with upper-case codes in each Description; an unset field
 * reads as AddAll, value 0.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

public enum ColumnFolderNodeType
{
    [Description("ADD_ALL")]
    AddAll,

    [Description("ADD_ALL_ASSAYS")]
    AddAllAssays,

    [Description("CREATE_BUTTON")]
    CreateButton,

    [Description("INNER")]
    Inner,

    [Description("LEAF")]
    Leaf,

    [Description("ROLLUP")]
    RollUp,

    [Description("ROOT")]
    Root,

    [Description("TOP_LEVEL")]
    TopLevel,
}
