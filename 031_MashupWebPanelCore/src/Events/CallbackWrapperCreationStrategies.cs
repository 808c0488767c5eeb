namespace MashupWebPanel.Core.Events
{
    /// <summary>
    /// How the web page's callbacks reach the adapter.
    /// </summary>
    public enum CallbackWrapperCreationStrategies
    {
        NativeWebview
    }
}
