/*
 * Kinds of color styling for a column, keyed by the code in each Description.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    public enum ColorStyleType
    {
        [Description("number")] 
        Number, 

        [Description("date")]
        Date, 

        [Description("categorical")]
        Categorical,

    }
}
