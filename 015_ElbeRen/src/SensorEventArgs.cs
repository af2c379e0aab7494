/*
 * Event arguments for sensor notifications. The constants are the EventName strings for a
 * measurement taken and for measuring started and stopped.
 */
using System;

namespace ElbeRen
{
    public class SensorEventArgs : NorrotraEvent  
    {                
        public const String SENSOR_EVENT_NAME_MEASSUREMENT_TAKEN = "meassurement taken";
        public const String SENSOR_EVENT_NAME_MEASSURING_STARTED = "meassuring started";
        public const String SENSOR_EVENT_NAME_MEASSURING_FINISHED = "meassuring stopped";

    }
}
