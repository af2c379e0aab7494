/*
 * Drives Async.Do with delegates that block on a ManualResetEvent, so earlier work is still active
 * when later calls arrive. It then checks the AsyncAction each call reports, the order in which
 * queued work runs, and that cancelling a skipped call stops the running work. WaitFor polls a
 * result until IsCompleted before the test asserts on it.
 */
using System.Collections.Generic;
using System.Threading;
using ElbeRen.Async;
using Xunit;

namespace Enterprise.Tests.Part015
{
    [Collection("ElbeRen singletons")]
    public class AsyncTests
    {
        /// <summary>
        /// Polls up to 100 times at 20 ms, about two seconds, so a hung delegate fails the
        /// assertion instead of blocking the test.
        /// </summary>
        private static void WaitFor(AsyncRes aResult)
        {
            for (int i = 0; i < 100 && !aResult.IsCompleted; i++)
                Thread.Sleep(20);
            Assert.True(aResult.IsCompleted);
        }

        [Fact]
        public void AsyncDoSkipsOrQueuesWorkWhileEarlierWorkIsActive()
        {
            ManualResetEvent release = new ManualResetEvent(false);
            List<string> ran = new List<string>();
            // Blocks until release is set, so the first call is still active when the second
            // arrives; the list is locked because the delegates may add to it from other threads.
            Dlg measurement = () => { release.WaitOne(); lock (ran) ran.Add("measurement"); };

            AsyncRes first = Async.Do(measurement, ReenteranceMode.SkipExisting);
            AsyncRes second = Async.Do(measurement, ReenteranceMode.SkipExisting);
            Assert.Equal(AsyncAction.Started, first.Result);
            Assert.Equal(AsyncAction.SkippingExistingAsync, second.Result);

            AsyncRes queuedA = Async.Do(() => { release.WaitOne(); lock (ran) ran.Add("A"); }, ReenteranceMode.Queue);
            AsyncRes queuedB = Async.Do(() => { lock (ran) ran.Add("B"); }, ReenteranceMode.Queue);
            Assert.Equal(AsyncAction.Wait, queuedB.Result);
            // Gives B time to start early if the queue let it; B must stay unstarted while A still
            // blocks on release.
            Thread.Sleep(100);
            Assert.False(queuedB.IsStarted);

            release.Set();
            WaitFor(first);
            WaitFor(queuedA);
            WaitFor(queuedB);
            // A runs before B, and the skipped call adds no second measurement entry.
            Assert.Equal(new[] { "A", "B" }, ran.FindAll(s => s != "measurement"));
            Assert.Single(ran.FindAll(s => s == "measurement"));
        }

        [Fact]
        public void CancelOrAbortOfASkippedCallStopsTheActiveWork()
        {
            bool finished = false;
            Dlg work = () => { Thread.Sleep(5000); finished = true; };
            AsyncRes running = Async.Do(work, ReenteranceMode.SkipExisting);
            // Waits up to a second for the work to start, so the second call finds it active
            // instead of racing its start.
            for (int i = 0; i < 50 && !running.IsStarted; i++)
                Thread.Sleep(20);
            AsyncRes skipped = Async.Do(work, ReenteranceMode.SkipExisting);
            Assert.Equal(AsyncAction.SkippingExistingAsync, skipped.Result);

            skipped.CancelOrAbort();
            WaitFor(running);
            // The work sleeps 5 seconds, longer than WaitFor's two-second window, so completing in
            // time with finished still false shows the abort cut it short.
            Assert.False(finished);
        }
    }
}
