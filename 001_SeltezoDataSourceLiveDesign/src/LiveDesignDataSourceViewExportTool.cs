/*
 * Builds a JSON snapshot of the LiveDesign data sources behind the open document's tables and
 * stores it in a document-level string data property. Each table that passes
 * IsLiveDesignRelatedDataTable and yields a non-null data source becomes a
 * LiveDesignDataSourceExportView, keyed by table name. The tool is hidden, never prompts, and is
 * enabled only when the license manager reports the licensed function. Any exception is logged and
 * swallowed.
 */
namespace Seltezo.DataSource.LiveDesign
{
    using Newtonsoft.Json;
    using Spotfire.Dxp.Application;
    using Spotfire.Dxp.Application.Extension;
    using Spotfire.Dxp.Data;
    using Spotfire.Dxp.Framework.License;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Logger = log4net.ILog;
    using LogManager = log4net.LogManager;
    using Seltezo.DataSource.LiveDesign.Utils;

    public class LiveDesignDataSourceViewExportTool : CustomTool<AnalysisApplication>
    {
        /// <summary>
        ///   The logger of this tool.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(typeof(LiveDesignDataSourceViewExportTool));
        /// <summary>
        /// Name of the document property that receives the serialized views, created with the
        /// IsXMetadata attribute.
        /// </summary>
        private static readonly string LiveDesignDataSourceExportedViewsPropertyName = "LiveDesign.Extensions.DataSourceViews";

        public LiveDesignDataSourceViewExportTool() : base("LiveDesign DataSource Views Export tool")
        {
        }

        protected override bool GetSupportsPromptingCore()
        {
            return false;
        }

        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            return context.GetService<LicenseManager>().IsEnabled(LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction);
        }

        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            return false;
        }

        protected override void ExecuteCore(AnalysisApplication context)
        {
            try
            {
                var dataSourceViews = new Dictionary<string, LiveDesignDataSourceExportView>();
                // With no document data or no tables, the dictionary stays empty and serializes to
                // "{}".
                if (context.Document != null && context.Document.Data != null &&
                    context.Document.Data.Tables != null &&
                    context.Document.Data.Tables.Count > 0)
                {
                    foreach (var dt in context.Document.Data.Tables.Where(dt => dt.IsLiveDesignRelatedDataTable()))
                    {
                        var dataSource = dt.GetLiveDesignDataSource();
                        if (dataSource != null)
                        {
                            var dataSourceView = new LiveDesignDataSourceExportView(dataSource);
                            // Dictionary.Add throws on a repeated key, which would send the whole
                            // export to the catch block.
                            dataSourceViews.Add(dt.Name, dataSourceView);
                        }

                    }

                }
                
                var serialized = JsonConvert.SerializeObject(dataSourceViews);
                // The serialized text only seeds a newly created property, and an existing one
                // keeps its old value.
                var property = context.Document.GetOrCreateDataProperty(
                    LiveDesignDataSourceExportedViewsPropertyName,
                    DataType.String,
                    serialized,
                    DataPropertyClass.Document,
                    DataPropertyAttributes.IsXMetadata,
                    "");
                    
                // The property is therefore overwritten on every run.
                property.Value = serialized;
            }
            catch (Exception e)
            {
                Logger.Error("Error while exporting LiveDesign DataSource views", e);
            }
        }
    }
}
