// Stands in for the host API: an import of data that failed.
using System;

namespace Spotfire.Dxp.Data.Exceptions
{
    public class ImportException : Exception
    {
        public ImportException(string message)
            : base(message)
        {
        }
    }
}
