using System;

namespace Seltezo.Framework.Workers.Isolated
{
    /// <summary>
    /// Implementation d'un logger permettant de faire passer des logs cote worker en dehors du domaine de la tache
    /// </summary>
    public class CrossDomainLogger : MarshalByRefObject, ICustomLogger
    {
        /// <summary>
        /// Handlers added in the host domain are called back through remoting, so every log call
        /// made in the worker domain crosses back to the host; with no handler attached the message
        /// is dropped.
        /// </summary>
        public event EventHandler<LogMessageArg> OnLogMessage;
        public bool IsDebugEnabled { get; set; }
        public void Debug(string message) => OnLogMessage?.Invoke(this, new LogMessageArg() { LogLevel = LogMessageLevel.Debug, Message = message });

        public void Info(string message) => OnLogMessage?.Invoke(this, new LogMessageArg() { LogLevel = LogMessageLevel.Info, Message = message });

        public void Warn(string message) => OnLogMessage?.Invoke(this, new LogMessageArg() { LogLevel = LogMessageLevel.Warning, Message = message });

        public void Error(string message) => OnLogMessage?.Invoke(this, new LogMessageArg() { LogLevel = LogMessageLevel.Error, Message = message });
    }
}
