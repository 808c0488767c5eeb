// Stands in for the host API: thrown when the user cancels a running operation (the stand-in's
// operations are never cancelled).
using System;

namespace Spotfire.Dxp.Framework.ApplicationModel
{
    public class CanceledException : Exception
    {
    }
}
