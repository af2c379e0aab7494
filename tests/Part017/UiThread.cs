using System;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace Enterprise.Tests.Part017
{
	/// <summary>
	/// Makes the test's thread work like the program's UI thread: web call completions and the view
	/// models' delay timers run on its dispatcher while the test pumps it. Start it in the test's
	/// body, not in the class's constructor: xunit counts every web call started under the context
	/// it wraps around the constructor's and waits, without a bound, for all of them to complete
	/// after the body, and a completion posted here after the last pump never runs. Completions of
	/// an earlier test (a later body started another UiThread) are dropped.
	/// </summary>
	public sealed class UiThread : SynchronizationContext
	{
		private static UiThread current;
		private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

		public static void Start()
		{
			if (Current == current && current != null) return;
			current = new UiThread();
			SetSynchronizationContext(current);
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			dispatcher.BeginInvoke(DispatcherPriority.Normal, () => { if (current == this) d(state); });
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		/// <summary>
		/// Runs the dispatcher until the condition holds (at most 20 seconds).
		/// </summary>
		public static void PumpUntil(Func<bool> condition, string what)
		{
			var frame = new DispatcherFrame();
			var until = DateTime.UtcNow.AddSeconds(20);
			var check = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
			check.Tick += (s, e) => { if (condition() || DateTime.UtcNow > until) frame.Continue = false; };
			check.Start();
			Dispatcher.PushFrame(frame);
			check.Stop();
			Assert.True(condition(), what);
		}
	}
}
