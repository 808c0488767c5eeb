using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumn
{
    /// <summary>
    /// Represent the types of addable columns.
    /// </summary>
    public enum AddableColumnType
    {
        /// <summary>
        /// An assay addable column
        /// </summary>
        [Description("assay")]
        Assay,

        /// <summary>
        /// assay addable column with no aggregation of its values
        /// </summary>
        [Description("assay_do_not_aggregate")]
        AssayDoNotAggregate,

        /// <summary>
        /// Limited values assay
        /// </summary>
        [Description("assay_limited")]
        AssayLimited,

        /// <summary>
        /// Limited assay with no aggregation
        /// </summary>
        [Description("assay_limited_do_not_aggregate")]
        AssayLimitedDoNotAggregate,

        /// <summary>
        /// A compound Attribute addable column
        /// </summary>
        [Description("compound_attribute")]
        CompoundAttribute,

        /// <summary>
        /// A compound addable column
        /// </summary>
        [Description("compound")]
        CompoundStructure,

        /// <summary>
        /// A database addable column
        /// </summary>
        [Description("database")]
        Database,

        /// <summary>
        /// An enumeration ddable column
        /// </summary>
        [Description("enumeration")]
        Enumeration,

        /// <summary>
        /// A formula addable column
        /// </summary>
        [Description("formula")]
        Formula,

        /// <summary>
        /// A free form (textual) addable column
        /// </summary>
        [Description("freeform")]
        FreeForm,

        /// <summary>
        /// An id addable column
        /// </summary>
        [Description("id")]
        Id,

        /// <summary>
        /// A Ligand designer addable column
        /// </summary>
        [Description("ligand_designer")]
        LigandDesigner,

        /// <summary>
        /// A model addable column
        /// </summary>
        [Description("model")]
        Model,

        /// <summary>
        /// An MPO (multi parameters optimization) addable column
        /// </summary>
        [Description("mpo")]
        Mpo,

        /// <summary>
        /// An MPO desirability score addable column
        /// </summary>
        [Description("mpo_desirability_score")]
        MpoDesirabilityScore,

        /// <summary>
        /// An OLED (organic light emitting diode) recipe addable column
        /// </summary>
        [Description("oled_recipe")]
        OledRecipe,

        /// <summary>
        /// A rationale addable column
        /// </summary>
        [Description("rationale")]
        Rationale,

        /// <summary>
        /// An R group addable column
        /// </summary>
        [Description("r_group")]
        RGroup,

        /// <summary>
        /// A scaffold Addable column
        /// </summary>
        [Description("scaffold")]
        Scaffold,

        /// <summary>
        /// A scaffold attribute addable column
        /// </summary>
        [Description("scaffold_attribute")]
        ScaffoldAttribute,

        /// <summary>
        /// A similarity score addable column
        /// </summary>
        [Description("similarity_score")]
        SimilarityScore,

        /// <summary>
        /// A substructure addable column
        /// </summary>
        [Description("substructure")]
        Substructure,
    }
}
