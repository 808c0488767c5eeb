using System;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// An error answered by the LiveDesign server.
    /// </summary>
    public class LiveDesignErrorException : Exception
    {
        public LiveDesignErrorException(string message) : base(message)
        {
        }
    }
}
