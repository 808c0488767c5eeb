using System;

namespace Seltezo.DataSource.LiveDesign.Sbdf
{
    /// <summary>
    /// Serializable so that log arguments can cross application domains by value.
    /// </summary>
    [Serializable]
    public class LogMessageArg
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        /// <value>
        /// The log level.
        /// </value>
        public LogMessageLevel LogLevel { get; set; }
    }
}
