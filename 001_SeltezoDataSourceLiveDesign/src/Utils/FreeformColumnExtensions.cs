namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Names used to tie a tags column of a data table to its LiveDesign freeform column.
    /// </summary>
    public static class FreeformColumnExtensions
    {
        /// <summary>
        /// The column property holding the id of the freeform column.
        /// </summary>
        public const string FreeformColumnIdDataColumnPropertyName = "LiveDesignFreeformColumnId";
    }
}
