// Stands in for the host API: the column arguments of a calculated-column function, the builder
// it fills with one value per row, and the argument types it declares.
using System.Collections.Generic;

namespace Spotfire.Dxp.Data.Columns
{
    public interface IDataColumn
    {
        DataColumnProperties Properties { get; }

        /// <summary>
        /// One value per row; null for a missing value.
        /// </summary>
        IList<object> RowValues { get; }
    }

    /// <summary>
    /// A column given to a calculated-column function: a table column, or a constant of the
    /// expression repeated on every row.
    /// </summary>
    internal sealed class ArgumentColumn : IDataColumn
    {
        internal ArgumentColumn(DataType dataType, IList<object> values)
        {
            Properties = new DataColumnProperties { DataType = dataType };
            RowValues = values;
        }

        public DataColumnProperties Properties { get; }

        public IList<object> RowValues { get; }
    }

    public sealed class ColumnBuilder<T>
    {
        /// <summary>
        /// The values added, in row order; null for an invalid one.
        /// </summary>
        internal readonly List<object> Values = new List<object>();

        internal ColumnBuilder()
        {
        }

        public void AddItem(T value)
        {
            Values.Add(value);
        }

        public void AddInvalidItem()
        {
            Values.Add(null);
        }
    }
}

namespace Spotfire.Dxp.Data.Computations
{
    public sealed class ArgumentTypeList
    {
        internal readonly List<DataType> Types = new List<DataType>();

        internal ArgumentTypeList()
        {
        }

        public void Add(DataType dataType)
        {
            Types.Add(dataType);
        }
    }
}
