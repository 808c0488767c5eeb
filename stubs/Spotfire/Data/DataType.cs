// Stands in for the host API: the data types of properties, columns and values.
namespace Spotfire.Dxp.Data
{
    public sealed partial class DataType
    {
        /// <summary>
        /// Spotfire also has the Time and TimeSpan data types. This stub defines only these ten,
        /// plus Undefined.
        /// </summary>
        public static readonly DataType String = new DataType("String");
        public static readonly DataType Integer = new DataType("Integer");
        public static readonly DataType LongInteger = new DataType("LongInteger");
        public static readonly DataType SingleReal = new DataType("SingleReal");
        public static readonly DataType Real = new DataType("Real");
        public static readonly DataType Currency = new DataType("Currency");
        public static readonly DataType Boolean = new DataType("Boolean");
        public static readonly DataType Date = new DataType("Date");
        public static readonly DataType DateTime = new DataType("DateTime");
        public static readonly DataType Binary = new DataType("Binary");

        private DataType(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
