/*
 * Log entry given to OnLogMessage handlers; marked Serializable so it can cross AppDomains by
 * value.
 */
using System;

namespace Seltezo.Framework.Workers.Isolated
{
    [Serializable]
    public class LogMessageArg
    {
        public string Message { get; set; }
        public LogMessageLevel LogLevel { get; set; }
    }
}
