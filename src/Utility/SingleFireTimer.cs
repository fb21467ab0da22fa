/*
 * A timer that takes its delay in seconds, so 2.5 becomes 2500 milliseconds, and fires the handler
 * once rather than repeatedly.
 */
using System.ComponentModel;
using System.Timers;

namespace ServeToMe.Utility
{
    [DesignerCategory("")]
    class SingleFireTimer : Timer
    {
        public delegate void ElapsedHandler(object source, ElapsedEventArgs e);
        public SingleFireTimer(double delay, ElapsedHandler handler) : base(delay * 1000.0)
        {
            AutoReset = false;
            Elapsed += handler.Invoke;
        }
    }
}
