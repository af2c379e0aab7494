using System.Collections.Concurrent;
using System.Threading;

namespace Enterprise.Tests.Part033
{
	/// <summary>
	/// Stands for the UI thread of a window: work posted to it is held, not run, so a view
	/// model's completion (which shows WPF message boxes) stays out of a test under Mono.
	/// </summary>
	public sealed class QueueingContext : SynchronizationContext
	{
		public readonly ConcurrentQueue<SendOrPostCallback> Posted = new ConcurrentQueue<SendOrPostCallback>();

		public override void Post(SendOrPostCallback d, object state)
		{
			Posted.Enqueue(d);
		}

		public static T Under<T>(System.Func<T> action)
		{
			var previous = Current;
			SetSynchronizationContext(new QueueingContext());
			try { return action(); }
			finally { SetSynchronizationContext(previous); }
		}
	}
}
