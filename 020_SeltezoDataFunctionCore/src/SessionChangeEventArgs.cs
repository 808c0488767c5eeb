/*
 * Event data holding the session id reported with a session change.
 */
using System;

namespace Seltezo.DataFunctionCore
{
    public class SessionChangeEventArgs : EventArgs
    {
        public SessionChangeEventArgs(string p_sessionId)
        {
            SessionID = p_sessionId;
        }

        public string SessionID { get; }
    }
}
