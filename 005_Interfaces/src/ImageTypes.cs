using System;
using System.Linq;
using System.Drawing;

namespace Interfaces
{
    // some delegates to handle callbacks to other classes easily
    public delegate void ProcessFrame(Bitmap anImage, IjpgImage imageInfo); // to process an new image
    /// <summary>
    /// camNumber tells apart frames from several cameras that share one handler.
    /// </summary>
    public delegate void ImageArrivedDelgate(Bitmap anImage, Int32 camNumber); // is called from miniCam when image Arrived on the camera
    /// <summary>
    /// Also carries the saved file path, so handlers can reload or log it.
    /// </summary>
    public delegate void ImageSavedDelgate(Bitmap anImage, Int32 camNumber, String anImagePathe);// is called from miniCam when image has been saved on disk
    public delegate void OverlayObjectEditedCallBack(IOverlayObj anOverlayObj, InteractiveOverlayEditCommands editCommand);// is called from the image display control when an event happens on the overlayObj
    public delegate void MouseDownOverObjCallBack(Point mouseLocation, IOverlayObj anOverlayObj);// is called from imageProcessing or similar when the mouse is close to an overlayObj. In a way this is like an overloading of the interactiveEdit functions which should be abstracted at a higher level
    public delegate void MouseLocationCallback(Object sender, IPixel aPixel);// is called from the mouse handler
    /// <summary>
    /// Takes no arguments; handlers read any state they need from the camera.
    /// </summary>
    public delegate void RecordingFinishedDelegate(); // is called when a camera (could be virtual) is finished
}
