/*
 * Works out the ChemicalImportFormat table property as a comma-separated list of structure
 * formats, in two ways. From the import model it collects the attribute names of flagged bool
 * properties that are true. From an existing table it checks which structure columns are present
 * and also writes the resulting list back onto the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using LDDataTable = Spotfire.Dxp.Data.DataTable;

using Document = Spotfire.Dxp.Application.Document;
using Seltezo.DataSource.LiveDesign.Models;

namespace Seltezo.DataSource.LiveDesign.DataTables
{
    public class LiveDesignChemicalImportFormatDataTableProperty : LiveDesignDataTableProperty
    {
        public LiveDesignChemicalImportFormatDataTableProperty() : base("ChemicalImportFormat")
        {

        }

        public override string GetValueFromImportModel(ImportLiveDesignReportModel model)
        {
            var properties = typeof(ImportLiveDesignReportModel).GetProperties();
            var importFormats = new List<string>();
            // Only model properties carrying ChemicalImportFormatAttribute take part; all others
            // are ignored.
            var checkedProperties = properties.Where(pi => pi.CustomAttributes.Any(cad => cad.AttributeType == typeof(ChemicalImportFormatAttribute)));

            foreach (var checkedProperty in checkedProperties)
            {
                var format = checkedProperty.GetCustomAttribute(typeof(ChemicalImportFormatAttribute)) as ChemicalImportFormatAttribute;
                if (format == null)
                {
                    continue;
                }
                // Only a boxed bool equal to true counts, so null or non-bool values are skipped.
                var shouldInsertFormat = checkedProperty.GetValue(model) is bool isChecked && isChecked;

                if (shouldInsertFormat)
                {
                    importFormats.Add(format.Name);
                }
            }
            // With two true flags whose attributes are named A and B, the result is "A,B"; with
            // none it is an empty string.
            return string.Join(",", importFormats);
        }

        public override string GetValueFromDataTable(Document currentDocument, LDDataTable dataTable)
        {
            List<string> importFormats = new List<string>();
            // Formats are appended in this fixed order; for example, a table with SMILES and PNG
            // columns yields "PNG,Smiles".
            if (dataTable.Columns.TryGetValue("Structure <MOLFILE>", out _))
            {
                importFormats.Add("MolFile");
            }
            if (dataTable.Columns.TryGetValue("Structure <PNG>", out _))
            {
                importFormats.Add("PNG");
            }
            if (dataTable.Columns.TryGetValue("Structure <SMILES>", out _))
            {
                importFormats.Add("Smiles");
            }
            if (dataTable.Columns.TryGetValue("Structure <InChi>", out _))
            {
                importFormats.Add("InChi");
            }
            if (dataTable.Columns.TryGetValue("Structure <LiveReport Image>", out _))
            {
                importFormats.Add("LiveReportImage");
            }

            string value = string.Join(",", importFormats);
            // Reading therefore also stores the value on the table, even when it is an empty
            // string.
            Utils.DocumentExtensions.SetDataTableProperty(currentDocument, dataTable, Name, Spotfire.Dxp.Data.DataType.String, value);
            return value;
        }

        
    }
}
