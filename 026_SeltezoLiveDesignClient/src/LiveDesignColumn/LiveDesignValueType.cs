using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumn
{
    /// <summary>
    /// Represent the different value types in LiveDesign
    /// </summary>
    public enum LiveDesignValueType
    {
        /// <summary>
        /// Represent animation value type
        /// </summary>
        [Description("animation")]
        Animation,

        /// <summary>
        /// Represent attachement value type
        /// </summary>
        [Description("attachment")]
        Attachment,

        /// <summary>
        /// Represent a boolean value type
        /// </summary>
        [Description("boolean")]
        Boolean,

        /// <summary>
        /// Represent a calendar date 
        /// </summary>
        [Description("date")]
        Date,

        /// <summary>
        /// Represent a timestamp value type
        /// </summary>
        [Description("datetime")]
        DateTime,

        /// <summary>
        /// Represent a float value type
        /// </summary>
        [Description("float")]
        Float,

        /// <summary>
        /// Represent an image value type
        /// </summary>
        [Description("image")]
        Image,

        /// <summary>
        /// Represent an integer value type
        /// </summary>
        [Description("integer")]
        Integer,

        /// <summary>
        /// Represent a molecule (mol file format) value type
        /// </summary>
        [Description("molecule")]
        Molecule,

        /// <summary>
        /// Represent data pdb format value value type
        /// </summary>
        [Description("pdb_data")]
        PdbData,

        /// <summary>
        /// Represent Rationale value type
        /// </summary>
        [Description("rationale")]
        Rationale,

        /// <summary>
        /// Represent a string value type
        /// </summary>
        [Description("string")]
        String,

        /// <summary>
        /// Represent a three d value
        /// </summary>
        [Description("3d")]
        ThreeD,

        /// <summary>
        /// Represent a variable value type
        /// </summary>
        [Description("variable")]
        Variable
    }
}
