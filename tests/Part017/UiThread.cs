using System;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace Enterprise.Tests.Part017
{
	/// <summary>
	/// Makes the test's thread work like the program's UI thread: web call completions and the view
	/// models' delay timers run on its dispatcher while the test pumps it.
	/// </summary>
	public sealed class UiThread : SynchronizationContext
	{
		private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

		public static void Start()
		{
			SetSynchronizationContext(new UiThread());
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => d(state)));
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

namespace Enterprise.Tests.Part017
{
	/// <summary>
	/// Holds what is posted to it and runs none of it: a web call started under it never gets its
	/// completion run (there the view model shows WPF message boxes, which don't load under Mono).
	/// </summary>
	public sealed class HeldCompletions : System.Threading.SynchronizationContext
	{
		public int Posted;

		public override void Post(System.Threading.SendOrPostCallback d, object state)
		{
			System.Threading.Interlocked.Increment(ref Posted);
		}

		public override System.Threading.SynchronizationContext CreateCopy()
		{
			return this;
		}
	}
}
