// Stands in for the host API: a data table of the document (named, typed columns holding rows,
// kept in memory) and the document's collection of tables.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spotfire.Dxp.Data
{
    public sealed partial class DataTable : Spotfire.Dxp.Framework.DocumentModel.DocumentNode
    {
        internal DataTable(string name)
        {
            Name = name;
        }

        private string m_name;

        /// <summary>
        /// A new name is a change of PropertyNames.Name.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set
            {
                m_name = value;
                OnPropertyChanged(PropertyNames.Name);
            }
        }

        public DataColumnCollection Columns { get; } = new DataColumnCollection();

        public int RowCount { get; private set; }

        /// <summary>
        /// A table of every row a data source's row reader yields, with the reader's columns and
        /// their column properties.
        /// </summary>
        internal static DataTable Create(string name, DataRowReader reader)
        {
            DataTable table = new DataTable(name);
            foreach (DataRowReaderColumn readerColumn in reader.Columns)
            {
                DataColumn column = new DataColumn(readerColumn.Name, readerColumn.DataType);
                foreach (KeyValuePair<string, object> property in readerColumn.Properties.Values)
                    column.Properties.SetProperty(property.Key, property.Value);
                table.Columns.Add(column);
            }
            while (reader.MoveNext())
            {
                int i = 0;
                foreach (DataColumn column in table.Columns)
                    column.Values.Add(reader.Columns[i++].Cursor.CurrentDataValue.ValidValue);
                table.RowCount++;
            }
            return table;
        }
    }

    public sealed partial class DataTableCollection : Spotfire.Dxp.Framework.DocumentModel.DocumentNodeListBase<DataTable>
    {
        public bool TryGetValue(string name, out DataTable table)
        {
            table = this.FirstOrDefault(t => t.Name == name);
            return table != null;
        }

        internal void Add(DataTable table)
        {
            if (TryGetValue(table.Name, out DataTable _))
                throw new ArgumentException("The document already has a table " + table.Name + ".");
            AddItem(table);
        }
    }
}
