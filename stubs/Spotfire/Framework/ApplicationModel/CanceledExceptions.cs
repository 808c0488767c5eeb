// Stands in for the host API: a prompt or a progress operation the user cancelled.
using System;

namespace Spotfire.Dxp.Framework.ApplicationModel
{
    public class PromptCanceledException : Exception
    {
        public PromptCanceledException(string message)
            : base(message)
        {
        }
    }

    public class ProgressCanceledException : Exception
    {
        public ProgressCanceledException(string message)
            : base(message)
        {
        }
    }
}
