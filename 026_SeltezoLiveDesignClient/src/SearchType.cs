using System.ComponentModel;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represents a kind of search type in LiveDesign.
    /// </summary>
    public enum SearchType
    {
        /// <summary>
        /// Search constraing is Id status type
        /// </summary>
        [Description("id_status_type")]
        IdStatusType,

        /// <summary>
        /// Search constraint is addable column typ
        /// </summary>
        [Description("addable_column_search")]
        AddableColumnType,
    }
}
