// Stands in for the host API: the writer of the STDF text table format, in a layout of this
// stand-in's own: a line of column names, a line of data type names, then one line per row, fields
// separated by tabs; "\N" is a missing value, binary values are base64, and tab, line feed,
// carriage return and backslash are written \t, \n, \r and \\.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Spotfire.Dxp.Data.Export
{
    internal sealed class StdfDataWriter : DataWriter
    {
        public override void Write(Stream destination, DataTable table, IndexSet rows, IEnumerable<string> columnNames)
        {
            List<DataColumn> columns = columnNames.Select(name => table.Columns[name]).ToList();
            StreamWriter writer = new StreamWriter(destination, new UTF8Encoding(false));
            writer.Write(string.Join("\t", columns.Select(c => Escape(c.Name))) + "\n");
            writer.Write(string.Join("\t", columns.Select(c => c.DataType.Name)) + "\n");
            for (int row = 0; row < table.RowCount; row++)
            {
                if (rows.Contains(row))
                    writer.Write(string.Join("\t", columns.Select(c => Format(c.Values[row]))) + "\n");
            }
            writer.Flush();
        }

        private static string Format(object value)
        {
            if (value == null)
                return "\\N";
            if (value is BinaryLargeObject blob)
                return Convert.ToBase64String(blob.Bytes);
            if (value is DateTime time)
                return time.ToString("o", CultureInfo.InvariantCulture);
            if (value is double || value is float)
                return ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture);
            return Escape(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }
    }
}
