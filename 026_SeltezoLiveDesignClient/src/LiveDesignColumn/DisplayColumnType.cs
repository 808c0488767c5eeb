using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumn
{
    /// <summary>
    /// Represent the Display column types in LiveDesign
    /// </summary>
    public enum DisplayColumnType
    {
        /// <summary>
        /// Represent a computational model display column
        /// </summary>
        [Description("computational_model")]
        ComputationalModel,

        /// <summary>
        /// Represent a computed property display column
        /// </summary>
        [Description("computed_property")]
        ComputedProperty,

        /// <summary>
        /// Represent a database display column
        /// </summary>
        [Description("database")]
        Database,

        /// <summary>
        /// Represent an experiment assay display column
        /// </summary>
        [Description("experimental_assay")]
        ExperimentalAssay,

        /// <summary>
        /// Represent a formulas display column
        /// </summary>
        [Description("formulas")]
        Formulas,

        /// <summary>
        /// Represent a freeform (text) display column
        /// </summary>
        [Description("freeform")]
        FreeForm,

        /// <summary>
        /// Represent an MPO (multi parameters optimization) display column
        /// </summary>
        [Description("mpo")]
        Mpo,

        /// <summary>
        /// Represent a project favorites display column
        /// </summary>
        [Description("project_favorites")]
        ProjectFavorites
    }
}
