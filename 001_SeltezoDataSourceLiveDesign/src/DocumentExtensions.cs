/*
 * Extension methods that keep the LiveDesign connector's settings in Spotfire document properties
 * and read them back. The connection setting is a Base64 string of UTF-8 JSON that is decoded into
 * a LiveDesignDataSourceModel, with defaults filled in for the destination table and server URL.
 * Five boolean document properties record which chemical formats and images to import; they are
 * created from application defaults and later overwritten from a data source or a model. An
 * execution-context string property marks whether the connector runs from the JavaScript API. Most
 * readers call HasProperty or GetOrCreateDataProperty first, so lookups find a property before
 * indexing it.
 */
using log4net;
using Newtonsoft.Json;
using Seltezo.DataSource.LiveDesign.Models;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.Services;
using System;
using System.Linq;
using System.Text;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    public static class DocumentExtensions
    {
        public static bool HasProperty(this Document document, string propertyName, DataPropertyClass propertyClass = DataPropertyClass.Document)
        {
            // Any exception from the lookup is swallowed and reported as a missing property.
            try
            {
                return document.Data.Properties.ContainsProperty(propertyClass, propertyName);
            }
            catch { }
            return false;
        }

        private static ILog Logger = LogManager.GetLogger(typeof(DocumentExtensions));
        /// <summary>
        /// Document property holding the serialized connection model read by
        /// GetOrCreateLiveDesignDataSourcePromptModel.
        /// </summary>
        public static string SeltezoLiveDesignConnectionDocumentPropertyName = "Seltezo.LiveDesign.ConnectionString";
        public static string SeltezoLiveDesignExecutionContextDocumentPropertyName = "Seltezo.LiveDesign.ExecutionContext";

        /// <summary>
        /// Names of the five boolean document properties recording which formats to import.
        /// </summary>
        public static string SeltezoLiveDesignImportSmilesPropertyName = "LDConnectorImportSMILES";
        public static string SeltezoLiveDesignImportMolFilePropertyName = "LDConnectorImportMolFile";
        public static string SeltezoLiveDesignImportInChiPropertyName = "LDConnectorImportInChi";
        public static string SeltezoLiveDesignImportPNGPropertyName = "LDConnectorImportPNG";
        public static string SeltezoLiveDesignImportLiveReportImagePropertyName = "LDConnectorImportLiveReportImage";

        public static LiveDesignDataSourceModel GetOrCreateLiveDesignDataSourcePromptModel(this Document document)
        {
            // The context is initialised first because the default destination table and server
            // URL used below come from it.
            LiveDesignDataSourceContext.Init(document);

            LiveDesignDataSourceModel model = null;
            // Check if a Connection url and id is stored in Current Document Properties
            if (document.HasProperty(SeltezoLiveDesignConnectionDocumentPropertyName, DataPropertyClass.Document))
            {
                object serializedExistingModel = document.Properties[SeltezoLiveDesignConnectionDocumentPropertyName];
                // The stored value is decoded from Base64 and then read as UTF-8 text holding the
                // model's JSON.
                string deserializedModelString = Encoding.UTF8.GetString(Convert.FromBase64String(serializedExistingModel.ToString()));
                try
                {
                    // A JSON null yields a fresh model instead of null; malformed JSON is caught
                    // below and also resets to a fresh model.
                    model = JsonConvert.DeserializeObject<LiveDesignDataSourceModel>(deserializedModelString) ?? new LiveDesignDataSourceModel();
                }
                catch (Exception e)
                {
                    Logger.Warn("Error when deserialiazing existing model, reset of the model", e);
                    model = new LiveDesignDataSourceModel();
                }
            }
            else
            {
                model = new LiveDesignDataSourceModel();
            }
            Logger.Debug(string.Format("Model obtained :\n{0}", model));
            // A destination table already in the stored model wins; only a blank one is filled
            // from the document's active table.
            if (document.ActiveDataTableReference != null && string.IsNullOrWhiteSpace(model.DestinationDataTable))
                model.DestinationDataTable = document.ActiveDataTableReference.Name;
            Logger.Debug(string.Format("Model after modification of destination data table :\n{0}", model));
            // A blank server URL falls back to the context default, so the returned model always
            // carries a URL unless that default is blank too.
            if (string.IsNullOrWhiteSpace(model.LiveDesignServerUrl))
                model.LiveDesignServerUrl = LiveDesignDataSourceContext.DefaultLiveDesignServerUrl;

            return model;
        }

        /// <summary>
        /// Create Connector execution context property in document if it does not exist
        /// </summary>
        /// <param name="document">The document</param>
        public static void CreateLiveDesignDataSourceExecutionContextProperty(this Document document)
        {
            // Creates the property only once, with an empty string value; an existing value is
            // left as it is.
            if (!document.HasProperty(SeltezoLiveDesignExecutionContextDocumentPropertyName, DataPropertyClass.Document))
            {
                DataProperty prop = DataProperty.CreateCustomPrototype(SeltezoLiveDesignExecutionContextDocumentPropertyName, DataType.String, DataProperty.DefaultAttributes);
                prop.Value = string.Empty;
                document.Data.Properties.AddProperty(DataPropertyClass.Document, prop);
            }
        }

        /// <summary>
        /// Check if the execution context is from Spotfire Javascript API
        /// </summary>
        /// <param name="document">The current document</param>
        /// <returns>true if the execution context is from Javascript API, false otherwise</returns>
        public static bool IsExecutedFromJavascript(this Document document)
        {
            // Ensures the property exists before it is indexed. The comparison ignores case, so
            // "JavaScript" counts, while the empty default gives false.
            document.CreateLiveDesignDataSourceExecutionContextProperty();

            var executionContextValue = document.Properties[SeltezoLiveDesignExecutionContextDocumentPropertyName];
            return executionContextValue.ToString().ToLower() == "javascript";
        }

        public static DataProperty GetDataProperty(this Document document, string propertyName, DataType propertyType, DataPropertyClass propertyClass = DataPropertyClass.Document)
        {
            if (!document.HasProperty(propertyName, propertyClass))
            {
                return null;
            }
            return document.Data.Properties.GetProperty(propertyClass, propertyName);
        }

        /// <summary>
        /// An existing property is returned unchanged, so initialValue and attributes only apply on
        /// creation; a null initialValue keeps the prototype's default value.
        /// </summary>
        public static DataProperty GetOrCreateDataProperty(this Document document, string propertyName, DataType propertyType, object initialValue = null, DataPropertyClass propertyClass = DataPropertyClass.Document,
            DataPropertyAttributes? attributes = null, string description = "")
        {
            if (!document.HasProperty(propertyName, propertyClass))
            {
                Logger.Debug("Create property " + propertyName + " for document");
                DataProperty prop = DataProperty.CreateCustomPrototype(propertyName, propertyType, attributes ?? DataProperty.DefaultAttributes);
                if (initialValue != null)
                    prop.Value = initialValue;
                document.Data.Properties.AddProperty(propertyClass, prop);
            }
            return document.Data.Properties.GetProperty(propertyClass, propertyName);
        }

        /// <summary>
        /// The connector's document properties: execution context and the image-import choices,
        /// these starting from the current defaults. The connection property is left to be created
        /// where a model is saved: until then the prompt model reader starts from a new model.
        /// </summary>
        public static void CreateLiveDesignConnectorDocumentProperties(this Document document)
        {
            // Because GetOrCreateDataProperty never overwrites, these defaults only seed
            // properties that are missing and leave saved choices untouched.
            ImageImportOptions defaults = LiveDesignDataSourceContext.GetDefaultImageImportOptions(document.GetService<AnalysisApplication>());
            document.CreateLiveDesignDataSourceExecutionContextProperty();
            document.GetOrCreateDataProperty(SeltezoLiveDesignImportMolFilePropertyName, DataType.Boolean, defaults.ImportMolFile);
            document.GetOrCreateDataProperty(SeltezoLiveDesignImportInChiPropertyName, DataType.Boolean, defaults.ImportInChi);
            document.GetOrCreateDataProperty(SeltezoLiveDesignImportSmilesPropertyName, DataType.Boolean, defaults.ImportSmiles);
            document.GetOrCreateDataProperty(SeltezoLiveDesignImportPNGPropertyName, DataType.Boolean, defaults.ImportPNG);
            document.GetOrCreateDataProperty(SeltezoLiveDesignImportLiveReportImagePropertyName, DataType.Boolean, defaults.ImportLiveReportImage);
        }

        /// <summary>
        /// The LiveDesign source of the document's LiveReport table (one of the tables the connector
        /// imports reports into).
        /// </summary>
        public static bool TryGetLiveReportDataSourceForTemplate(this Document document, AnalysisApplication application, out LiveDesignDataSource dataSource)
        {
            // Only tables whose names appear in the application's list are considered; the first
            // one, in document order, that has a LiveDesign source is chosen.
            var possibleTables = application.GetPossibleDataTables();
            dataSource = document.Data.Tables.Where(t => possibleTables.Contains(t.Name))
                .Select(t => t.GetLiveDesignDataSource()).FirstOrDefault(d => d != null);
            return dataSource != null;
        }

        /// <summary>
        /// A template is a document holding a LiveReport table; its id is the LiveReport's.
        /// </summary>
        public static bool IsLiveDesignTemplate(this Document document, out int templateId)
        {
            templateId = 0;
            // templateId stays 0 unless a source is found and its report parses as an integer: a
            // report "1234" gives 1234, while a non-numeric report returns false.
            return document.TryGetLiveReportDataSourceForTemplate(document.GetService<AnalysisApplication>(), out var dataSource)
                && int.TryParse(dataSource.LiveDesignReport, out templateId);
        }

        public static void SetDataTableProperty(this Document document, DataTable table, string propertyName, DataType propertyType, object value)
        {
            // The property is first registered at DataTable class on the document, so the table
            // can hold a value of that name and type.
            document.GetOrCreateDataProperty(propertyName, propertyType, null, DataPropertyClass.DataTable);

            // A property already on the table gets its value set directly; otherwise the value is
            // set through the table's property collection by name.
            DataProperty prop = table.Properties.GetProperty(propertyName) as DataProperty;
            if (prop != null)
            {
                prop.Value = value;
            }
            else
            {
                table.Properties.SetProperty(propertyName, value);

            }
        }

        /// <summary>
        /// Copies the data source's five format choices into the document properties, creating any
        /// that are missing.
        /// </summary>
        public static void SaveImportImagesProperties(this Document document, LiveDesignDataSource dataSource)
        {
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportMolFilePropertyName,
                            DataType.Boolean).Value = dataSource.GenerateMolFile;
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportInChiPropertyName,
                             DataType.Boolean).Value = dataSource.GenerateInChi;
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportSmilesPropertyName,
                            DataType.Boolean).Value = dataSource.GenerateSmiles;
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportPNGPropertyName,
                            DataType.Boolean).Value = dataSource.GeneratePNG;
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportLiveReportImagePropertyName,
                            DataType.Boolean).Value = dataSource.GenerateLiveReportImage;
        }

        /// <summary>
        /// Same five properties as the overload above, taken from a prompt model instead of a data
        /// source.
        /// </summary>
        public static void SaveImportImagesProperties(this Document document, LiveDesignDataSourceModel model)
        {
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportMolFilePropertyName,
                            DataType.Boolean).Value = model.GenerateMolFile;
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportInChiPropertyName,
                             DataType.Boolean).Value = model.GenerateInChi;
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportSmilesPropertyName,
                            DataType.Boolean).Value = model.GenerateSmiles;
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportPNGPropertyName,
                            DataType.Boolean).Value = model.GeneratePNG;
            document.GetOrCreateDataProperty(
                            SeltezoLiveDesignImportLiveReportImagePropertyName,
                            DataType.Boolean).Value = model.GenerateLiveReportImage;
        }
    }
}
