/*
 * Runs an action only when a rising value reaches a threshold, then raises the threshold by
 * Interval.
 */
using System;

namespace GameUpdateService.Updaters.Lineage1
{
    public class L1IntervalInvoker
    {
        public L1IntervalInvoker(double current = 0, double interval = 10)
        {
            Current = current;
            Interval = interval;
        }

        public double Interval { get; set; }

        public double Current { get; set; }

        public void Execute(double current, Action invokeAction)
        {
            // Example with threshold 0 and interval 10: a value of 3 runs and sets the next
            // threshold to 10, 7 is skipped, and 45 runs once and sets it to 20.
            if (Current > current) return;

            Current += Interval;
            invokeAction.Invoke();
        }
    }
}
