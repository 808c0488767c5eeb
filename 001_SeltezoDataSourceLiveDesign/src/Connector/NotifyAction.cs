using System;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    /// <summary>
    /// This action sends a message to the end-user to inform him about a modification (something that changed)
    /// </summary>
    public class NotifyAction : ConnectorAction
    {
        /// <summary>
        /// "notify" is the action type name passed to the base class.
        /// </summary>
        public NotifyAction() : base("notify")
        {
        }

        /// <summary>
        /// The full exception text, including the stack trace, becomes the user-facing message.
        /// </summary>
        public NotifyAction(Exception exception) : this()
        {
            IsOk = false;
            // Throws if exception is null.
            Message = exception.ToString();
        }

        public NotifyAction(bool isOk, string message) : this()
        {
            IsOk = isOk;
            Message = message;
        }

        [JsonProperty("message")] 
        public string Message { get; set; }

        [JsonProperty("isOk")]
        public bool IsOk { get; set; }
    }
}
