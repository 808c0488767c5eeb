// Stands in for the host API: writers that export a data table to a stream. The SBDF writer writes
// the stand-in's SBDF layout (Data/Formats/Sbdf) with the columns' properties and the chosen rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Spotfire.Dxp.Data.Export
{
    public sealed class DataWriterTypeIdentifier
    {
        internal DataWriterTypeIdentifier(Func<DataWriter> create)
        {
            Create = create;
        }

        internal Func<DataWriter> Create { get; }
    }

    public static class DataWriterTypeIdentifiers
    {
        public static readonly DataWriterTypeIdentifier SbdfDataWriter = new DataWriterTypeIdentifier(() => new SbdfDataWriter());
        public static readonly DataWriterTypeIdentifier StdfDataWriter = new DataWriterTypeIdentifier(() => new StdfDataWriter());
    }

    public abstract class DataWriter
    {
        /// <summary>
        /// Writes the rows in the set and the named columns, in the order named.
        /// </summary>
        public abstract void Write(Stream destination, DataTable table, IndexSet rows, IEnumerable<string> columnNames);

        /// <summary>
        /// Writes every row and column a row reader yields.
        /// </summary>
        public void Write(Stream destination, DataRowReader reader)
        {
            DataTable table = DataTable.Create("", reader);
            Write(destination, table, new IndexSet(table.RowCount, true), table.Columns.Select(c => c.Name));
        }
    }

    internal sealed class SbdfDataWriter : DataWriter
    {
        internal static readonly Dictionary<DataType, SbdfValueType> ColumnTypes = new Dictionary<DataType, SbdfValueType>
        {
            [DataType.Boolean] = SbdfValueType.Bool,
            [DataType.Integer] = SbdfValueType.Int,
            [DataType.LongInteger] = SbdfValueType.Long,
            [DataType.SingleReal] = SbdfValueType.Float,
            [DataType.Real] = SbdfValueType.Double,
            [DataType.DateTime] = SbdfValueType.DateTime,
            [DataType.Date] = SbdfValueType.Date,
            [DataType.String] = SbdfValueType.String,
            [DataType.Binary] = SbdfValueType.Binary,
            [DataType.Currency] = SbdfValueType.Decimal
        };

        private static readonly Dictionary<Type, SbdfValueType> PropertyTypes = new Dictionary<Type, SbdfValueType>
        {
            [typeof(bool)] = SbdfValueType.Bool,
            [typeof(int)] = SbdfValueType.Int,
            [typeof(long)] = SbdfValueType.Long,
            [typeof(float)] = SbdfValueType.Float,
            [typeof(double)] = SbdfValueType.Double,
            [typeof(DateTime)] = SbdfValueType.DateTime,
            [typeof(string)] = SbdfValueType.String,
            [typeof(byte[])] = SbdfValueType.Binary,
            [typeof(decimal)] = SbdfValueType.Decimal
        };

        public override void Write(Stream destination, DataTable table, IndexSet rows, IEnumerable<string> columnNames)
        {
            List<DataColumn> columns = columnNames.Select(name => table.Columns[name]).ToList();
            SbdfTableMetadataBuilder builder = new SbdfTableMetadataBuilder();
            foreach (DataColumn column in columns)
            {
                SbdfColumnMetadata metadata = new SbdfColumnMetadata(column.Name, ColumnTypes[column.DataType]);
                foreach (KeyValuePair<string, object> property in column.Properties.Values.Where(p => p.Value != null))
                    metadata.AddProperty(new SbdfMetadataProperty(property.Key, PropertyTypes[property.Value.GetType()], property.Value));
                builder.AddColumn(metadata);
            }
            SbdfTableMetadata tableMetadata = builder.Build();
            BinaryWriter writer = new BinaryWriter(destination);
            SbdfFileHeader.WriteCurrentVersion(writer);
            tableMetadata.Write(writer);
            using (SbdfTableWriter values = new SbdfTableWriter(writer, tableMetadata))
            {
                for (int row = 0; row < table.RowCount; row++)
                {
                    if (!rows.Contains(row))
                        continue;
                    foreach (DataColumn column in columns)
                    {
                        object value = column.Values[row];
                        values.AddValue(value is BinaryLargeObject blob ? blob.Bytes : value);
                    }
                }
            }
        }
    }
}
