/*
 * Registers the six table properties written on imported tables, keyed by property name, and
 * defines the base property type that writes and reads them. Name-based lookups return an empty
 * string, or do nothing, for names not in the registry. The base type takes model values from the
 * property tagged with a matching LinkedLiveDesignDataTablePropertyAttribute and reads table
 * values after making sure the document-level property exists. ChemicalImportFormat is the one
 * entry backed by a subclass that overrides both.
 */
using Seltezo.DataSource.LiveDesign.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Spotfire.Dxp.Data;

using LDDataTable = Spotfire.Dxp.Data.DataTable;

using Document = Spotfire.Dxp.Application.Document;
namespace Seltezo.DataSource.LiveDesign.DataTables
{
    /// <summary>
    /// This class should be used to be certain that all datatable properties are correctly created on *ALL* import
    /// </summary>
    public class LiveDesignDataTablePropertiesHelper
    {
        public const string LiveReportIdPropertyName = "LiveReportId";
        public const string LiveReportNamePropertyName = "LiveReportName";
        public const string LiveDesignProjectIdPropertyName = "ProjectId";
        public const string LiveDesignProjectNamePropertyName = "ProjectName";
        public const string LiveDesignChemicalImportFormatPropertyName = "ChemicalImportFormat";
        public const string LiveDesignGeneratedByPropertyName = "GeneratedBy";


        /// <summary>
        /// Each key equals the entry's Name; the two id properties default to "0" and the rest
        /// default to an empty string.
        /// </summary>
        private static readonly Dictionary<string, LiveDesignDataTableProperty> _properties = new Dictionary<string, LiveDesignDataTableProperty>()
        {
            { LiveDesignGeneratedByPropertyName, new LiveDesignDataTableProperty(LiveDesignGeneratedByPropertyName) },
            { LiveReportIdPropertyName, new LiveDesignDataTableProperty(LiveReportIdPropertyName, "0") },
            { LiveReportNamePropertyName, new LiveDesignDataTableProperty(LiveReportNamePropertyName) },
            { LiveDesignProjectIdPropertyName, new LiveDesignDataTableProperty(LiveDesignProjectIdPropertyName, "0") },
            { LiveDesignProjectNamePropertyName, new LiveDesignDataTableProperty(LiveDesignProjectNamePropertyName) },
            { LiveDesignChemicalImportFormatPropertyName, new LiveDesignChemicalImportFormatDataTableProperty() },
        };

        public static IEnumerable<LiveDesignDataTableProperty> Properties 
        { 
            get { return _properties.Values; } 
        }

        /// <summary>
        /// Dispatches to the entry's virtual reader, so for ChemicalImportFormat the value is
        /// recomputed from the columns and written back onto the table.
        /// </summary>
        public static string GetLiveDesignDataTablePropertyValue(Document currentDocument, LDDataTable dataTable, string dataTablePropertyName)
        {
            if (_properties.TryGetValue(dataTablePropertyName, out var property))
            {
                return property.GetValueFromDataTable(currentDocument, dataTable);
            }
            return String.Empty;
        }

        /// <summary>
        /// An unknown name is ignored silently, with no property written.
        /// </summary>
        public static void SetPropertyValue(Document currentDocument, LDDataTable dataTable, string propertyName, string value)
        {
            if (_properties.TryGetValue(propertyName, out var property))
            {
                property.SetDataTableProperty(currentDocument, dataTable, value);
            }
        }
    }

    /// <summary>
    /// A string-typed, column-class property identified by Name; DefaultValue is what readers get
    /// when the table holds no value.
    /// </summary>
    public class LiveDesignDataTableProperty
    {
        public LiveDesignDataTableProperty(string dataTablePropertyName, string defaultValue = "")
        {
            Name = dataTablePropertyName;
            DefaultValue = defaultValue;
        }

        public string DefaultValue { get; }
        public string Name { get; }

        /// <summary>
        /// Set the corresponding data table property using value from model 
        /// </summary>
        /// <param name="currentDocument"></param>
        /// <param name="dataTable"></param>
        /// <param name="source"></param>
        public virtual void SetDataTableProperty(Document currentDocument, LDDataTable dataTable, ImportLiveDesignReportModel source)
        {
            // Virtual dispatch means a subclass's GetValueFromImportModel supplies the value, as
            // for ChemicalImportFormat.
            string value = GetValueFromImportModel(source);
            SetDataTableProperty(currentDocument, dataTable, value);
        }

        /// <summary>
        /// Set or update the corresponding data table property using given value
        /// </summary>
        /// <param name="currentDocument"></param>
        /// <param name="dataTable"></param>
        /// <param name="value"></param>
        public virtual void SetDataTableProperty(Document currentDocument, LDDataTable dataTable, string value)
        {
            // Always stored as a String, whatever the type of the source model value.
            Utils.DocumentExtensions.SetDataTableProperty(currentDocument, dataTable, Name, DataType.String, value);
        }

        /// <summary>
        /// Get the corresponding datatable property from import model properties 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual string GetValueFromImportModel(ImportLiveDesignReportModel model)
        {
            // by default, look for the ImportLiveDesignReportModel property linked to Name and retrieve its value as a string
            var modelProperty = typeof(ImportLiveDesignReportModel)
                                .GetProperties()
                                .FirstOrDefault(p => p.GetCustomAttributes<LinkedLiveDesignDataTablePropertyAttribute>().Any(a => a.Name == Name));
            // Only the first model property whose link attribute Name matches is used; no match
            // gives an empty string.
            if(modelProperty != null)
            {
                // A non-null value is converted with ToString, so a number 42 is stored as "42".
                var value = modelProperty.GetValue(model);
                if(value == null)
                {
                    return string.Empty;
                }

                return value.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Get the value of the datatable property from the datatable
        /// </summary>
        /// <param name="currentDocument"></param>
        /// <param name="dataTable"></param>
        public virtual string GetValueFromDataTable(Document currentDocument, LDDataTable dataTable)
        {
            // Creates the document-level property, with DefaultValue, if it does not already
            // exist; the returned property is not used.
            _ = Utils.DocumentExtensions.GetOrCreateDataProperty(currentDocument, Name, DataType.String, DefaultValue, DataPropertyClass.Column, DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPersistent, "");
            // A missing or null value yields DefaultValue, for example "0" for LiveReportId.
            if (!dataTable.Properties.HasPropertyValue(Name)|| dataTable.Properties.GetProperty(Name) == null)
            {
                return DefaultValue;
            }
            return dataTable.Properties.GetProperty(Name).ToString();
        }
    }
}
