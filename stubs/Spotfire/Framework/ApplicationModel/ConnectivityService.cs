// Stands in for the host API: the server the application is connected to. The host runner's own
// address, once it serves panels, is the server's public address.
using System;

namespace Spotfire.Dxp.Framework.ApplicationModel
{
    public sealed class ConnectivityService
    {
        public Uri ServerPublicUri { get; internal set; }

        public Uri ServerUri
        {
            get { return ServerPublicUri; }
        }
    }
}
