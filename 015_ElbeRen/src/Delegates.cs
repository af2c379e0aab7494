/*
 * Declares the delegate types that the library's events and callbacks use. Six follow the
 * sender-plus-arguments event pattern; statusMessage takes only a StreamingStatus, and
 * ProcessObjectDelegate takes one untyped object.
 */
namespace ElbeRen
{
    // Event and callback signatures raised by this library's classes.
    public delegate void statusMessage(StreamingStatus aStreamingStatus);

    public delegate void CameraDeviceEventHandler(object sender, CameraDeviceEventArgs e);

    public delegate void ApplicationControllerEventHandler(object sender, ApplicationControllerEventArgs e);

    public delegate void MessageEventHandler(object sender, MessageEventsArgs e);

    public delegate void ImageEventHandler(object sender, ImageEventArgs e);

    public delegate void SensorEventHandler(object sender, SensorEventArgs e);

    public delegate void IOEventHandler(object sender, IoEventArgs e);

    /// <summary>
    /// Pairs a message category from MessageHandler with its text.
    /// </summary>
    public delegate void ProgressOutletString(MessageHandler.MessageEventTypes aMessageType, string aMessage);

    public delegate void ProcessObjectDelegate(object anObject);
}
