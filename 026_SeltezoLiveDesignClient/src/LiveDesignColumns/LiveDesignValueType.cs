/*
 * Value kinds for report columns, each with its platform code in Description. Upper-case aliases
 * follow that reuse values 0 to 13 of the first fourteen members.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    public enum LiveDesignValueType
    {
        [Description("animation")]
        Animation, 

        [Description("attachment")]
        Attachment, 

        [Description("boolean")]
        Boolean,

        [Description("date")]
        Date,

        [Description("datetime")]
        DateTime,

        [Description("float")]
        Float,

        [Description("image")]
        Image,

        [Description("integer")]
        Integer,

        [Description("molecule")]
        Molecule, 

        [Description("pdb_data")]
        PdbData, 

        [Description("rationale")]
        Rationale, 

        [Description("string")]
        String, 

        [Description("3D")]
        ThreeD, 

        [Description("variable")]
        Variable,

        // The names the molecule converter's LiveDesign writer uses for report columns
        [Description("boolean")]
        BOOLEAN = Boolean,

        /// <summary>
        /// Aliases Date, value 3, with its "date" code, not DateTime.
        /// </summary>
        [Description("date")]
        LOCALDATETIME = Date,

        [Description("datetime")]
        DATETIME = DateTime,

        [Description("float")]
        DOUBLE = Float,

        [Description("integer")]
        INTEGER = Integer,

        [Description("string")]
        STRING = String,

        [Description("molecule")]
        INLINE_MOLECULE = Molecule,

        [Description("image")]
        XML_IMAGE = Image,

        /// <summary>
        /// A third name for value 6, alongside Image and XML_IMAGE, with the same "image" code.
        /// </summary>
        [Description("image")]
        XML_IMAGE_SPOTFIRE_TYPE = Image,

        /// <summary>
        /// A member added after this alias without an explicit value gets 13 and collides with
        /// Variable; new kinds belong before BOOLEAN.
        /// </summary>
        [Description("3D")]
        THREED_SPOTFIRE_TYPE = ThreeD
    }
}
