using System;

namespace Seltezo.DataSource.LiveDesign.Sbdf
{
    /// <summary>
    /// Class allowing to setup a logger from STDC in order to enable the logging in spotfire.
    /// </summary>
    public class CrossDomainLogger : MarshalByRefObject
    {
        /// <summary>
        /// Event signifiant qu'un message de log a été écrit.
        /// </summary>
        public event EventHandler<LogMessageArg> OnLogMessage;

        /// <summary>
        /// Property for telling if the debug logging is enabled or not.
        /// </summary>
        public bool IsDebugEnabled { get; set; }

        /// <summary>
        /// Method allowing to log a message at debug level.
        /// </summary>
        /// <param name="message">The message to log</param>
        public void Debug(string message)
        {
            // The event is null-checked because with no subscriber the message is dropped
            // silently; nothing falls back to another logger here.
            OnLogMessage?.Invoke(this, new LogMessageArg { LogLevel = LogMessageLevel.Debug, Message = message });
        }

        /// <summary>
        /// Method allowing to log a message at info level.
        /// </summary>
        /// <param name="message">The message to log</param>
        public void Info(string message)
        {
            // Callers in other domains reach this through a proxy, since the class derives from
            // MarshalByRefObject, so the handler runs where the logger was created.
            OnLogMessage?.Invoke(this, new LogMessageArg { LogLevel = LogMessageLevel.Info, Message = message });
        }

        /// <summary>
        /// Method allowing to log a message at warning level.
        /// </summary>
        /// <param name="message">The message to log</param>
        public void Warn(string message)
        {
            OnLogMessage?.Invoke(this, new LogMessageArg { LogLevel = LogMessageLevel.Warning, Message = message });
        }

        /// <summary>
        /// Method allowing to log a message at error level.
        /// </summary>
        /// <param name="message">The message to log</param>
        public void Error(string message)
        {
            // LogMessageArg is marked Serializable so it can be copied across the domain boundary
            // with each call.
            OnLogMessage?.Invoke(this, new LogMessageArg { LogLevel = LogMessageLevel.Error, Message = message });
        }
    }
}
