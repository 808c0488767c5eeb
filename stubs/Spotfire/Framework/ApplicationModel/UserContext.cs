// Stands in for the host API: the signed-in user is the user running the host.
using System;

namespace Spotfire.Dxp.Framework.ApplicationModel
{
    public sealed class UserContext
    {
        public string Username
        {
            get { return Environment.UserName; }
        }
    }
}
