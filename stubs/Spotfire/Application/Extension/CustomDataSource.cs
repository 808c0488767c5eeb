// Stands in for the host API: an add-in's data source and row reader.
using System;
using System.Runtime.Serialization;
using Spotfire.Dxp.Data;

namespace Spotfire.Dxp.Application.Extension
{
    [Serializable]
    public abstract class CustomDataSource : Spotfire.Dxp.Data.DataSource
    {
        protected CustomDataSource()
        {
        }

        protected CustomDataSource(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    public abstract class CustomDataRowReader : DataRowReader
    {
        protected CustomDataRowReader()
        {
        }
    }
}
