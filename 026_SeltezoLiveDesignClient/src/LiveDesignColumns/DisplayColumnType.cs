/*
 * Categories for displayed columns, each mapped to a lower-case code through its Description.
 * ComputationalModel is value 0, so it is what an unset field of this type holds.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

public enum DisplayColumnType
{
    [Description("computational_model")]
    ComputationalModel,

    [Description("computed_property")]
    ComputedProperty,

    [Description("database")]
    Database,

    [Description("experimental_assay")]
    ExperimentalAssay,

    [Description("formulas")]
    Formulas,

    [Description("freeform")]
    Freeform,

    [Description("mpo")]
    Mpo,

    [Description("project_favorites")]
    ProjectFavorites,
}
