using System.Drawing;

namespace MashupWebPanel.Core.Context
{
    /// <summary>
    /// What the add-in using the web panels names them by; it sets these before it registers.
    /// </summary>
    public static class MashupWebPanelApplicationContext
    {
        /// <summary>
        /// Document property holding the address the web panel starts from.
        /// </summary>
        public static string MashupStartupUrlPropertyName { get; set; }

        /// <summary>
        /// Document property holding the address the web panel was navigated to.
        /// </summary>
        public static string MashupWebPanelUrlPropertyName { get; set; }

        public static string PanelTitle { get; set; }

        public static string PanelPageTitle { get; set; }

        public static string MenuItem { get; set; }

        public static string PreferencesCategory { get; set; }

        public static string LicenceProjectName { get; set; }

        public static Image ToolIcon { get; set; }

        public static string ReturnPropertyName { get; set; }

        public static string LastErrorPropertyName { get; set; }

        /// <summary>
        /// Table a document may hold as a workaround of the host; the add-in removes it.
        /// </summary>
        public static string WorkaroundToDeleteTaleName { get; } = "no_table_infinite_loop";

        public static string PopupTitle
        {
            get { return PanelTitle; }
        }

        public static string GetPanelTitle()
        {
            return PanelTitle;
        }

        public static Image GetToolIcon()
        {
            return ToolIcon;
        }

        public static string GetTopMenuCategory()
        {
            return "Seltezo";
        }
    }
}
