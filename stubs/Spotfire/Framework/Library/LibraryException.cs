// Stands in for the host API: a failed library operation and why.
using System;

namespace Spotfire.Dxp.Framework.Library
{
    public enum LibraryExceptionFaultCode
    {
        Other,
        NoAccess,
        NoParentAccess,
        ItemNotFound,
        ItemAlreadyExists
    }

    public class LibraryException : Exception
    {
        public LibraryException(LibraryExceptionFaultCode faultCode, string message)
            : base(message)
        {
            FaultCode = faultCode;
        }

        public LibraryExceptionFaultCode FaultCode { get; }
    }
}
