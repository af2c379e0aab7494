/*
 * Connects the host and the simulated board through two one-way queues of text lines. The host
 * calls WriteLineIn to queue a line that the board's reader takes with ReadLineIn. The board
 * builds its replies with WriteOut and WriteLineOut and queues each finished line for the host to
 * take with ReadLineOut. Both reads return null when their queue is empty, and a single shared
 * instance serves both sides.
 */
using LanviZa.Interfaces.SerialPort;
using System.Collections.Generic;
using System.Text;

namespace LanviZa.Simulator.Com
{
    public class SerialBufferSimulator : ISerialBuffer
    {
        private static object instanceSyncLock = new object();

        private static object inBufferSyncLock = new object();
        private static object outBufferSyncLock = new object();
        private static object outLineSyncLock = new object();
        private static ISerialBuffer _Instance;

        /// <summary>
        /// Lines from the host to the board.
        /// </summary>
        private Queue<string> InBuffer;
        /// <summary>
        /// Finished board lines waiting for the host.
        /// </summary>
        private Queue<string> OutBuffer;

        private StringBuilder CurrentInLine;
        private StringBuilder CurrentOutLine;

        private SerialBufferSimulator()
        {
            // 10000 is only the starting capacity; a Queue grows past it.
            InBuffer = new Queue<string>(10000);
            OutBuffer = new Queue<string>(10000);
        }

        public static ISerialBuffer Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (instanceSyncLock)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new SerialBufferSimulator();
                        }
                    }
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Counts queued lines, not bytes; the same holds for OutBytesToRead.
        /// </summary>
        public int InBytesToRead
        {
            get { return InBuffer.Count; }
        }

        public int OutBytesToRead
        {
            get { return OutBuffer.Count; }
        }

        public void WriteIn(object message)
        {
            if (CurrentInLine == null)
            {
                CurrentInLine = new StringBuilder();
            }

            if (message != null)
            {
                CurrentInLine.Append(message.ToString());
            }
        }

        /// <summary>
        /// With nothing pending and a null message, this queues an empty line, which the board
        /// drops.
        /// </summary>
        public void WriteLineIn(object message)
        {
            WriteIn(message);

            var result = CurrentInLine.ToString();
            lock (inBufferSyncLock)
            {
                InBuffer.Enqueue(result);
            }

            CurrentInLine = null;
        }

        public void WriteLineIn()
        {
            WriteLineIn(null);
        }

        public void WriteOut(object message)
        {
            lock (outLineSyncLock)
            {
                if (CurrentOutLine == null)
                {
                    CurrentOutLine = new StringBuilder();
                }

                if (message != null)
                {
                    CurrentOutLine.Append(message.ToString());
                }
            }
        }

        public void WriteLineOut(object message)
        {
            // The lock can be taken again by WriteOut on the same thread, so appending the last
            // part and queueing the line happen under one hold.
            lock (outLineSyncLock)
            {
                WriteOut(message);

                if (CurrentOutLine != null)
                {
                    var result = CurrentOutLine.ToString();

                    lock (outBufferSyncLock)
                    {
                        OutBuffer.Enqueue(result);
                    }
                }

                // The next WriteOut starts a fresh line.
                CurrentOutLine = null;
            }
        }

        public void WriteLineOut()
        {
            WriteLineOut(null);
        }

        /// <summary>
        /// The count check and the Dequeue share one lock, so two readers cannot both take the last
        /// line.
        /// </summary>
        public string ReadLineIn()
        {
            lock (inBufferSyncLock)
            {
                if (InBytesToRead == 0)
                {
                    return null;
                }

                return InBuffer.Dequeue();
            }
        }

        public string ReadLineOut()
        {
            lock (outBufferSyncLock)
            {
                if (OutBytesToRead == 0)
                {
                    return null;
                }

                return OutBuffer.Dequeue();
            }
        }

        public void DiscardOutBuffer()
        {
            lock (outBufferSyncLock)
            {
                OutBuffer.Clear();
            }
        }
    }
}
