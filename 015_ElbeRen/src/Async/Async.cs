using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace ElbeRen.Async
{
    public delegate void Dlg();

    /// <summary>
    /// What Async.Do does when work of the same method is already pending or running.
    /// Allow: run at once beside it. Queue: all queued work runs one item after another, in
    /// order. Serialize: work of the same method runs one after another. SkipExisting: the new
    /// work is dropped while the earlier one is still active.
    /// </summary>
    public enum ReenteranceMode
    {
        Allow,
        Queue,
        Serialize,
        SkipExisting
    }

    /// <summary>
    /// The decision Async.Do took for one call.
    /// </summary>
    public enum AsyncAction
    {
        Started,
        Wait,
        SkippingExistingAsync
    }

    /// <summary>
    /// The handle of one Async.Do call.
    /// </summary>
    public class AsyncRes
    {
        private readonly object stateLock = new object();
        private readonly Dlg callback;
        private Thread thread;
        private bool isStarted;
        private bool isCompleted;
        private bool isCancelled;

        internal AsyncRes(Dlg aCallback, AsyncAction aResult, AsyncRes anExisting)
        {
            callback = aCallback;
            Result = aResult;
            Existing = anExisting;
        }

        public AsyncAction Result { get; private set; }

        /// <summary>
        /// The active work this call waited for or was skipped for.
        /// </summary>
        public AsyncRes Existing { get; private set; }

        public bool IsStarted
        {
            get { lock (stateLock) { return isStarted; } }
        }

        public bool IsCompleted
        {
            get { lock (stateLock) { return isCompleted; } }
        }

        /// <summary>
        /// Work not yet started will not run; running work is aborted. For a skipped call the
        /// active work it was skipped for is cancelled or aborted.
        /// </summary>
        public void CancelOrAbort()
        {
            if (Result == AsyncAction.SkippingExistingAsync)
            {
                if (Existing != null)
                {
                    Existing.CancelOrAbort();
                }
                return;
            }
            Thread runningThread = null;
            lock (stateLock)
            {
                if (isCompleted)
                {
                    return;
                }
                isCancelled = true;
                if (isStarted)
                {
                    runningThread = thread;
                }
            }
            if (runningThread != null && runningThread != Thread.CurrentThread)
            {
                runningThread.Abort();
            }
        }

        /// <summary>
        /// Runs the work on the calling thread unless it was cancelled first.
        /// </summary>
        internal void Run()
        {
            lock (stateLock)
            {
                if (isCancelled)
                {
                    isCompleted = true;
                    return;
                }
                isStarted = true;
                thread = Thread.CurrentThread;
            }
            try
            {
                callback();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception exception)
            {
                MessageHandler.Instance.ExceptionOccured("Async.Do: " + callback.Method.Name, exception);
            }
            finally
            {
                lock (stateLock)
                {
                    isCompleted = true;
                }
            }
        }

        internal void MarkSkipped()
        {
            lock (stateLock)
            {
                isCompleted = true;
            }
        }
    }

    /// <summary>
    /// Runs work off the caller's thread (Do) or on a control's UI thread (UI).
    /// </summary>
    public static class Async
    {
        private static readonly object queueLock = new object();
        // Pending and running work per key; the first entry is the one running.
        private static readonly Dictionary<object, LinkedList<AsyncRes>> active = new Dictionary<object, LinkedList<AsyncRes>>();
        private static readonly object sharedQueueKey = new object();

        public static AsyncRes Do(Dlg callback)
        {
            return Do(callback, ReenteranceMode.Allow);
        }

        public static AsyncRes Do(Dlg callback, ReenteranceMode mode)
        {
            if (mode == ReenteranceMode.Allow)
            {
                AsyncRes free = new AsyncRes(callback, AsyncAction.Started, null);
                StartThread(free, null);
                return free;
            }
            object key = mode == ReenteranceMode.Queue ? sharedQueueKey : callback.Method;
            lock (queueLock)
            {
                LinkedList<AsyncRes> list;
                if (!active.TryGetValue(key, out list))
                {
                    list = new LinkedList<AsyncRes>();
                    active[key] = list;
                }
                if (list.Count > 0)
                {
                    if (mode == ReenteranceMode.SkipExisting)
                    {
                        AsyncRes skipped = new AsyncRes(callback, AsyncAction.SkippingExistingAsync, list.First.Value);
                        skipped.MarkSkipped();
                        return skipped;
                    }
                    AsyncRes waiting = new AsyncRes(callback, AsyncAction.Wait, list.Last.Value);
                    list.AddLast(waiting);
                    return waiting;
                }
                AsyncRes started = new AsyncRes(callback, AsyncAction.Started, null);
                list.AddLast(started);
                StartThread(started, key);
                return started;
            }
        }

        private static void StartThread(AsyncRes aRes, object key)
        {
            Thread thread = new Thread(() => RunChain(aRes, key));
            thread.IsBackground = true;
            thread.Name = "Async.Do";
            thread.Start();
        }

        /// <summary>
        /// Runs the work, then each item queued behind it under the same key.
        /// </summary>
        private static void RunChain(AsyncRes aRes, object key)
        {
            AsyncRes current = aRes;
            while (current != null)
            {
                current.Run();
                if (key == null)
                {
                    return;
                }
                lock (queueLock)
                {
                    LinkedList<AsyncRes> list = active[key];
                    list.RemoveFirst();
                    if (list.Count == 0)
                    {
                        active.Remove(key);
                        current = null;
                    }
                    else
                    {
                        current = list.First.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the work on the control's UI thread: queued (BeginInvoke) when async is true (the
        /// default), else waiting for it (Invoke). Runs it directly when already on that thread or the
        /// control has no window yet; does nothing for a disposed control.
        /// </summary>
        public static void UI(Dlg callback, Control control, bool async = true)
        {
            if (control == null || control.IsDisposed)
            {
                return;
            }
            if (control.InvokeRequired)
            {
                if (async)
                {
                    control.BeginInvoke(callback);
                }
                else
                {
                    control.Invoke(callback);
                }
            }
            else
            {
                callback();
            }
        }
    }
}
