using System.Threading;

namespace Seltezo.DataFunctionForms;

public static class TimerExtensions
{
    /// <summary>
    /// (Re)starts the timer for one tick after p_milliseconds, so a burst of calls ends in one tick.
    /// </summary>
    public static void Debounce(this Timer p_timer, int p_milliseconds)
    {
        p_timer.Change(p_milliseconds, Timeout.Infinite);
    }
}
