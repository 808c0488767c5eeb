namespace MashupWebPanel.Core.Utils
{
    public static class Constants
    {
        /// <summary>
        /// Library id of the start document the web panel tools open when no other is set: the
        /// empty analysis 004's import wizard opens and 001's diagnostics look for.
        /// </summary>
        public const string DefaultStartDocumentId = "df7b5c3b-935c-4dde-b102-54f44b3b6a6b";
    }
}
