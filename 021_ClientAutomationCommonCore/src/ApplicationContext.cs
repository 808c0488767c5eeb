/*
 * Holds the shared names the other classes read: the license project name, the preference category
 * and subcategory, the document property names used to pass a script, its parameters, its return
 * value and its last error, and the tool menu name. The values are static and settable, so
 * changing one before the tools and handler read it changes it for all of them.
 */
using Spotfire.Dxp.Application.Extension;

namespace ClientAutomationCommon.Core
{
    public class ApplicationContext
    {
        public ApplicationContext()
        { }
        public static string LicenseProjectName { get; set; } = "SELTEZOWEBPANEL";
        public static string ConfigurationCategory { get; set; } = "SeltezoWebPanel";
        public static string ConfigurationSubCategory { get; set; } = "Configuration";
        public static string ScriptPropertyName { get; set; } = "Seltezo.ClientAutomation.Script";
        public static string ParameterPropertyName { get; set; } = "Seltezo.ClientAutomation.Script.Parameters";
        public static string ReturnPropertyName { get; set; } = "Seltezo.ClientAutomation.Script.Return";
        public static string LastErrorPropertyName { get; set; } = "Seltezo.ClientAutomation.LastError";
        public static string ApplicationContextPropertyName { get; set; } = "ApplicationContext";
        public static string MenuName { get; set; } = "Seltezo.ClientAutomation";
        public static string TriggerPropertyName { get; set; } = "Seltezo.WebToolkitForMods.Trigger";
        public static string FinishedScriptPropertyName { get; set; } = "Seltezo.WebToolkitForMods.Script.Finished";
    }
}
