/*
 * Collects characters into a line buffer and raises one message per completed line, so console
 * output arrives line by line rather than in fragments. Strings are fed through Write(char), and
 * Flush sends an unfinished line.
 */
using System.IO;
using System.Text;

namespace ElbeRen
{
    /// <summary>
    /// Console writer that passes each written line to the MessageHandler as a
    /// RedirectedFromConsol message, so console output shows in the message views and the log.
    /// </summary>
    public class TextBoxStreamWriter : TextWriter
    {
        private readonly StringBuilder line = new StringBuilder();
        private readonly object lineLock = new object();

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override void Write(char value)
        {
            string completed = null;
            lock (lineLock)
            {
                // Only '\n' ends a line. A trailing '\r' from a "\r\n" newline is trimmed, while a
                // '\r' elsewhere stays in the text.
                if (value == '\n')
                {
                    completed = line.ToString().TrimEnd('\r');
                    line.Length = 0;
                }
                else
                {
                    line.Append(value);
                }
            }
            // The message is raised after the lock is released, so handlers never run while it is
            // held and other writers are not blocked by them.
            if (completed != null)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.RedirectedFromConsol, completed);
            }
        }

        public override void Write(string value)
        {
            if (value == null)
            {
                return;
            }
            foreach (char c in value)
            {
                Write(c);
            }
        }

        public override void Flush()
        {
            string rest;
            lock (lineLock)
            {
                rest = line.ToString();
                line.Length = 0;
            }
            // An empty buffer raises nothing, so repeated Flush calls produce no empty messages.
            if (rest.Length > 0)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.RedirectedFromConsol, rest);
            }
        }
    }
}
