namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Last saved date converter for the "last_saved_date" JSON property
    /// </summary>
    public class OtherLastSavedDateConverter : LastSavedDateConverter
    {
        /// <summary>
        /// Create a new instance of the <see cref="OtherLastSavedDateConverter"/>
        /// </summary>
        public OtherLastSavedDateConverter()
        {
            // Points the inherited converter at the snake_case name used by the
            // OtherRawLastSavedDate alias of LiveReport.
            this.PropertyName = "last_saved_date";
        }
    }
}
