using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// Command to export custom preferences as a document property.
    /// </summary>
    public class LiveDesignDataSourcePreferenceExportTool : CustomTool<AnalysisApplication>
    {
        /// <summary>
        /// Name of the document property set by this tool.
        /// </summary>
        private static readonly string LiveDesignDataSourcePreferenceExportPropertyName =
            "LiveDesign.Extensions.Preferences";

        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(typeof(LiveDesignDataSourcePreferenceExportTool));

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDesignDataSourcePreferenceExportTool" /> class.
        /// </summary>
        public LiveDesignDataSourcePreferenceExportTool() : base("Live Design Connector Preferences Export tool")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDesignDataSourcePreferenceExportTool" /> class.
        /// </summary>
        /// <param name="menuText">Menu text to use.</param>
        public LiveDesignDataSourcePreferenceExportTool(string menuText) : base(menuText)
        {
        }

        /// <summary>
        /// Execute the action of the tool.
        /// </summary>
        /// <param name="context">Analysis context.</param>
        protected override void ExecuteCore(AnalysisApplication context)
        {
            // The whole body is wrapped so that any failure is only logged. The tool never throws
            // to the host, and a failed run leaves the property as it was or only partly written.
            Logger.Info("Exporting preferences to current document");
            try
            {
                // Without an open document there is nowhere to store the property, so the run only
                // logs a warning and writes nothing.
                if (context.Document != null)
                {
                    // Map used to gather the preferences to export and serialize to document property
                    var preferencesToExport = new Dictionary<string, object>();

                    // Retrieve tool preferences
                    LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(context);
                    // These dictionary keys become the JSON member names that readers of the
                    // property rely on. Add throws on a duplicate key, which the catch below turns
                    // into a logged error with no value set.
                    preferencesToExport.Add("DefaultLibraryPath", preferences.DefaultLibraryPath);
                    preferencesToExport.Add("DefaultPageTitle", preferences.DefaultPageTitle);

                    // Retrieve imports preferences
                    ImageImportOptions importOptions = LiveDesignDataSourceContext.GetDefaultImageImportOptions(context);
                    // The Generate* flags are read from the default image import options, not from
                    // the Generate* preferences. Their JSON names keep the Generate prefix while
                    // the values come from the Import* members.
                    preferencesToExport.Add("GenerateLiveReportImage", importOptions.ImportLiveReportImage);
                    preferencesToExport.Add("GenerateMolFile", importOptions.ImportMolFile);
                    preferencesToExport.Add("GeneratePNG", importOptions.ImportPNG);
                    preferencesToExport.Add("GenerateSmiles", importOptions.ImportSmiles);
                    preferencesToExport.Add("GenerateInChi", importOptions.ImportInChi);

                    // Tool version
                    preferencesToExport.Add("Version",
                        typeof(LiveDesignDataSourcePreferenceExportTool).Assembly.GetName().Version.ToString());

                    // Default export table name
                    preferencesToExport.Add("DefaultExportDataTableName",
                        LiveDesignDataSourceContext.DefaultDestinationTable);

                    // Search for property
                    DataProperty preferenceExport;
                    // The property is looked up first and created only when missing. Repeated runs
                    // overwrite the same document property instead of adding it again.
                    if (!context.Document.Data.Properties.TryGetProperty(DataPropertyClass.Document,
                        LiveDesignDataSourcePreferenceExportPropertyName, out preferenceExport))
                    {
                        // Create property if doesn't exists
                        preferenceExport = DataProperty.CreateCustomPrototype(
                            LiveDesignDataSourcePreferenceExportPropertyName, DataType.String,
                            DataProperty.DefaultAttributes);
                        // It is created as a String property so that it can hold the serialized
                        // JSON text.
                        context.Document.Data.Properties.AddProperty(DataPropertyClass.Document, preferenceExport);
                    }

                    // Serialize to JSON and set property value
                    string value = JsonConvert.SerializeObject(preferencesToExport);
                    Logger.Debug("LiveDesign Exported Preferences : " + value);
                    // The value is assigned last. If serialization fails, a newly added property
                    // stays registered on the document without this value.
                    preferenceExport.Value = value;
                }
                else
                {
                    Logger.Warn(
                        "No document during exporting LD preferences. Please retry after a document has been opened");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while exporting preferences to document property", e);
            }
        }

        /// <summary>
        /// Gets whether or not the tool should be able to have its preferences before executing.
        /// </summary>
        /// <returns>Whether or not the tool should be able to have its preferences before executing.</returns>
        protected override bool GetSupportsPromptingCore()
        {
            return false;
        }

        /// <summary>
        /// Gets whether the tool is enabled.
        /// </summary>
        /// <param name="context">Analysis context.</param>
        /// <returns>Tells if tool should be enabled or not.</returns>
        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            // The tool is enabled only while the licensed function is enabled in the license
            // manager.
            return context.GetService<Spotfire.Dxp.Framework.License.LicenseManager>()
                .IsEnabled(LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction);
        }

        /// <summary>
        /// Gets whether the tool is visible.
        /// </summary>
        /// <param name="context">Analysis context.</param>
        /// <returns>Tells if tool should be visible or not.</returns>
        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            // never seen
            return false;
        }
    }
}
