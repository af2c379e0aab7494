using System;

namespace Interfaces
{
    /// <summary>
    /// Callers attach the delegates before calling Start so that no frames are missed.
    /// </summary>
    public interface IMinCamera
    {
        // define a delegate of the image arrived function in subscribing classes
        ImageArrivedDelgate ImageArrived { get; set; }
        ImageSavedDelgate ImageToBeProcessed { get; set; }
        RecordingFinishedDelegate RecordingFinished { get; set; }

        void Start();
        void Close();
        /// <summary>
        /// Records aNumberOfImages frames to aPath, using aFilePrefix in each file name.
        /// </summary>
        void RecordImages(int aNumberOfImages, String aPath, String aFilePrefix);        
    }
}
