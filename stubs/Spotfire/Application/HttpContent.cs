// Stands in for the host API: a resource a panel view serves to its web page.
using System.Text;

namespace Spotfire.Dxp.Application
{
    public sealed class HttpContent
    {
        public HttpContent(string contentType, string content)
            : this(contentType, Encoding.UTF8.GetBytes(content))
        {
        }

        public HttpContent(string contentType, byte[] content)
        {
            ContentType = contentType;
            Content = content;
        }

        internal string ContentType { get; }
        internal byte[] Content { get; }
    }
}
