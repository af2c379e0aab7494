// Stand-in for the NSpring logging library (not served on NuGet): a small working file logger
// with only the members ElbeRen.MessageHandler and ElbeRen.IO.NorrotraLogger call
// (CreateFileLogger, EventFormatter.Suffix, IsBufferingEnabled, BufferSize, Open, IsOpen, Log,
// Flush, Close).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace NSpring.Logging
{
    /// <summary>Severity of a logged event.</summary>
    public enum Level
    {
        Info
    }

    /// <summary>Formats an event from a pattern in which "{ts}" stands for the event's local time
    /// (yyyy-MM-dd HH:mm:ss.fff), "{z}" for its offset from UTC (+hh:mm) and "{msg}" for the
    /// message. Suffix is added after each event (the file logger ends each event's line
    /// itself).</summary>
    public class EventFormatter
    {
        public EventFormatter(string pattern)
        {
            Pattern = pattern ?? "{msg}";
            Suffix = "";
        }

        public string Pattern { get; set; }

        public string Suffix { get; set; }

        public string Format(Level level, DateTime time, string message)
        {
            // One pass, so a message that holds "{ts}" is written as it is.
            return Regex.Replace(Pattern, @"\{(ts|z|msg)\}", field =>
                field.Value == "{ts}" ? time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                : field.Value == "{z}" ? time.ToString("zzz")
                : message) + Suffix;
        }
    }

    /// <summary>Writes events to a file, one line each, optionally buffered until BufferSize events
    /// wait or Flush is called.</summary>
    public class Logger
    {
        private readonly string filePath;
        private readonly List<string> buffer = new List<string>();
        private readonly object sync = new object();
        private StreamWriter writer;

        protected Logger(string filePath, string pattern)
        {
            this.filePath = filePath;
            EventFormatter = new EventFormatter(pattern);
            BufferSize = 1;
        }

        public static Logger CreateFileLogger(string filePath, string pattern)
        {
            return new Logger(filePath, pattern);
        }

        public EventFormatter EventFormatter { get; set; }

        public bool IsBufferingEnabled { get; set; }

        public int BufferSize { get; set; }

        public bool IsOpen
        {
            get { lock (sync) { return writer != null; } }
        }

        public void Open()
        {
            lock (sync)
            {
                if (writer != null)
                    return;
                string dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                writer = new StreamWriter(new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), new UTF8Encoding(false));
            }
        }

        public void Log(Level level, string message)
        {
            lock (sync)
            {
                if (writer == null)
                    throw new InvalidOperationException("Logger is not open");
                buffer.Add(EventFormatter.Format(level, DateTime.Now, message) + Environment.NewLine);
                if (!IsBufferingEnabled || buffer.Count >= BufferSize)
                    WriteBuffer();
            }
        }

        public void Flush()
        {
            lock (sync)
            {
                if (writer != null)
                    WriteBuffer();
            }
        }

        public void Close()
        {
            lock (sync)
            {
                if (writer == null)
                    return;
                WriteBuffer();
                writer.Dispose();
                writer = null;
            }
        }

        private void WriteBuffer()
        {
            foreach (string entry in buffer)
                writer.Write(entry);
            buffer.Clear();
            writer.Flush();
        }
    }
}
