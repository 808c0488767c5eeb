/*
 * Copies a snapshot of the connector's settings into the open analysis as a JSON string in a
 * document property. ExecuteCore collects values from LiveDesignDataSourceContext (the
 * preferences, the default image import options, the default destination table and a license
 * check) plus the assembly version into a dictionary. It serializes that dictionary with Json.NET
 * and writes the result to the property, creating the property if needed. The tool never prompts
 * and is never visible, and its enabled state follows the license manager.
 */
using System;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.License;
using Seltezo.DataSource.LiveDesign.Utils;

namespace Seltezo.DataSource.LiveDesign.Preferences
{
    public class LiveDesignDataSourcePreferenceExportTool : CustomTool<AnalysisApplication>
    {
        /// <summary>
        /// Name of the document property that receives the JSON. A String property with this name
        /// is created on the first export and overwritten on each later one.
        /// </summary>
        private static readonly string LiveDesignDataSourcePreferenceExportPropertyName = "LiveDesign.Extensions.Preferences";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourcePreferenceExportTool));

        public LiveDesignDataSourcePreferenceExportTool()
            : base("LiveDesign Connector Preferences Export tool")
        {
        }

        public LiveDesignDataSourcePreferenceExportTool(string menuText) : base(menuText)
        {
        }

        protected override void ExecuteCore(AnalysisApplication context)
        {
            Logger.Info($"Exporting preferences to current document");

            try
            {
                // With no open document there is nowhere to write, so the export is skipped with a
                // warning.
                if (context.Document != null)
                {
                    // Keys are fixed strings. Add throws on a duplicate key, and the catch below
                    // would log it, leaving the property unchanged.
                    Dictionary<string, object> jsonExportObject = new Dictionary<string, object>();
                    LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(context);
                    ImageImportOptions defaultImages = LiveDesignDataSourceContext.GetDefaultImageImportOptions(context);
                    jsonExportObject.Add("DefaultLibraryPath", preferences.DefaultLibraryPath);
                    jsonExportObject.Add("GenerateLiveReportImage", defaultImages.ImportLiveReportImage);
                    jsonExportObject.Add("GenerateMolFile", defaultImages.ImportMolFile);
                    jsonExportObject.Add("GeneratePNG", defaultImages.ImportPNG);
                    jsonExportObject.Add("GenerateSmiles", defaultImages.ImportSmiles);
                    jsonExportObject.Add("GenerateInChi", defaultImages.ImportInChi);
                    // Version.ToString() gives all four parts of the connector assembly's version.
                    jsonExportObject.Add("Version", typeof(LiveDesignDataSourcePreferenceExportTool).Assembly.GetName().Version.ToString());
                    jsonExportObject.Add("DefaultExportDataTableName", LiveDesignDataSourceContext.DefaultDestinationTable);
                    jsonExportObject.Add("AutoLoadTemplate", preferences.GadgetAutoLoadTemplate);
                    // Both the license check's boolean and its out message are exported, so the
                    // message appears alongside the result.
                    bool result = LiveDesignDataSourceContext.CheckLicense(context, out string message, true);
                    jsonExportObject.Add("IsLicensed", result);
                    jsonExportObject.Add("LicenseMessage", message);
                    // The property is fetched or created before serializing, so if serialization
                    // throws, the property keeps its previous value.
                    DataProperty documentProperty = context.Document.GetOrCreateDataProperty(LiveDesignDataSourcePreferenceExportPropertyName, DataType.String);
                    string serializedPreferencesExport = JsonConvert.SerializeObject(jsonExportObject);
                    Logger.Debug($"LiveDesign Exported Preferences : {serializedPreferencesExport}");
                    documentProperty.Value = serializedPreferencesExport;
                }
                else
                {
                    Logger.Warn($"No document during exporting LD preferences. Please retry after a document has been opened");
                }
            }
            catch (Exception exception)
            {
                // Any failure is logged and swallowed, so the command never raises an error to its
                // caller.
                Logger.Error("Error while exporting preferences to document property", exception);
            }
        }

        protected override bool GetSupportsPromptingCore()
        {
            return false;
        }

        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            // Enabled only when the license manager reports the LiveDesign data source function as
            // enabled.
            return context.GetService<LicenseManager>().IsEnabled(LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction);
        }

        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            // Always hidden, whatever the license state.
            return false;
        }
    }
}
