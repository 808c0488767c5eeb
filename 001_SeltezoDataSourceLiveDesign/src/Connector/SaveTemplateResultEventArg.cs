/*
 * Reports whether a template save succeeded, with a message taken from an exception.
 */
using System;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    /// <summary>
    /// Event send when a save action is finish
    /// </summary>
    public class SaveTemplateResultEventArg
    {
        public SaveTemplateResultEventArg()
        {
        }

        public SaveTemplateResultEventArg(bool isOk, Exception exception)
        {
            IsOk = isOk;
            // Message is the exception's full ToString text, including the stack trace, or empty
            // when no exception is given. isOk is set independently of it.
            Message = exception != null ? exception.ToString() : string.Empty;
        }

        [JsonProperty("isOk")]
        public bool IsOk { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
