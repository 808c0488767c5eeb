/*
 * Plain settable holder for a response's payload and an error message.
 */
namespace Seltezo.Framework.NamedPipe
{
    public class ResponseMessage
    {
        public string ErrorMessage { get; set; }
        public string Payload { get; set; }
    }

}
