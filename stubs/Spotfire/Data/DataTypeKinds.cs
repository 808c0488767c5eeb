// Stands in for the host API: the kinds of the data types, and a type found by its name.
using System.Linq;
using System.Reflection;

namespace Spotfire.Dxp.Data
{
    public sealed partial class DataType
    {
        /// <summary>
        /// Any type (of a function argument).
        /// </summary>
        public static readonly DataType Undefined = new DataType("Undefined");

        public bool IsNumeric
        {
            get { return this == Integer || this == LongInteger || this == SingleReal || this == Real || this == Currency; }
        }

        public bool IsTime
        {
            get { return this == Date || this == DateTime; }
        }

        public static DataType FromName(string name)
        {
            return typeof(DataType).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (DataType)f.GetValue(null)).First(t => t.Name == name);
        }
    }
}
