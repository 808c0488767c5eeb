/*
 * Match modes for a text column filter; Exactly is value 0 and so the default.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    public enum TextColumnFilterMatchType
    {
        [Description("exactly")]
        Exactly,

        [Description("prefix")]
        Prefix,

        [Description("anywhere")]
        Anywhere
    }
}
