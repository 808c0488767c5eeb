namespace Seltezo.DataFunctionCore.Util
{
    /// <summary>
    /// Names of the menus used by the add-in.
    /// </summary>
    public static class MenuHelpers
    {
        /// <summary>
        /// Menu names kept in one place so callers share the same text.
        /// </summary>
        public static readonly string CompanyMenuName = "Seltezo";
        public static readonly string LegacyMenuName = "Legacy";
        public static readonly string HelpMenuName = "Help";
    }
}
