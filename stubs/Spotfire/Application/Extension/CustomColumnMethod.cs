// Stands in for the host API: an add-in's function for calculated-column expressions, named
// Namespace.Name, computing a column of T from its argument columns.
using System.Collections.Generic;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Columns;
using Spotfire.Dxp.Data.Computations;
using Spotfire.Dxp.Framework.License;

namespace Spotfire.Dxp.Application.Extension
{
    internal interface IColumnMethod
    {
        string Name { get; }
        LicensedFunction LicensedFunction { get; }
        IList<DataType> ArgumentTypes { get; }

        /// <summary>
        /// The computed column, one value per row (null when invalid).
        /// </summary>
        IList<object> Calculate(int rowCount, IList<IDataColumn> arguments);
    }

    public abstract class CustomColumnMethod<T> : IColumnMethod
    {
        private readonly string m_name;
        private readonly LicensedFunction m_license;

        protected CustomColumnMethod(string name, string nameSpace, DataType resultType, string displayName, string description, string section, LicensedFunction license)
        {
            // Only the qualified name and the licence are kept. The result type, display name,
            // description and section are dropped in this stub.
            m_name = nameSpace + "." + name;
            m_license = license;
        }

        protected abstract void CalculateColumnCore(ColumnBuilder<T> columnBuilder, int rowCount, IList<IDataColumn> arguments);

        protected abstract void SpecifyArgumentTypesCore(ArgumentTypeList argumentTypes);

        string IColumnMethod.Name
        {
            get { return m_name; }
        }

        LicensedFunction IColumnMethod.LicensedFunction
        {
            get { return m_license; }
        }

        IList<DataType> IColumnMethod.ArgumentTypes
        {
            // The argument types are rebuilt by calling SpecifyArgumentTypesCore on every read.
            get
            {
                ArgumentTypeList types = new ArgumentTypeList();
                SpecifyArgumentTypesCore(types);
                return types.Types;
            }
        }

        IList<object> IColumnMethod.Calculate(int rowCount, IList<IDataColumn> arguments)
        {
            ColumnBuilder<T> builder = new ColumnBuilder<T>();
            CalculateColumnCore(builder, rowCount, arguments);
            return builder.Values;
        }
    }
}
