/*
 * Extension methods that read and write per-column properties on Spotfire data columns: whether a
 * column is a tags column, the freeform column id stored on it, and a description. Both setters
 * register the property on the document with GetOrCreateDataProperty before setting the value on
 * the column. The freeform id setter and the match check act only on tags columns.
 */
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;
using System;

using Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    public static class DataColumnExtensions
    {
        /// <summary>
        /// Identifies LiveDesign-associated tag columns
        /// </summary>
        public static bool IsTagsColumn(this DataColumn dataColumn)
        {
            // Only a DataColumnType value counts, so a null or a value of another type gives
            // false.
            if (dataColumn.Properties["ColumnType"] is DataColumnType ct)
                return ct == DataColumnType.Tags;

            return false;
        }

        /// <summary>
        /// Gets a LiveDesign free form column ID corresponding to the tags of which the free form tags column would be
        /// </summary>
        public static bool TryGetFreeformColumnId(this DataColumn dataColumn, out string freeformColumnId)
        {
            // The id is found only when the property exists and holds a non-blank string, so a
            // whitespace-only id counts as absent and the out value is null.
            bool found = dataColumn.Properties.PropertyExists(FreeformColumnExtensions.FreeformColumnIdDataColumnPropertyName) &&
                dataColumn.Properties[FreeformColumnExtensions.FreeformColumnIdDataColumnPropertyName] != null &&
                dataColumn.Properties[FreeformColumnExtensions.FreeformColumnIdDataColumnPropertyName] is string value &&
                !string.IsNullOrWhiteSpace(value);

            freeformColumnId = found ? dataColumn.Properties[FreeformColumnExtensions.FreeformColumnIdDataColumnPropertyName].ToString() : null;

            return found;
        }

        public static bool IsCorrespondingToFreeformColumnTags(this DataColumn dataColumn,
            FreeformColumn freeformColumn)
        {
            // Unlike TryGetFreeformColumnId, this needs a tags column and has no blank check. It
            // compares the stored string exactly, so an id that differs only in case or whitespace
            // does not match.
            if (IsTagsColumn(dataColumn))
            {
                if(dataColumn.Properties.PropertyExists(FreeformColumnExtensions.FreeformColumnIdDataColumnPropertyName) &&
                    dataColumn.Properties[FreeformColumnExtensions.FreeformColumnIdDataColumnPropertyName] != null &&
                    dataColumn.Properties[FreeformColumnExtensions.FreeformColumnIdDataColumnPropertyName] is string value)
                {
                    return (value == freeformColumn.Id);
                }
            }

            return false;
        }

        public static void SetFreeformColumnId(this DataColumn tagsDataColumn, AnalysisApplication app, string freeformColumnId)
        {
            // Columns that are not tags columns are left unchanged, and the caller gets no signal
            // that nothing was stored.
            if (!tagsDataColumn.IsTagsColumn())
                return;

            // The document-level property is created first as an editable, persistent, propagated
            // string with an empty default, so the SetProperty below writes to a defined column
            // property.
            app.Document.GetOrCreateDataProperty(FreeformColumnExtensions.FreeformColumnIdDataColumnPropertyName,
                DataType.String,
                null,
                DataPropertyClass.Column,
                DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPersistent | DataPropertyAttributes.IsPropagated,
                "");

            tagsDataColumn.Properties.SetProperty(FreeformColumnExtensions.FreeformColumnIdDataColumnPropertyName, freeformColumnId);
        }

        public static readonly string DescriptionPropertyName = "Description";

        /// <summary>
        /// Uses the same register-then-set steps as SetFreeformColumnId but has no column-type
        /// check, so any column can take a description.
        /// </summary>
        public static void SetDescription(this DataColumn dataColumn, AnalysisApplication app, string description)
        {
            app.Document.GetOrCreateDataProperty(DescriptionPropertyName,
                    DataType.String,
                    null,
                    DataPropertyClass.Column,
                    DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPersistent | DataPropertyAttributes.IsPropagated,
                    "");

            dataColumn.Properties.SetProperty(DescriptionPropertyName, description);
        }

        public static string GetDescription(this DataColumn dataColumn)
        {
            return dataColumn.Properties.Description;
        }
    }
}
