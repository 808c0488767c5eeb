namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// Level of a notification shown to the user.
    /// </summary>
    public enum NotificationLevel
    {
        Info,
        Warning,
        Error
    }
}
