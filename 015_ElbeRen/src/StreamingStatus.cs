/*
 * Holds a snapshot of streaming statistics. The eight-argument constructor copies each value into
 * a private field exposed through a get-only property, and the parameterless constructor leaves
 * every field at its default: zero counts and TimeSpan.Zero. No member changes a field after
 * construction, so new figures need a new instance.
 */
using System;

namespace ElbeRen
{
    public class StreamingStatus
    {
        private long statusTotalImageCount;
        private long statusTotalDroppedFramesCount;
        private float averageFPS;
        /// <summary>
        /// These three are unsigned and cannot hold negative values, so callers must convert any
        /// signed source before passing it in.
        /// </summary>
        private ulong averageFileSize;
        private ulong freeBytesAvailable;
        private ulong timeLeft;
        private TimeSpan streamingTimeSpan;
        private int usedUdpStreamingImageBuffer;

        public long StatusTotalImageCount
        {
            get { return statusTotalImageCount; }
        }

        public long StatusTotalDroppedFramesCount
        {
            get { return statusTotalDroppedFramesCount; }
        }

        public float AverageFps
        {
            get { return averageFPS; }
        }

        public ulong AverageFileSize
        {
            get { return averageFileSize; }
        }

        public ulong FreeBytesAvailable
        {
            get { return freeBytesAvailable; }
        }

        public ulong TimeLeft
        {
            get { return timeLeft; }
        }

        public TimeSpan StreamingTimeSpan
        {
            get { return streamingTimeSpan; }
        }

        public int UsedUdpStreamingImageBuffer
        {
            get { return usedUdpStreamingImageBuffer; }
        }

        //contructor
        public StreamingStatus(long statusTotalImageCount, long statusTotalDroppedFramesCount, float averageFps, 
        ulong averageFileSize, ulong freeBytesAvailable, ulong timeLeft, TimeSpan streamingTimeSpan, int usedUdpStreamingImageBuffer)
        {
            this.statusTotalImageCount = statusTotalImageCount;
            this.statusTotalDroppedFramesCount = statusTotalDroppedFramesCount;
            // This is the only field whose name differs from its parameter, so it needs no this
            // prefix.
            averageFPS = averageFps;
            this.averageFileSize = averageFileSize;
            this.freeBytesAvailable = freeBytesAvailable;
            this.timeLeft = timeLeft;
            this.streamingTimeSpan = streamingTimeSpan;
            this.usedUdpStreamingImageBuffer = usedUdpStreamingImageBuffer;
        }

        public StreamingStatus()
        {
        }
    }
}
