/*
 * Declares a single handler that receives a sender and request event data.
 */
namespace Seltezo.Framework.NamedPipe
{
    public interface IRequestListener
    {
        void OnRequestReceived(object sender, RequestReceivedEventArg e);
    }
}
