/*
 * Column kinds, each with its platform code held in its member's Description. The later upper-case
 * block adds more kinds and five aliases that reuse the numeric values of earlier members.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    /// <summary>
    /// The text is the platform code.
    /// </summary>
    public enum AddableColumnType
    {
        [Description("assay")]
        Assay,

        [Description("assay_do_not_aggregate")]
        AssayDoNotAggregate,

        [Description("assay_limited")]
        AssayLimited,

        [Description("assay_limited_do_not_aggregate")]
        AssayLimitedDoNotAggregate,

        [Description("compound_attribute")]
        CompoundAttribute,

        [Description("compound")]
        CompoundStructure,

        [Description("database")]
        Database,

        [Description("enumeration")]
        Enumeration,

        [Description("formula")]
        Formula,

        [Description("freeform")]
        Freeform,

        [Description("id")]
        Id,

        [Description("ligand_designer")]
        LigandDesigner,

        [Description("model")]
        Model,

        [Description("mpo")]
        Mpo,

        [Description("mpo_desirability_score")]
        MpoDesirabilityScore,

        [Description("oled_recipe")]
        OledRecipe,

        [Description("rationale")]
        Rationale,

        [Description("r_group")]
        RGroup,

        [Description("scaffold")]
        Scaffold,

        [Description("scaffold_attribute")]
        ScaffoldAttribute,

        [Description("similarity_score")]
        SimilarityScore,

        [Description("substructure")]
        Substructure,

        // The names the molecule converter's LiveDesign writer uses for report columns
        [Description("fixed")]
        FIXED,

        /// <summary>
        /// Like FIXED, this block continues the implicit numbering after Substructure's 21, giving
        /// values 22 to 29.
        /// </summary>
        [Description("flexible")]
        FLEXIBLE,

        [Description("combo")]
        COMBO,

        [Description("model_attachment")]
        MODEL_ATTACHMENT,

        [Description("compound_product_uploaded_image")]
        COMPOUND_PRODUCT_UPLOADED_IMAGE,

        [Description("text_to_image_rendering")]
        TEXT_TO_IMAGE_RENDERING,

        [Description("basic_structure_rendering")]
        BASIC_STRUCTURE_RENDERING,

        [Description("molecule_diff_rendering")]
        MOLECULE_DIFF_RENDERING,

        /// <summary>
        /// Shares value 10 with Id and repeats its code, so either name gives the same Description
        /// text. Enum.ToString on a shared value does not fix which of the two names comes back.
        /// </summary>
        [Description("id")]
        ENTITY_ID = Id,

        [Description("compound")]
        INTERNAL_ID = CompoundStructure,

        [Description("r_group")]
        R_GROUP = RGroup,

        [Description("freeform")]
        FREEFORM = Freeform,

        /// <summary>
        /// Aliases take their target's value, so a member added after this one without an explicit
        /// value gets 9 and collides with Freeform. New kinds belong before ENTITY_ID, where the
        /// numbering continues at 30.
        /// </summary>
        [Description("formula")]
        FORMULA_DOUBLE = Formula
    }
}
