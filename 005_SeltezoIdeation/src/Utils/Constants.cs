/*
 * Holds the shared strings for the menu entry, preference category, license project name and
 * default base URL.
 */
namespace Seltezo.Ideation.Utils
{
    public class Constants
    {
        public const string MenuCategory = "Seltezo";

        public const string PreferencesCategory = "Seltezo Ideation";

        public const string LicenceProjectName = "SELTEZOIDEATION";

        public const string DefaultBaseUrl = "https://ideation.vendor.example";
        
    }
}
