// Stands in for the host API: tags columns (string columns whose values are tags chosen from a
// list and set on selected rows), row selections by a filter expression, rows walked with value
// cursors, and column properties read by name. A filter expression is "true" (every row) or
// terms [COLUMN]="VALUE" joined by OR.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Spotfire.Dxp.Data.Columns;

namespace Spotfire.Dxp.Data
{
    public enum DataColumnType
    {
        Imported,
        Calculated,
        Tags
    }

    public sealed class TagsColumn
    {
        private readonly DataColumn m_column;

        internal TagsColumn(DataColumn column)
        {
            m_column = column;
        }

        public IList<string> TagValues { get; set; } = new List<string>();

        /// <summary>
        /// Sets the tag on the rows; the empty tag clears them.
        /// </summary>
        public void Tag(string tag, RowSelection rows)
        {
            foreach (int row in rows.Rows)
                m_column.Values[row] = string.IsNullOrEmpty(tag) ? null : tag;
        }
    }

    public sealed class RowSelection
    {
        internal RowSelection(IEnumerable<int> rows)
        {
            Rows = rows.ToList();
        }

        internal IList<int> Rows { get; }
    }

    public sealed class DataRow
    {
        internal DataRow(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    public sealed partial class DataColumn : IDataColumn
    {
        private TagsColumn m_tags;

        IList<object> IDataColumn.RowValues
        {
            get { return Values; }
        }

        /// <summary>
        /// The column seen as T (a tags column as TagsColumn), or null.
        /// </summary>
        public T As<T>() where T : class
        {
            return m_tags as T ?? this as T;
        }

        internal static DataColumn CreateTags(string name, IList<string> tags, int rowCount)
        {
            DataColumn column = new DataColumn(name, DataType.String);
            column.Properties.SetProperty("ColumnType", DataColumnType.Tags);
            column.m_tags = new TagsColumn(column) { TagValues = tags };
            column.Values.AddRange(new object[rowCount]);
            return column;
        }
    }

    public sealed partial class DataColumnProperties
    {
        public object this[string name]
        {
            get { return GetProperty(name); }
        }

        public object GetProperty(string name)
        {
            object value;
            Values.TryGetValue(name, out value);
            return value;
        }

        public bool PropertyExists(string name)
        {
            return Values.ContainsKey(name);
        }

        public string Description
        {
            get { return GetProperty("Description") as string ?? string.Empty; }
        }
    }

    public sealed partial class DataColumnCollection
    {
        public DataColumn this[string name]
        {
            get { return this.First(c => c.Name == name); }
        }

        public string CreateUniqueName(string name)
        {
            string unique = name;
            for (int i = 2; TryGetValue(unique, out DataColumn _); i++)
                unique = name + " (" + i + ")";
            return unique;
        }

        public DataColumn AddTagsColumn(string name, IList<string> tags)
        {
            DataColumn column = DataColumn.CreateTags(name, tags, this.FirstOrDefault()?.Values.Count ?? 0);
            Add(column);
            return column;
        }
    }

    public sealed partial class DataTable
    {
        public IList<DataColumn> PrimaryKey { get; set; } = new List<DataColumn>();

        public RowSelection Select(string expression)
        {
            IEnumerable<int> rows = Enumerable.Range(0, RowCount);
            if (expression.Trim() != "true")
            {
                List<Tuple<DataColumn, string>> terms = Regex.Split(expression, @"\s+OR\s+").Where(t => t.Trim().Length > 0)
                    .Select(t => Regex.Match(t, "^\\s*\\[(?<c>[^\\]]+)\\]\\s*=\\s*\"(?<v>[^\"]*)\"\\s*$"))
                    .Select(m => m.Success ? Tuple.Create(Columns[m.Groups["c"].Value], m.Groups["v"].Value) : throw new NotSupportedException("Unsupported filter: " + expression))
                    .ToList();
                rows = rows.Where(r => terms.Any(t => Convert.ToString(t.Item1.Values[r], CultureInfo.InvariantCulture) == t.Item2));
            }
            return new RowSelection(rows);
        }

        /// <summary>
        /// Each row in turn, with the cursors (made over this table's columns) on its values.
        /// </summary>
        public IEnumerable<DataRow> GetRows(params DataValueCursor[] cursors)
        {
            for (int row = 0; row < RowCount; row++)
            {
                foreach (DataValueCursor cursor in cursors)
                    cursor.SetValue(((IColumnCursor)cursor).Column.RowValues[row]);
                yield return new DataRow(row);
            }
        }
    }
}
