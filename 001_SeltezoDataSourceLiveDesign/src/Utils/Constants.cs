namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Fixed user interface texts and property names shared across the add-in.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Text of the data source contextual menu item used to pick the rows of other data sources
        /// when browsing data sources
        /// </summary>
        public const string PickRowContextualMenuText = "Send to 3D Viewer";

        public const string ThreedViewerPannelsViewTitle = "Seltezo 3D Viewer [Beta]";
        public const string ThreedViewerToolsMenuText = "3D viewer [Beta]";
        public const string ThreedViewerNotificationTitle = "Seltezo 3D Viewer [Beta]";

        public const string LicenseExpiration = @"License Expiration";

        public const string PleaseAuthenticateMessage = "Authenticate to LiveDesign through Seltezo > LiveDesign Connector";

        /// <summary>
        /// Name of the property holding the last freeform tags refresh date; renaming it loses
        /// access to values stored under the old name.
        /// </summary>
        public const string LastFreeformTagsRefreshDatePropertyName = "LastFreeformTagsRefreshDate";
    }
}
