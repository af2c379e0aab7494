/*
 * Event arguments for application-controller notifications. The constants are the EventName
 * strings for image capture, processing start and finish, and a received trigger.
 */
using System;

namespace ElbeRen
{
    public class ApplicationControllerEventArgs : NorrotraEvent  
    {     


        public const String APP_EVENT_NAME_IMAGE_CAPTURED = "Image Captured";
        public const String APP_EVENT_NAME_PROCESSING_STARTED = "Processing started";
        public const String APP_EVENT_NAME_PROCESSING_FINISHED = "Processing finished";
        public const String APP_EVENT_NAME_TRIGGER_RECEIVED = "Trigger received";


    }
}
