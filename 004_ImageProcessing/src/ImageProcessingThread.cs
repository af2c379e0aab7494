using ImageProcessing.Logical;
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Interfaces;
using ElbeRen.SystemTools;

namespace ImageProcessing
{
    /// <summary>
    /// The imageLoadingAndProcessingThread is started if a ImageSource is provided.
    /// It loads an image and calls all the processFrameDelegates.
    /// </summary>
    public class ImageProcessingThread : IImageProcessingThread
    {
        
        /// <summary>
        /// Long file-name stamp, for example 2015_03_02_12_30_05_250. Lowercase mm would mean
        /// minutes, so the month must stay MM.
        /// </summary>
        public const string DATE_TIME_FORMAT_LONG = "yyyy_MM_dd_HH_mm_ss_fff"; //NOTE capital MM
        /// <summary>
        /// Short stamp with exactly four underscore-separated parts. DateStringShort relies on this
        /// count to tell it from the long format.
        /// </summary>
        public const string DATE_TIME_FORMAT_SHORT = "HH_mm_ss_fff";
        /// <summary>
        /// Default camera prefix tried first by AnalyseDirectory(string). Includes the trailing
        /// underscore, so the time stamp starts right after it.
        /// </summary>
        public const string CAMERA_STRING = "192.168.1.222_";

        /// <summary>
        /// hh is the 12-hour clock, so 13:05 would show as 01:05.
        /// </summary>
        private const string STATUS_BAR_TIME_FORMAT = "hh:mm:ss.fff";
        private ThreadStart imageLoadingAndProcessingThreadEntryPoint;
        private Thread imageLoadingAndProcessingThread;
        private EventWaitHandle videoPauseWait;
        private EventWaitHandle videoSlowWait;
        private AutoResetEvent videoRealTimeWait;
        private EventWaitHandle captureTriggerWait; //used when wantin to capture an image from hardware triggering.
        private bool videoRealTime = false;
        /// <summary>
        /// Starts false, so videoSlowWait below is created signalled.
        /// </summary>
        private bool videoSlow = false;
        /// <summary>
        /// Longest time videoSlowWait.WaitOne blocks on each frame, and only while that event is
        /// reset.
        /// </summary>
        private int videoSlowDownMills = 500;
        private bool imageLoadingOn = true;
        private bool imageProcessingOn = true;
        private long now, preProcessTime;
        private bool waitForCaptureTrigger = false; //used when wantin to capture an image from hardware triggering.
        /// <summary>
        /// Added to currentFrameIndex after each non-single-step frame. Only +1 and -1 are ever
        /// assigned.
        /// </summary>
        private int frameStep = 1;
        private int currentFrameIndex;
        private int totalFrameCount;
        private bool videoPlay;
        private bool pauseAfterCount = false;
        /// <summary>
        /// With pauseAfterCount on, playback pauses once counter exceeds this, so after 11 frames
        /// for a value of 10.
        /// </summary>
        private int pauseCount = 10;
        private int counter;
        /// <summary>
        /// Keyed by the time stamp in the file name. Replaced from a FileImageSource when the thread
        /// starts.
        /// </summary>
        private SortedList imageFileList;
        private bool singelFrameMode = false;
        private bool finishAfterFullRun = true;
        private Bitmap currentBitmapImage;
        private IjpgImage currentJpgImage;
        private IjpgImage previousJpgImage;
        private bool videoForward = true;
        private ProcessFrame processFrameDelegate;
        private ProcessFrame imageLoadedDelegate;
        private ProcessFrame processFinishedDelegate;
        private ProcessFrame allProcessingFinishedDelegate;
        /// <summary>
        /// Each mean covers the last 20 samples, in milliseconds.
        /// </summary>
        ElbeRen.MathsAndStats.RunningMean realTimeErrorRunningMeanMS = new ElbeRen.MathsAndStats.RunningMean(20);
        ElbeRen.MathsAndStats.RunningMean meanTimeMsProcessImageDel = new ElbeRen.MathsAndStats.RunningMean(20);
        ElbeRen.MathsAndStats.RunningMean meanTimeMsProcessFinishedDel = new ElbeRen.MathsAndStats.RunningMean(20);
        ElbeRen.MathsAndStats.RunningMean meanTimeMsImageLoadedDel = new ElbeRen.MathsAndStats.RunningMean(20);
        ElbeRen.MathsAndStats.RunningMean meanTimeMsImageLoadDel = new ElbeRen.MathsAndStats.RunningMean(20);
        IImageSource imageSource;

        public ImageProcessingThread()
        {
            this.Init();
        }



        public float GetRealTimeErrorRunningMean
        {
            get { return realTimeErrorRunningMeanMS.GetCurrentMean(); }
        }

        public float GetMeanProcessingTimeMS
        {
            get { return meanTimeMsProcessImageDel.GetCurrentMean(); }
        }

        public float GetMeanImageLoadedTimeMS
        {
            get { return meanTimeMsImageLoadedDel.GetCurrentMean(); }
        }

        public float GetMeanImageLoadTimeMS
        {
            get { return meanTimeMsImageLoadDel.GetCurrentMean(); }
        }

        public float GetMeanProcessFinishedTimeMS
        {
            get { return meanTimeMsProcessFinishedDel.GetCurrentMean(); }
        }

        public bool VideoRealTime
        {
            get { return videoRealTime; }
            set { videoRealTime = value; }
        }

        public bool WaitForCaptureTrigger
        {
            get { return waitForCaptureTrigger; }
            set { waitForCaptureTrigger = value; }
        }

        public SortedList ImageFileList
        {
            get { return imageFileList; }
            set { imageFileList = value; }
        }

        public int FrameStep
        {
            get { return frameStep; }
        }

        public bool SingelFrameMode
        {
            get { return singelFrameMode; }
        }

        /// <summary>
        /// Takes effect on the next frame advance. The current frame is not reprocessed.
        /// </summary>
        public void backward()
        {
            frameStep = -1;
        }

        public int CurrentFrameIndex
        {
            get { return currentFrameIndex; }
        }

        public IjpgImage CurrentJpgImage
        {
            get { return currentJpgImage; }
        }

        /// <summary>
        /// A signalled videoSlowWait returns at once, so the per-frame delay is skipped.
        /// </summary>
        public void fast()
        {
            if (videoSlow)
            {
                videoSlow = false;
                videoSlowWait.Set();
            }
        }

        public bool FinishAfterFullRun
        {
            get { return finishAfterFullRun; }
            set { finishAfterFullRun = value; }
        }

        public void foward()
        {
            frameStep = 1;
        }

        /// <summary>
        /// Throws if no indexed frame has been loaded yet, because currentJpgImage is still null.
        /// </summary>
        public int getCurrentTimeNumber()
        {
            return currentJpgImage.TimeMilli;
        }

        public bool ImageProcessingOn
        {
            get { return imageProcessingOn; }
            set { imageProcessingOn = value; }
        }

        public IImageSource ImageSource
        {
            get { return imageSource; }
            set { imageSource = value; }
        }

        /// <summary>
        /// Step backwards one frame.
        /// </summary>
        public void oneStepBackward()
        {
            if (!videoPlay)
            {
                singelFrameMode = true;
                currentFrameIndex--;
                videoPauseWait.Set();
            }
        }

        /// <summary>
        /// Step forward one frame
        /// </summary>
        public void oneStepForward()
        {
            if (!videoPlay)
            {
                singelFrameMode = true;
                currentFrameIndex++;
                videoPauseWait.Set();
            }
        }

        public void pause()
        {
            if (videoPlay)
            {
                videoPlay = false;
                videoPauseWait.Reset();
            }
        }

        public void play()
        {
            if (!videoPlay)
            {
                videoPlay = true;
                videoPauseWait.Set();
            }
        }

        /// <summary>
        /// Unlike play and pause, this toggles unconditionally. The event state always follows
        /// videoPlay.
        /// </summary>
        public void playPause()
        {
            videoPlay = !videoPlay;
            if (videoPlay)
            {
                videoPauseWait.Set();
            }
            else
            {
                videoPauseWait.Reset();
            }
        }

        public void setAllProcessingFinished(ProcessFrame aAllProcessingFinishedDelegate)
        {
            this.allProcessingFinishedDelegate = aAllProcessingFinishedDelegate;
        }

        public void setImageLoadedDelegate(ProcessFrame anImageLoadedDelegate)
        {
            this.imageLoadedDelegate = anImageLoadedDelegate;
        }

        public void setProcessFrameDelegate(ProcessFrame aProcessFrameDelegate)
        {
            processFrameDelegate = aProcessFrameDelegate;
        }

        public void setProcessFrameFinishedDelegate(ProcessFrame aProcessFrameFinishedDelegate)
        {
            this.processFinishedDelegate = aProcessFrameFinishedDelegate;
        }

        /// <summary>
        /// Resetting videoSlowWait makes the loop block the full videoSlowDownMills on each frame.
        /// </summary>
        public void slow()
        {
            if (!videoSlow)
            {
                videoSlow = true;
                videoSlowWait.Reset();
            }
        }

        /// <summary>
        /// Toggle fast and slow playback.
        /// </summary>
        public void slowFast()
        {
            videoSlow = !videoSlow;
            if (!videoSlow)
            {
                videoSlowWait.Set();
            }
            else
            {
                videoSlowWait.Reset();
            }
        }

        public void startLoadingAndProcessing()
        {
            StartImageLoadingAndProcessingThread();
        }

        /// <summary>
        /// Step backwards i frames.
        /// </summary>
        /// <param name="i"></param>
        public void StepBackward(int i)
        {
            if (!videoPlay)
            {
                singelFrameMode = true;
                currentFrameIndex = currentFrameIndex - i;
                videoPauseWait.Set();
            }
        }

        /// <summary>
        /// Step forward i frames
        /// </summary>
        /// <param name="i"></param>
        public void StepForward(int i)
        {
            if (!videoPlay)
            {
                singelFrameMode = true;
                currentFrameIndex = currentFrameIndex + i;
                videoPauseWait.Set();
            }
        }

        public void stopLoadingAndProcessing()
        {
            StopImageLoadingAndPrecessingThread();
        }

        public int TotalFrameCount
        {
            get { return totalFrameCount; }
        }

        /// <summary>
        /// Keeps frameStep in step with the flag: true gives +1, false gives -1.
        /// </summary>
        public bool VideoForward
        {
            get { return videoForward; }
            set
            {
                videoForward = value;
                if (videoForward)
                {
                    foward();
                }
                else
                {
                    backward();
                }
            }
        }

        public bool VideoPlay
        {
            get { return videoPlay; }
        }

        public bool VideoSlow
        {
            get { return videoSlow; }
        }


        /// <summary>
        /// Runs before SetupImageLoadingAndProcessingThread because the wait handles are created
        /// from videoPlay's value.
        /// </summary>
        private void Init()
        {
            processFrameDelegate = null;
            imageLoadedDelegate = null;

            imageFileList = new SortedList();
            videoPlay = false;

            SetupImageLoadingAndProcessingThread();
        }

        /// <summary>
        /// Also called to rebuild a stopped thread. It recreates all wait handles from the current
        /// flags and clears the frame history and the running means.
        /// </summary>
        private void SetupImageLoadingAndProcessingThread()
        {
            //Thread stuff for image loading and processing
            imageLoadingAndProcessingThreadEntryPoint = new ThreadStart(LoadImagesAndProcess);
            imageLoadingAndProcessingThread = new Thread(imageLoadingAndProcessingThreadEntryPoint);
            // give the thread a name visible in debugger
            imageLoadingAndProcessingThread.Name = "ImageLoadingAndProcessingThread";
            imageLoadingAndProcessingThread.IsBackground = true;
            // event handle is set when play button is pressed in GUI
            videoPauseWait = new EventWaitHandle(videoPlay, EventResetMode.ManualReset);
            videoSlowWait = new EventWaitHandle(!videoSlow, EventResetMode.ManualReset);
            videoRealTimeWait = new AutoResetEvent(false);
            captureTriggerWait = new EventWaitHandle(waitForCaptureTrigger, EventResetMode.ManualReset);
            previousJpgImage = null;
            currentJpgImage = null;
            realTimeErrorRunningMeanMS.Reset();
            meanTimeMsProcessImageDel.Reset();
            meanTimeMsProcessFinishedDel.Reset();
            meanTimeMsImageLoadedDel.Reset();
            meanTimeMsImageLoadDel.Reset();
        }

        /// <summary>
        /// Analyses the directory provided.
        /// Checks image files to see if they have time in the their filenames.
        /// Then return the sorted list by time. 
        /// In addition the could have a file started with cameraIP+_
        /// </summary>
        /// <param name="path">physical path to the directory</param>
        /// <returns></returns>
        public static SortedList AnalyseDirectory(string aPath, string cameraIP)
        {
            string dateFormat = "";
            string cameraString = cameraIP + "_";
            IjpgImage anImage;
            string[] fileNames = Directory.GetFiles(aPath, "*.jpg");
            SortedList fileNameList = new SortedList();
            foreach (string filepathname in fileNames)
            {
                string filename = Path.GetFileName(filepathname);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filepathname);
                if (filename.StartsWith(cameraString))
                {
                    // An empty string marks the format as not yet detected.
                    if (dateFormat == "")
                    {
                        //Now we have to find out what time format was is used. Short or Long
                        if (DateStringShort(fileNameWithoutExtension.Substring(cameraString.Length)))
                        {
                            dateFormat = DATE_TIME_FORMAT_SHORT;
                        }
                        else
                        {
                            dateFormat = DATE_TIME_FORMAT_LONG;
                        }
                    }
                    anImage = new LordaTec.jpgImage();
                    anImage.FileName = filename;
                    anImage.FullPath = filepathname;
                    anImage.TimeMilli = DateStringToMilliseconds(fileNameWithoutExtension.Substring(cameraString.Length), dateFormat);
                    // Keyed by the stamp text, which sorts by date and time, then by the file name.
                    fileNameList.Add(fileNameWithoutExtension.Substring(fileNameWithoutExtension.Length - dateFormat.Length) + filename, anImage);
                }
            }
            return fileNameList;
        }

        private static bool DateStringShort(string dateString)
        {
            // For example, 12_30_05_250 splits into 4 parts (short), while the long stamp splits
            // into 7.
            if (dateString.Split('_').Length == 4)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Analyses the directory provided.
        /// Checks image files to see if they have time in the their filenames.
        /// Then return the sorted list by time. 
        /// In addition the could have a file started with cameraIP+_
        /// </summary>
        /// <param name="path">physical path to the directory</param>
        /// <returns></returns>
        public static SortedList AnalyseDirectory(string aPath)
        {
            string[] fileNames = Directory.GetFiles(aPath, "*.jpg");
            //Start with a default camera prefix.
            SortedList fileNameList = GetAllCameraImages(fileNames, CAMERA_STRING);
            //if we could not find the default camera ip string, we try to find the global camera prefix, if not found by return an empty list
            if (fileNameList.Count == 0 && fileNames.Length > 0)
            {
                string filename = Path.GetFileName(fileNames[0]);
                if (filename.Contains("_"))
                {
                    //to find out the global prefix we assume everything up to and including the first underscore is the global prefix.
                    string globalCamPrefix = filename.Substring(0, filename.IndexOf("_") + 1);
                    try
                    {
                        fileNameList = GetAllCameraImages(fileNames, globalCamPrefix);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        ElbeRen.MessageHandler.Instance.ExceptionOccured("Error, no camera time stamp in: " + filename, e);
                    }
                    catch (FormatException e)
                    {
                        ElbeRen.MessageHandler.Instance.ExceptionOccured("Error, no camera time stamp in: " + filename, e);
                    }
                }
            }
            return fileNameList;
        }

        /// <summary>
        /// Analyses all files names as provided and only return images with the currectCameraPrefix.
        /// The sorted list contains time and images.
        /// </summary>
        /// <param name="fileNames"></param>
        /// <param name="currenCameraPrefix"></param>
        /// <returns></returns>
        private static SortedList GetAllCameraImages(string[] fileNames, string cameraString)
        {
            string filename, fileNameWithoutExtension;
            string dateFormat = "";
            IjpgImage anImage;
            SortedList fileNameList = new SortedList();
            foreach (string filepathname in fileNames)
            {
                filename = Path.GetFileName(filepathname);
                fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filepathname);
                if (filename.StartsWith(cameraString))
                {
                    if (dateFormat == "")
                    {
                        //Now we have to find out what time format was is used. Short or Long
                        if (DateStringShort(fileNameWithoutExtension.Substring(cameraString.Length)))
                        {
                            dateFormat = DATE_TIME_FORMAT_SHORT;
                        }
                        else
                        {
                            dateFormat = DATE_TIME_FORMAT_LONG;
                        }
                    }
                    anImage = new LordaTec.jpgImage();
                    anImage.FileName = filename;
                    anImage.FullPath = filepathname;
                    anImage.TimeMilli = DateStringToMilliseconds(fileNameWithoutExtension.Substring(cameraString.Length), dateFormat);
                    // Keyed by the stamp text, which sorts by date and time, then by the file name.
                    fileNameList.Add(fileNameWithoutExtension.Substring(fileNameWithoutExtension.Length - dateFormat.Length) + filename, anImage);
                }
            }
            return fileNameList;
        }

        /// <summary>
        /// ParseExact converts date string to DateTime in local format.
        /// Where DateTime.Parse uses culture info.
        /// </summary>
        /// <param name="aDateStr"></param>
        /// <param name="dateTimeFormat"></param>
        /// <returns></returns>
        private static int DateStringToMilliseconds(string aDateStr, string dateTimeFormat)
        {
            IFormatProvider culture = CultureInfo.CurrentCulture;
            // Throws ArgumentOutOfRangeException if the name is shorter than the format.
            string dateTime = aDateStr.Substring(aDateStr.Length - dateTimeFormat.Length, dateTimeFormat.Length);
            return (int)DateTime.ParseExact(dateTime, dateTimeFormat, culture).TimeOfDay.TotalMilliseconds;
        }



        private void StartImageLoadingAndProcessingThread()
        {
            // A Thread cannot be restarted once stopped, so a finished thread is rebuilt before
            // Start.
            if (!imageLoadingAndProcessingThread.IsAlive)
            {
                if (imageLoadingAndProcessingThread.ThreadState == ThreadState.Stopped)
                {
                    this.SetupImageLoadingAndProcessingThread();
                }
                imageLoadingOn = true;
                imageLoadingAndProcessingThread.Start();
            }
        }

        private void StopImageLoadingAndPrecessingThread()
        {
            if (imageLoadingAndProcessingThread.IsAlive)
            {
                // Clearing the flag and signalling every handle lets a blocked loop wake and
                // leave. Abort then interrupts it anywhere else.
                imageLoadingOn = false;
                videoPauseWait.Set();
                videoSlowWait.Set();
                captureTriggerWait.Set();
                imageLoadingAndProcessingThread.Abort();
            }

        }

        /// <summary>
        /// High level method for handling the loading and calling of processing functions.
        /// This method represents the main processing loogp. It calls the different registred processing
        /// functions and loads images to process. For simple processing one Delegate(functions to call for processing)
        /// may be enough.
        /// </summary>
        private void LoadImagesAndProcess()
        {
            if (imageSource is LordaTec.FileImageSource)
            {
                imageFileList = ((LordaTec.FileImageSource)imageSource).ImageFileList;
            }
            // Read once when the thread starts. Later changes to the file list do not change the
            // wrap point.
            totalFrameCount = imageFileList.Count;
            while (imageLoadingOn)
            {
                if (waitForCaptureTrigger)
                {
                    // Manual reset: once TriggerCapture signals it, every later frame passes
                    // without waiting again.
                    captureTriggerWait.WaitOne();
                }
                // Start of the frame time. The real-time wait subtracts everything done since this
                // point.
                preProcessTime = AccurateTimer.GetTimeStamp();
                if (imageSource.IsImageSourceIndexed)
                {
                    long lowLevelStart = AccurateTimer.GetTimeStamp();
                    ((LordaTec.FileImageSource)imageSource).setIndex(currentFrameIndex);
                    // Kept so real-time mode can use the stamp difference between consecutive
                    // frames.
                    previousJpgImage = currentJpgImage;
                    currentJpgImage = ((LordaTec.FileImageSource)imageSource).CurrentJpgImage;
                    meanTimeMsImageLoadDel.AddSample((int)(AccurateTimer.GetDiffSec(lowLevelStart) * 1000));
                }
                else
                {
                    // Non-indexed (live) sources carry no time stamp. This also disables the
                    // real-time wait below.
                    currentJpgImage = null;
                }

                try
                {
                    currentBitmapImage = imageSource.getImage();
                    long lowLevelStart = AccurateTimer.GetTimeStamp();
                    ImageLoaded(currentBitmapImage, currentJpgImage);
                    meanTimeMsImageLoadedDel.AddSample((int)(AccurateTimer.GetDiffSec(lowLevelStart) * 1000));
                    if (imageProcessingOn)
                    {
                        lowLevelStart = AccurateTimer.GetTimeStamp();
                        ProcessImage(currentBitmapImage, currentJpgImage);
                        meanTimeMsProcessImageDel.AddSample((int)(AccurateTimer.GetDiffSec(lowLevelStart) * 1000));

                        if (processFinishedDelegate != null)
                        {
                            lowLevelStart = AccurateTimer.GetTimeStamp();
                            processFinishedDelegate(currentBitmapImage, currentJpgImage);
                            meanTimeMsProcessFinishedDel.AddSample((int)(AccurateTimer.GetDiffSec(lowLevelStart) * 1000));
                        }
                    }
                }
                catch (ArgumentException ex) //throws argument as jpg picture is corrupt.
                {
                    ElbeRen.MessageHandler.Instance.ExceptionOccured("Skipping corrupt image: " + (currentJpgImage != null ? currentJpgImage.FullPath : "live image"), ex);
                }
                counter++;
                // The counter keeps running while pauseAfterCount is off.
                if (pauseAfterCount && counter > pauseCount)
                {
                    this.pause();
                    pauseAfterCount = false;
                    counter = 0;
                }
                if (videoRealTime)
                {
                    if (currentJpgImage != null && previousJpgImage != null)
                    {
                        //time stamp of my pict minus time stamp of the pict procced before
                        int imageIntervall = currentJpgImage.TimeMilli - previousJpgImage.TimeMilli;

                        now = AccurateTimer.GetTimeStamp();
                        double timePassed = AccurateTimer.GetDiffSec(preProcessTime); //in seconds
                        // Example: stamps 200 ms apart with 50 ms spent processing gives a 150 ms
                        // wait. The mean records the unclamped value, so negative means falling
                        // behind.
                        int waitIntervall = imageIntervall - (int)(timePassed * 1000);

                        realTimeErrorRunningMeanMS.AddSample(waitIntervall);


                        //this can happen if the 24 hour digit flips around.
                        if (waitIntervall > 1000)
                        {
                            waitIntervall = 1000;
                        }
                        else if (waitIntervall < 0)
                        {
                            waitIntervall = 0;
                        }
                        // Nothing ever signals this event, so it serves as a plain timed sleep.
                        videoRealTimeWait.WaitOne(waitIntervall, false);
                    }
                }
                //This Slowdown works in any case. (slow or realtime)
                videoSlowWait.WaitOne(videoSlowDownMills, false);
                // Blocks here while paused, so the first frame after a pause is already processed.
                videoPauseWait.WaitOne();
                if (singelFrameMode)
                { //without this, we alwyas recompute the first frame when in singelFrameMode!
                    // Re-arms the pause so a step runs one frame. The index was already moved by
                    // the step method, so no frameStep is added.
                    videoPauseWait.Reset();
                    singelFrameMode = false;
                }
                else
                {
                    currentFrameIndex = currentFrameIndex + frameStep;
                }
                //if at end or beginning restart
                if (currentFrameIndex >= totalFrameCount)
                {
                    if (allProcessingFinishedDelegate != null)
                    {
                        allProcessingFinishedDelegate(currentBitmapImage, currentJpgImage);
                    }
                    if (finishAfterFullRun)
                    {
                        this.imageLoadingOn = false; //the cycle is over, so we are finished.
                        this.pause();
                    }
                    currentFrameIndex = 0;
                }
                else if (currentFrameIndex < 0)
                {
                    // Going before the start wraps to the last frame without any finished
                    // callback.
                    currentFrameIndex = totalFrameCount - 1;
                }
            }
        }

        private void ProcessImage(Bitmap anImage, IjpgImage aCurrentJpgImage)
        {
            if (processFrameDelegate != null)
            {
                processFrameDelegate(anImage, aCurrentJpgImage);
            }
        }


        private void ImageLoaded(Bitmap anImage, IjpgImage aCurrentJpgImage)
        {
            if (imageLoadedDelegate != null)
            {
                imageLoadedDelegate(anImage, aCurrentJpgImage);
            }
        }

        /// <summary>
        /// Trigger hardware acquisition, (present setting) used in cameraManager. Typically,
        /// you should not need this for filesources.
        /// </summary>
        public void TriggerCapture()
        {
            if (waitForCaptureTrigger)
            {
                captureTriggerWait.Set();
            }
        }

        
    }
}
