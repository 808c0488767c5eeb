// Stands in for the host API: cursors over the values of columns given to a calculated-column
// function, moved row by row together by a row cursor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Spotfire.Dxp.Data.Columns;

namespace Spotfire.Dxp.Data
{
    public abstract partial class DataValueCursor
    {
        public static DataValueCursor CreateNumeric(IDataColumn column)
        {
            return new ColumnCursor<object>(column, v => v);
        }

        public static DataValueCursor CreateTime(IDataColumn column)
        {
            return new ColumnCursor<object>(column, v => v);
        }

        /// <summary>
        /// The values as text, numbers and dates written the invariant way.
        /// </summary>
        public static DataValueCursor<string> CreateFormatted(IDataColumn column)
        {
            // Unlike Spotfire, which formats each value with the column's own formatter, this stub
            // ignores any formatting set on the column. A null value stays null.
            return new ColumnCursor<string>(column, v => v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        public static DataValueCursor<T> Create<T>(IDataColumn column)
        {
            return new ColumnCursor<T>(column, v => v);
        }
    }

    internal interface IColumnCursor
    {
        IDataColumn Column { get; }
    }

    internal sealed class ColumnCursor<T> : DataValueCursor<T>, IColumnCursor
    {
        private readonly Func<object, object> m_convert;
        private object m_value;

        internal ColumnCursor(IDataColumn column, Func<object, object> convert)
            : base(column.Properties.DataType)
        {
            Column = column;
            m_convert = convert;
        }

        public IDataColumn Column { get; }

        public override T CurrentValue
        {
            get { return (T)m_convert(m_value); }
        }

        public override DataValue CurrentDataValue
        {
            get { return new DataValue(DataType, m_convert(m_value)); }
        }

        internal override void SetValue(object value)
        {
            m_value = value;
        }
    }

    public sealed class DataRowCursor : IDisposable
    {
        private readonly List<int> m_rows;
        private readonly DataValueCursor[] m_cursors;
        private int m_index = -1;

        /// <summary>
        /// Cursors made by DataValueCursor.Create* over columns.
        /// </summary>
        public DataRowCursor(IEnumerable<int> rows, params DataValueCursor[] cursors)
        {
            m_rows = rows.ToList();
            m_cursors = cursors;
        }

        public DataRowCursor(IndexSet rows, params DataValueCursor[] cursors)
            : this(Enumerable.Range(0, cursors.Max(c => Column(c).RowValues.Count)).Where(rows.Contains), cursors)
        {
        }

        private static IDataColumn Column(DataValueCursor cursor)
        {
            return ((IColumnCursor)cursor).Column;
        }

        public bool MoveNext()
        {
            if (++m_index >= m_rows.Count)
                return false;
            foreach (DataValueCursor cursor in m_cursors)
                cursor.SetValue(Column(cursor).RowValues[m_rows[m_index]]);
            return true;
        }

        public void Reset()
        {
            m_index = -1;
        }

        public void Dispose()
        {
        }
    }
}
