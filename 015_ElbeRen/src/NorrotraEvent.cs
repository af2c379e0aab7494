/*
 * Base event arguments for the library's events: name, type and message strings, an arbitrary data
 * payload, and a creation timestamp.
 */
using System;

namespace ElbeRen
{
    public class NorrotraEvent : EventArgs
    {
        public const String EVENT_TYPE_INFORMATION = "Information";
        public const String EVENT_TYPE_WARNING = "Warning";
        public const String EVENT_TYPE_ERROR = "Error";

        public  String EventName;
        public String EventType;
        public String EventMessage;
        
        public object EventData;

        public DateTime EventTime;

        public NorrotraEvent()
        {
            // Local time, taken when the arguments are created rather than when the event is
            // raised.
            EventTime = DateTime.Now;
        }

    }
}
