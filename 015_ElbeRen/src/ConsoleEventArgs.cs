/*
 * Event arguments for console messages and console read and write requests. The first three
 * constants have the same values as the EVENT_TYPE constants of the base class.
 */
using System;

namespace ElbeRen
{
    public class ConsoleEventArgs : NorrotraEvent  
    { 
        public const String CONSOLE_EVENT_TYPE_INFORMATION = "Information";
        public const String CONSOLE_EVENT_TYPE_WARNING = "Warning";
        public const String CONSOLE_EVENT_TYPE_ERROR = "Error";
        public const String CONSOLE_EVENT_TYPE_WRITELN = "WriteLine";
        public const String CONSOLE_EVENT_TYPE_READLINE = "ReadLine";
        public const String CONSOLE_EVENT_TYPE_READLINE_RETURN = "ReadLineReturn";



    }
}
