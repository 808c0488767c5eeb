/*
 * Wraps one text message returned from a tool's prompting execution.
 */
using System.Web;

namespace ClientAutomationCommon.Core
{
    public class MessageModel
    {
        public MessageModel(string p_message)
        {
            Message = p_message;
        }

        public string Message { get; private set; }
    }
}
