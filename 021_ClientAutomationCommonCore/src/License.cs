/*
 * Declares the two licensed functions that gate the script and save tools, and wraps the key check
 * both tools use. The one-argument Check tests a key against the default project name from
 * ApplicationContext, and the two-argument form lets a tool pass its own project name.
 */
using SeltezoLicensing;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.License;
using System.Linq;
using log4net;

namespace ClientAutomationCommon.Core
{
    public class License : CustomLicense
    {
        public sealed class Functions : CustomLicense.Functions
        {

            public Functions() { }

            /// <summary>
            /// Passed to the PythonTool base constructor as the function a user must hold to run
            /// that tool, while the save function below gates SaveTool.
            /// </summary>
            public static LicensedFunction seltezoWebPlayerPythonLicense =
                CreateLicensedFunction(
                    "seltezoWebPlayerPython",
                    "Seltezo Web Player Python",
                    "Tool to execute Iron Python on a Web Player document using a document property."
                );

            public static LicensedFunction seltezoWebPlayerSaveLicense =
                CreateLicensedFunction(
                    "seltezoWebPlayerSave",
                    "Seltezo Web Player Save",
                    "Tool to save document on a Web Player from javascript API"
                );
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(License));

        public static bool Check(string p_licenseKey)
        {
            return CheckLicense.CheckLicenseKey(p_licenseKey, ApplicationContext.LicenseProjectName);
        }

        public static bool Check(string p_licenseKey, string p_projectName)
        {
            return CheckLicense.CheckLicenseKey(p_licenseKey, p_projectName);
        }
    }
}
