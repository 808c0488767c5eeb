// Stands in for the host API: a column of a data table, its typed values (one per row, null when
// missing) and its column properties (ContentType and any others).
using System.Collections.Generic;
using System.Linq;

namespace Spotfire.Dxp.Data
{
    public sealed partial class DataColumn
    {
        internal readonly List<object> Values = new List<object>();

        internal DataColumn(string name, DataType dataType)
        {
            Name = name;
            DataType = dataType;
            Properties.DataType = dataType;
        }

        public string Name { get; }

        public DataType DataType { get; }

        public DataColumnProperties Properties { get; } = new DataColumnProperties();

        internal DataValue ValueAt(int row)
        {
            return new DataValue(DataType, Values[row]);
        }
    }

    public sealed partial class DataColumnProperties
    {
        private const string ContentTypeName = "ContentType";

        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public DataType DataType { get; internal set; }

        /// <summary>
        /// The MIME type of the column's values; empty when the column has none.
        /// </summary>
        public string ContentType
        {
            get { return Values.TryGetValue(ContentTypeName, out object value) ? (string)value : ""; }
        }

        public void SetProperty(string name, object value)
        {
            Values[name] = value;
        }
    }

    public sealed partial class DataColumnCollection : IEnumerable<DataColumn>
    {
        private readonly List<DataColumn> m_columns = new List<DataColumn>();

        public bool TryGetValue(string name, out DataColumn column)
        {
            column = m_columns.FirstOrDefault(c => c.Name == name);
            return column != null;
        }

        internal void Add(DataColumn column)
        {
            m_columns.Add(column);
        }

        internal void Clear()
        {
            m_columns.Clear();
        }

        public IEnumerator<DataColumn> GetEnumerator()
        {
            return m_columns.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
