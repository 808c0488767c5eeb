/*
 * Freeform column data kinds. The member names carry a COLUMN_ prefix that the upper-case codes in
 * Description leave out.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;

public enum FreeformColumnDataType
{
    [Description("TEXT")]
    COLUMN_TEXT,

    [Description("NUMBER")]
    COLUMN_NUMBER,

    [Description("BOOLEAN")]
    COLUMN_BOOLEAN,

    [Description("DATE")]
    COLUMN_DATE,

    [Description("ATTACHMENT")]
    COLUMN_ATTACHMENT
}
