using System;
using System.Windows.Threading;

namespace ObvoTia.Helpers
{
    /// <summary>
    /// Runs an action once, a set time after the delay was last (re)started, on the dispatcher of
    /// the thread that created it. Restarting before the time is up pushes the run back, so quick
    /// repeated triggers lead to one run.
    /// </summary>
    public class DelayHelper
    {
        private readonly Action _action;
        private readonly DispatcherTimer _timer;

        private DelayHelper(Action action, TimeSpan delay)
        {
            _action = action;
            _timer = new DispatcherTimer { Interval = delay };
            _timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Prepares the delayed action without starting it; RestartDelay starts the wait.
        /// </summary>
        public static DelayHelper DelayAction(Action action, TimeSpan delay)
        {
            return new DelayHelper(action, delay);
        }

        /// <summary>
        /// Prepares the delayed action and starts the wait at once.
        /// </summary>
        public static DelayHelper DelayActionAndStart(Action action, TimeSpan delay)
        {
            var helper = new DelayHelper(action, delay);
            helper.RestartDelay();
            return helper;
        }

        public void RestartDelay()
        {
            _timer.Stop();
            _timer.Start();
        }

        public void StopDelay()
        {
            _timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            _action?.Invoke();
        }
    }
}
