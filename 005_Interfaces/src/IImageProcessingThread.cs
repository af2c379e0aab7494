using System.Linq;

namespace Interfaces
{
    /// <summary>
    /// Background loop that loads frames and hands them to delegates; playback controls change its
    /// stepping direction and speed.
    /// </summary>
    public interface IImageProcessingThread
    {
        // start loading and Processing the Images 
        void startLoadingAndProcessing();
        void stopLoadingAndProcessing();
        
        // set the function to be called when an image is loaded (called from the backgroundworker thread)
        void setProcessFrameDelegate(ProcessFrame aProcessFrameDelegate);

        // set the function to be called when an image is loaded (called from the backgroundworker thread)
        void setImageLoadedDelegate(ProcessFrame anImageLoadedDelegate);

        // set the function to be called when the Processing of the frame is finished (called from the Form thread)
        void setProcessFrameFinishedDelegate(ProcessFrame aProcessFrameFinishedDelegate);

        // set the function to be called when the Processing of all frames is finished (called from the Form thread)
        void setAllProcessingFinished(ProcessFrame aAllProcessingFinishedDelegate);

        // some access functions
        bool ImageProcessingOn { get; set; }
        /// <summary>
        /// Total number of frames available to the loop.
        /// </summary>
        int TotalFrameCount { get; }
        /// <summary>
        /// Index of the frame currently being processed.
        /// </summary>
        int CurrentFrameIndex { get; }
        int getCurrentTimeNumber();

        bool VideoPlay { get; }
        bool VideoForward { get; set; }
        bool VideoSlow { get; }

        // for complete video system
        IjpgImage CurrentJpgImage { get; }
        /// <summary>
        /// Set this to end processing after one pass over all frames.
        /// </summary>
        bool FinishAfterFullRun { get; set; }
        IImageSource ImageSource { get; set; }

        // some other functions
        void oneStepForward();
        void oneStepBackward();
        void backward();
        void foward();
        void playPause();
        void play();
        void pause();
        void slowFast();
        void slow();
        void fast();

        // new skills
        void StepBackward(int i);
        /// <summary>
        /// Moves by i frames in one call, unlike oneStepForward and oneStepBackward, which move by
        /// one.
        /// </summary>
        void StepForward(int i);
        /// <summary>
        /// Mean of the real-time error, kept as a running value.
        /// </summary>
        float GetRealTimeErrorRunningMean { get; }
    }

    /// <summary>
    /// the camera sets the ImageProcessingThread which is referenced by all display elements
    /// if the camera is not discarded this one could be referenced as belonging to the camera
    /// and not be deleted. So another possibility is to hold a referens of one of his responsible
    /// display elements and refer to him. If he is closed the refecnece is null.
    /// </summary>
    public interface IImageProcessingThreadOwner
    {
        /// <summary>
        /// Holders expose the thread through this property.
        /// </summary>
        IImageProcessingThread ImageProcessingThread { get; }
    }
}
