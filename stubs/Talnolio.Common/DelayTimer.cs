// Stand-in for Talnolio.Common.DelayTimer (not served): runs its action once, the given
// milliseconds after the last Restart.
using System;
using System.Threading;

namespace Talnolio.Common
{
    public class DelayTimer
    {
        readonly Action action;
        readonly int delay;
        readonly Timer timer;

        public DelayTimer(Action action, int delay)
        {
            this.action = action;
            this.delay = delay;
            timer = new Timer(_ => this.action());
        }

        public void Restart()
        {
            timer.Change(delay, Timeout.Infinite);
        }
    }
}
