/*
 * Configures the shared PythonTool base for LiveDesign. It supplies a fixed menu name, the names
 * of the four document properties that hold the script, its parameters, its return value and its
 * last error, and the license project and function. Each execution entry point stores the
 * application it receives before calling the base, so that AddScriptParameters can later read the
 * LiveDesign preferences through it. The license check reads the license from those preferences on
 * the application thread, and debug mode is always switched off.
 */
using System;
using System.Collections.Generic;

using log4net;

using Spotfire.Dxp.Application;

using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;
using System.Collections.Concurrent;
using Spotfire.Dxp.Framework.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;
using ClientAutomationCommon.Core;
using Seltezo.DataSource.LiveDesign.Web.Properties;
using Seltezo.Framework.Path;
using System.Web;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataSource.LiveDesign.Web
{
    public class LiveDesignPythonTool : PythonTool
    {
        private static readonly string MENU_NAME = "LiveDesign Python Tool";

        /// <summary>
        /// Public because LiveDesignInitializeRequiredPropertiesTool creates these same properties
        /// on the document.
        /// </summary>
        public static readonly string SCRIPT_PROPERTY_NAME = "Seltezo.LiveDesign.Connector.Script";
        public static readonly string SCRIPT_PARAMETERS_PROPERTY_NAME = "Seltezo.LiveDesign.Connector.Script.Parameters";
        public static readonly string SCRIPT_RETURN_PROPERTY_NAME = "Seltezo.LiveDesign.Connector.Script.Return";
        public static readonly string SCRIPT_LASTERROR_PROPERTY_NAME = "Seltezo.LiveDesign.Connector.Script.LastError";

        public LiveDesignPythonTool() : base(MENU_NAME, SCRIPT_PROPERTY_NAME, SCRIPT_PARAMETERS_PROPERTY_NAME, SCRIPT_RETURN_PROPERTY_NAME, SCRIPT_LASTERROR_PROPERTY_NAME, LiveDesignDataSourceContext.LicenseProjectName,
            LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction)
        {
        }

        /// <summary>
        /// Runs the check inside an ApplicationInvocation on the application thread and stores the
        /// result in m_isLicenseOK.
        /// </summary>
        protected override void DoLicenceCheck(AnalysisApplication context)
        {
            context.GetService<ApplicationThread>().Invoke(new ApplicationInvocation(() => {
                LiveDesignDataSourcePreferences preferences = context.GetService<PreferenceManager>().GetPreference<LiveDesignDataSourcePreferences>();
                m_isLicenseOK = ClientAutomationCommon.Core.License.Check(preferences.License, LiveDesignDataSourceContext.LicenseProjectName);
            })); ;
        }

        /// <summary>
        /// Stores the context before the base runs, so parameter building during this run can reach
        /// the preferences.
        /// </summary>
        protected override void ExecuteCore(AnalysisApplication context)
        {
            CurrentServiceProvider = context;
            base.ExecuteCore(context);
        }

        protected override System.Collections.Generic.IEnumerable<object> ExecuteAndPromptCore(AnalysisApplication context)
        {
            CurrentServiceProvider = context;
            return base.ExecuteAndPromptCore(context);
        }

        /// <summary>
        /// Null until one of the execution methods sets it. While it is null, AddScriptParameters
        /// adds nothing.
        /// </summary>
        private IServiceProvider CurrentServiceProvider { get; set; }

        /// <summary>
        /// Ignores the context and always turns debug mode off.
        /// </summary>
        protected override void SetDebugMode(AnalysisApplication context)
        {
            m_debugMode = false;
        }

        /// <summary>
        /// Sets "tempFolder" to the validated temp folder from the preferences. A value already
        /// under that key is overwritten, and otherwise the key is added. Nothing is changed when
        /// there is no stored provider or no preferences.
        /// </summary>
        protected override void AddScriptParameters(Spotfire.Dxp.Application.Document document, Dictionary<string, object> parameters)
        {
            string argumentName = "tempFolder";

            if (CurrentServiceProvider != null)
            {
                LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(CurrentServiceProvider);
                if (preferences != null)
                {
                    // The configured folder goes through TempPathUtils before it is passed to the
                    // script, so the script receives the validated path, not the raw preference
                    // value.
                    string tempFolder = TempPathUtils.ValidateAndGetTempFolder(preferences.TempFolder);
                    
                    if (parameters.TryGetValue(argumentName, out object value))
                        parameters[argumentName] = tempFolder;
                    else
                        parameters.Add(argumentName, tempFolder);
                }
            }
        }
    }
}
