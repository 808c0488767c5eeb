/*
 * Plain settable holder for a request's method and payload, two flags, and a response payload.
 */
namespace Seltezo.Framework.NamedPipe
{
    public class RequestMessage
    {
        public string Method { get; set; }
        public string Payload { get; set; }
        public bool Stopped { get; set; }
        public bool NeedsResponse { get; set; }
        public string ResponsePayload { get; set; }
    }
}
