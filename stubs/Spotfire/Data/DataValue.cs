// Stands in for the host API: one value of a column with its data type, and the properties of
// the values a column holds (data type and content type).
namespace Spotfire.Dxp.Data
{
    public sealed class DataValue
    {
        internal DataValue(DataType dataType, object value)
        {
            DataType = dataType;
            ValidValue = value;
        }

        public DataType DataType { get; }

        public bool HasValidValue
        {
            get { return ValidValue != null; }
        }

        public object ValidValue { get; }
    }

    public sealed class DataValueProperties
    {
        internal DataValueProperties(DataType dataType, string contentType)
        {
            DataType = dataType;
            ContentType = contentType;
        }

        public DataType DataType { get; }

        public string ContentType { get; }
    }
}
