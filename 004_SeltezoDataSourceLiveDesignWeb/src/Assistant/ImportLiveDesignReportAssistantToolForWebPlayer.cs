/*
 * Registers a menu tool under a custom category that supports prompting and is enabled only when
 * the license check on the application passes. When run, it reads the saved LiveDesign
 * preferences. It yields one import model prefilled with server URL, version, credentials,
 * save-password flag and Python version. The model also carries the application itself, which the
 * wizard pages later use to reach services and the application thread.
 */
using Seltezo.DataSource.LiveDesign.Assistant;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.LiveDesign.Client;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Seltezo.DataSource.LiveDesign.Web.Assistant
{
    public class ImportLiveDesignReportAssistantToolForWebPlayer : CustomTool<AnalysisApplication>
    {
        public ImportLiveDesignReportAssistantToolForWebPlayer() : base(
            "Import LiveDesign Report Assistant", LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction, MenuCategory.CreateCustom(new string[] { "Seltezo" }))
        {
        }

        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            return LiveDesignDataSourceContext.CheckLicense(context, true);
        }

        protected override bool GetSupportsPromptingCore()
        {
            return true;
        }

        protected override IEnumerable<Object> ExecuteAndPromptCore(AnalysisApplication context)
        {
            // Because the method yields, preferences are read only when the caller enumerates the
            // result.
            LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(context);
            ImportLiveDesignReportModel model = new ImportLiveDesignReportModel
            {
                LiveDesignServerUrl = preferences.LiveDesignServerUrl,
                LiveDesignVersion = preferences.LiveDesignVersion,
                Login = preferences.Login,
                Password = preferences.Password,
                SavePassword = preferences.SavePassword,
                PythonVersion = preferences.PythonVersion,
                Application = context
            };
            yield return model;
        }
    }
}
