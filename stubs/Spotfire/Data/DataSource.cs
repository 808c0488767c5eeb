// Stands in for the host API: data sources, their connections and the row readers a query yields.
// A connection may hold prompt models, which the host shows (through the views registered for
// them) before it runs the query.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Spotfire.Dxp.Data
{
    public enum DataSourcePromptMode
    {
        None,
        IfNeeded,
        Always
    }

    [Serializable]
    public abstract class DataSource
    {
        protected DataSource()
        {
        }

        protected DataSource(SerializationInfo info, StreamingContext context)
        {
        }

        public virtual bool IsLinkable
        {
            get { return false; }
        }

        public string Name { get; set; }

        public bool IsPromptingAllowed { get; set; } = true;

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        public DataSourceConnection Connect(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            return ConnectCore(serviceProvider, promptMode);
        }

        protected abstract DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode);

        protected static T GetService<T>(IServiceProvider serviceProvider) where T : class
        {
            return serviceProvider.GetService(typeof(T)) as T;
        }
    }

    public abstract class DataSourceConnection : IDisposable
    {
        protected DataSourceConnection(DataSource dataSource, IServiceProvider serviceProvider)
        {
            DataSource = dataSource;
        }

        public DataSource DataSource { get; }

        public DataRowReader ExecuteQuery2()
        {
            return ExecuteQueryCore2();
        }

        protected abstract DataRowReader ExecuteQueryCore2();

        /// <summary>
        /// The prompt models the host shows, one after the other, before it runs the query.
        /// </summary>
        protected virtual IEnumerable<object> GetPromptModelsCore()
        {
            return Enumerable.Empty<object>();
        }

        internal IEnumerable<object> GetPromptModels()
        {
            return GetPromptModelsCore();
        }

        public void Dispose()
        {
        }
    }

    public sealed class ResultProperties
    {
    }

    public sealed class DataRowReaderColumn
    {
        public DataRowReaderColumn(string name, DataType dataType, DataValueCursor cursor)
            : this(name, dataType, new DataColumnProperties(), cursor)
        {
        }

        public DataRowReaderColumn(string name, DataType dataType, DataColumnProperties properties, DataValueCursor cursor)
        {
            Name = name;
            DataType = dataType;
            Properties = properties;
            Cursor = cursor;
        }

        public string Name { get; }
        public DataType DataType { get; }
        public DataColumnProperties Properties { get; }
        public DataValueCursor Cursor { get; }
    }

    /// <summary>
    /// Rows one after the other; after MoveNext each column's cursor holds the row's value.
    /// </summary>
    public abstract class DataRowReader : IDisposable
    {
        private IList<DataRowReaderColumn> m_columns;

        public IList<DataRowReaderColumn> Columns
        {
            get { return m_columns ?? (m_columns = GetColumnsCore().ToList()); }
        }

        public ResultProperties ResultProperties
        {
            get { return GetResultPropertiesCore(); }
        }

        public bool MoveNext()
        {
            return MoveNextCore();
        }

        public void Reset()
        {
            ResetCore();
        }

        protected abstract IEnumerable<DataRowReaderColumn> GetColumnsCore();
        protected abstract ResultProperties GetResultPropertiesCore();
        protected abstract bool MoveNextCore();
        protected abstract void ResetCore();

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Reads the current value of one column of a row reader.
    /// </summary>
    public abstract partial class DataValueCursor
    {
        internal DataValueCursor(DataType dataType)
        {
            DataType = dataType;
        }

        public DataType DataType { get; }

        public abstract DataValue CurrentDataValue { get; }

        /// <summary>
        /// Sets a mutable cursor's value; null makes it invalid.
        /// </summary>
        internal abstract void SetValue(object value);

        public bool IsCurrentValueValid
        {
            get { return CurrentDataValue.HasValidValue; }
        }

        /// <summary>
        /// A cursor whose value the reader sets, typed after the data type (string, int, long,
        /// float, double, decimal, bool, DateTime, BinaryLargeObject).
        /// </summary>
        public static DataValueCursor CreateMutableCursor(DataType dataType)
        {
            switch (dataType.Name)
            {
                case "Integer": return new MutableValueCursor<int>(dataType);
                case "LongInteger": return new MutableValueCursor<long>(dataType);
                case "SingleReal": return new MutableValueCursor<float>(dataType);
                case "Real": return new MutableValueCursor<double>(dataType);
                case "Currency": return new MutableValueCursor<decimal>(dataType);
                case "Boolean": return new MutableValueCursor<bool>(dataType);
                case "Date":
                case "DateTime": return new MutableValueCursor<DateTime>(dataType);
                case "Binary": return new MutableValueCursor<BinaryLargeObject>(dataType);
                default: return new MutableValueCursor<string>(dataType);
            }
        }
    }

    public abstract class DataValueCursor<T> : DataValueCursor
    {
        internal DataValueCursor(DataType dataType)
            : base(dataType)
        {
        }

        public abstract T CurrentValue { get; }
    }

    public sealed class MutableValueCursor<T> : DataValueCursor<T>
    {
        internal MutableValueCursor(DataType dataType)
            : base(dataType)
        {
        }

        public MutableDataValue<T> MutableDataValue { get; } = new MutableDataValue<T>();

        public override T CurrentValue
        {
            get { return MutableDataValue.ValidValue; }
        }

        public override DataValue CurrentDataValue
        {
            get { return new DataValue(DataType, MutableDataValue.IsValid ? (object)MutableDataValue.ValidValue : null); }
        }

        internal override void SetValue(object value)
        {
            if (value == null)
                MutableDataValue.IsValid = false;
            else
                MutableDataValue.ValidValue = (T)value;
        }
    }

    public sealed class MutableDataValue<T>
    {
        private T m_value;

        /// <summary>
        /// Setting a value makes it valid.
        /// </summary>
        public T ValidValue
        {
            get { return m_value; }
            set
            {
                m_value = value;
                IsValid = true;
            }
        }

        public bool IsValid { get; set; }
    }
}
