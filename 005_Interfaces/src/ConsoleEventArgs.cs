/*
 * Defines the handler signature and payload for console events: the constants are the values used
 * to tag EventType, and the public fields carry a name, a message and any extra object chosen by
 * whoever raises the event.
 */
using System;

namespace Interfaces
{
    public delegate void ConsoleEventHandler(object sender, ConsoleEventArgs e);

    public class ConsoleEventArgs : EventArgs
    {
        public const string CONSOLE_EVENT_TYPE_INFORMATION = "Information";
        public const string CONSOLE_EVENT_TYPE_WARNING = "Warning";
        public const string CONSOLE_EVENT_TYPE_ERROR = "Error";
        public const string CONSOLE_EVENT_TYPE_WRITELN = "WriteLine";
        public const string CONSOLE_EVENT_TYPE_READLINE = "ReadLine";
        public const string CONSOLE_EVENT_TYPE_READLINE_RETURN = "ReadLineReturn";

        public string EventName;
        public string EventType;
        public string EventMessage;
        public object EventData;

        /// <summary>
        /// Set once, from the local clock, when the instance is created, and never read outside the
        /// class.
        /// </summary>
        private DateTime EventTime;

        public ConsoleEventArgs()
        {
            EventTime = DateTime.Now;
        }
    }
}
