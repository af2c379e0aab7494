/*
 * Event arguments for image notifications, adding the name of the image that raised the event.
 */
using System;
using System.Drawing;


namespace ElbeRen
{
    public class ImageEventArgs : NorrotraEvent
    {                
        public const String IMAGE_EVENT_NAME_IMAGE_CHANGED = "Image changed";



        public String EventImageName;
    }
}
