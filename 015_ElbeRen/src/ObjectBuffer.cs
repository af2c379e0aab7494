/*
 * Queues objects for one background thread that hands them, oldest first, to a registered
 * callback. Producers add from any thread and set bufferEmpty, which in practice signals that
 * items are waiting. The worker resets it when it finds the list empty. The head item stays in the
 * list while the callback runs and is removed afterwards, so AddSingleton can replace a queued
 * item in place. Start creates the worker, and Pause and Resume gate it between items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ElbeRen
{
    public class ObjectBuffer
    {
        private readonly ManualResetEvent pauseResume = new ManualResetEvent(true);
        private Thread worker;
        private volatile bool cancel;
        private string name;
        private readonly ManualResetEvent bufferEmpty = new ManualResetEvent(false);
        private System.Collections.ArrayList objectBuffer = new System.Collections.ArrayList();
        private readonly object objectBufferLock = new object();
        private readonly object objectLock = new object();
        private ProcessObjectDelegate processObject;
        /// <summary>
        /// Maps a singleton name to the object last added under it, so a newer object can take the
        /// place of an older one still waiting.
        /// </summary>
        private Hashtable singletonObjectList = new Hashtable();
        private int bufferFullishDisplayCounter;
        private long droppedSingletonObjects;

        public ObjectBuffer(string name)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Creating objectBuffer: " + name + ".");
            this.name = name;
            this.objectBuffer = new System.Collections.ArrayList();
        }

        public string Name { get { return name; } }

        public void Start()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Starting objectBuffer: " + name + ".");
            this.worker = new Thread(this.DoWork) { Name = this.name };
            this.worker.Start();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Started objectBuffer: " + name + ".");
        }

        public void Stop()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Stopping objectBuffer: " + name + ".");
            cancel = true;
            // Both events are set so a worker blocked on either wait wakes, sees cancel and leaves
            // its loop.
            this.pauseResume.Set();
            this.bufferEmpty.Set();
            if (this.worker != null)
            {
                // The worker gets five seconds, which may include finishing a callback in
                // progress, before it is aborted.
                if (this.worker.Join(5000))
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Stopped objectBuffer: " + name + ".");
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "Stopping objectBuffer not succesfull: " + name + ".");
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "Killing objectBuffer: " + name + ".");
                    this.worker.Abort();
                }
            }
        }

        public void Pause()
        {
            this.pauseResume.Reset();
        }

        public void Resume()
        {
            this.pauseResume.Set();
        }

        public void SetProcessObjectCallBack(ProcessObjectDelegate aProcessObjectDelegate)
        {
            processObject = aProcessObjectDelegate;
        }

        private void DoWork()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Started thread objectBuffer: " + name + ".");

            while (!this.cancel)
            {
                this.bufferEmpty.WaitOne();

                lock (this.objectBufferLock)
                {
                    if (this.objectBuffer.Count == 0)
                    {
                        // The reset happens only under the lock and only when the list is empty.
                        // Add sets the event after its own locked append, so a concurrently added
                        // item is not missed.
                        this.bufferEmpty.Reset();
                    }
                }

                if ((processObject != null) && (objectBuffer.Count > 0))
                {
                    // should not be needed (but just to be sure) lock thiswhile processing, then no need to lock when adding
                    object current;
                    lock (this.objectLock)
                    {
                        current = this.objectBuffer[0];
                        // The callback runs on this worker thread while objectLock is held, so
                        // AddSingleton cannot swap an entry during processing.
                        processObject.Invoke(current);
                    }
                    lock (this.objectBufferLock)
                    {
                        // The head is removed only if it is still the processed object. If Clear
                        // emptied the list, or AddSingleton replaced the head after processing,
                        // the new entry stays and is processed next.
                        if (this.objectBuffer.Count > 0 && this.objectBuffer[0] == current)
                        {
                            this.objectBuffer.RemoveAt(0);
                        }
                    }
                }
                // Pause takes effect here, after the current item is finished, not in the middle
                // of a callback.
                this.pauseResume.WaitOne();
            }
        }

        public int BufferCount()
        {
            return objectBuffer.Count;
        }

        public void Add(Object anObject)
        {
            // locking doesn't seem to help if no copy of objectBuffer is done. Not sure about synch between threads.
            lock (this.objectBufferLock)
            {
                this.objectBuffer.Add(anObject);
            }

            if (objectBuffer.Count > 20)
            {
                bufferFullishDisplayCounter++;
                // While more than 20 items are queued, every 21st add logs the count at Debug
                // level and restarts the counter.
                if (bufferFullishDisplayCounter > 20)
                {
                    bufferFullishDisplayCounter = 0;
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "ObjectBuffer: " + name + " count: " + objectBuffer.Count);
                }
            }

            this.bufferEmpty.Set();
        }

        public void AddRange(List<object> aObjectList)
        {
            // locking doesn't seem to help if no copy of objectBuffer is done. Not sure about synch between threads.
            lock (this.objectBufferLock)
            {
                this.objectBuffer.AddRange(aObjectList);
            }

            if (objectBuffer.Count > 20)
            {
                bufferFullishDisplayCounter++;
                if (bufferFullishDisplayCounter > 20)
                {
                    bufferFullishDisplayCounter = 0;
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "ObjectBuffer: " + name + " count: " + objectBuffer.Count);
                }
            }

            this.bufferEmpty.Set();
        }

        public void AddSingleton(Object anObject, string aName)
        {
            bool addObject;
            int foundIndex;
            if (singletonObjectList.ContainsKey(aName))
            {
                addObject = false;
                lock (this.objectBufferLock)
                {
                    foundIndex = objectBuffer.IndexOf(singletonObjectList[aName]);
                    if (foundIndex >= 0)
                    {
                        lock (this.objectLock)
                        {
                            // Replacing in place keeps the queue position of the superseded
                            // object, which is counted as dropped.
                            objectBuffer[objectBuffer.IndexOf(singletonObjectList[aName])] = anObject;
                        }
                        droppedSingletonObjects++;
                    }
                    else
                    {
                        addObject = true;
                    }

                    singletonObjectList[aName] = anObject;

                    if (addObject)
                    {
                        // The previous object was already consumed, so the new one is appended.
                        // Add takes objectBufferLock again, which Monitor allows on the same
                        // thread.
                        Add(anObject);
                    }
                }
            }
            else
            {
                singletonObjectList.Add(aName, anObject);
                Add(anObject);
            }
        }

        public void Clear()
        {
            lock (this.objectBufferLock)
            {
                // Singleton names are kept, so a later AddSingleton for a known name finds no
                // match and appends. The event stays set, and the worker resets it on its next
                // pass.
                this.objectBuffer.Clear();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "ObjectBuffer: " + name + " has been cleared.");
            }
        }
    }
}
