/*
 * Event arguments for IO notifications. The package send and receive names have the same strings
 * as the data send and receive names, so an EventName comparison matches both names of each pair.
 */
using System;

namespace ElbeRen
{
    public class IoEventArgs : NorrotraEvent  
    {     
        public const String IO_EVENT_NAME_DATA_RECEIVED = "data recieved";
        public const String IO_EVENT_NAME_DATA_SEND = "data send";
        public const String IO_EVENT_NAME_PACKAGE_SEND = "data send";
        public const String IO_EVENT_NAME_PACKAGE_RECEIVED = "data recieved";
        public const String IO_EVENT_NAME_IO_STARTED = "IO started";
        public const String IO_EVENT_NAME_IO_FINISHED = "IO stopped";

    }
}
