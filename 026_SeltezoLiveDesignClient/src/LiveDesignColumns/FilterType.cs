/*
 * Kinds of column filter, each with its lower-case code in Description; an unset field reads as
 * Range.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    public enum FilterType
    {
        [Description("range")]
        Range,

        [Description("structure")]
        Structure,

        [Description("text")]
        Text,

        [Description("relative_date")]
        RelativeDate,

        [Description("row")]
        Row
    }
}
