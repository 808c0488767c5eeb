using System;

namespace Seltezo.Framework.Workers.Isolated
{
    /// <summary>
    /// Logger used by the core calc class hosted in this worker
    /// </summary>
    public interface ICustomLogger
    {
        /// <summary>
        /// Subscribers in another domain receive events through remoting, so the arguments must be
        /// serializable.
        /// </summary>
        event EventHandler<LogMessageArg> OnLogMessage;
        bool IsDebugEnabled { get; set; }
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }
}
