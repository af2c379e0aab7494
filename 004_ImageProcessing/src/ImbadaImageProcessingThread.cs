namespace ImageProcessing
{
 using ElbeRen;
 using LordaTec;
 using Interfaces;
 using System;
 using System.Collections;
 using System.Collections.Generic;
 using System.Drawing;
 using System.IO;
 using System.Threading;

 /// <summary>
 /// Drives a background loop that loads frames from an image source, hands them to the delegates
 /// and is steered by play, pause, slow, step and trigger events.
 /// </summary>
 public class ImbadaImageProcessingThread : IImageProcessingThread
 {
  #region private members

  public const string DATE_TIME_FORMAT_LONG = "yyyy_MM_dd_HH_mm_ss_fff";
  public const string DATE_TIME_FORMAT_SHORT = "HH_mm_ss_fff";

  public const string CAMERA_STRING = "192.168.1.222_";
  private const string STATUS_BAR_TIME_FORMAT = "hh:mm:ss.fff";


  /// <summary>
  /// The thread can only be started once; the setup method recreates it after it has stopped.
  /// </summary>
  private ThreadStart imageLoadingAndProcessingThreadEntryPoint;
  private Thread imageLoadingAndProcessingThread;

  private EventWaitHandle videoPauseWait;
  private EventWaitHandle videoSlowWait;
  private AutoResetEvent waitForTriggerEvent;

  /// <summary>
  /// While videoSlow is false, videoSlowWait is set, so the 500 ms wait returns at once and play is
  /// fast. While it is true, the handle is reset and each frame waits the full 500 ms.
  /// </summary>
  private bool videoSlow = false;		// the slow of the video
  private bool waitForTrigger = false;
  private int videoSlowDownMills = 500; // the slow of the video value in milliseconds
  private int frameStep = 1;			// the step of the frames during video play
  private int currentFrameIndex = 0;		// the index of the current frame in the current video
  private int totalFrameCount = 0;		// the total number of frames in the current video
  private bool videoPlay = false;		// check if the video is played
  private bool imageLoadingOn = true;// do we load images ?
  private bool imageProcessingOn = true;// do we process the frames ?
  private bool pauseAfterCount = false;// should a pause in the play be done after the user-defined number of images ?
  private int counter = 0;		// count the processed frames
  private int pauseCount = 10;		// the number of frames after which to make the pause
  private SortedList imageFileList = null; // the ordered list of frames names
  private bool finishAfterFullRun = true;// finish when the last frame is loaded ?
  private bool singelFrameMode = false;// flag to check if we just make a step after the current frames of move the frames sequentiality
  private bool videoForward = true;	 // video play direction

  private Bitmap currentBitmapImage = null;
  private IjpgImage currentJpgImage = null;
  private ProcessFrame processFrameDelegate = null;
  private ProcessFrame imageLoadedDelegate = null;
  private ProcessFrame processFinishedDelegate = null;
  private ProcessFrame allProcessingFinishedDelegate = null;

  private IImageSource imageSource = null;
  private bool isImageSourceIndexed;
  #endregion

  #region public propeties
  public ImbadaImageProcessingThread()
  {
   this.init();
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

  public void fast()
  {
   if (videoSlow)
   {
    videoSlow = false;
    // Setting the slow handle makes the loop's timed wait return at once.
    this.videoSlowWait.Set();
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
   set
   {
    imageSource = value;

    // The flag is only ever set to true, so assigning a non-indexed source later leaves it set and
    // the loop will still cast the source to FileImageSource.
    if (imageSource.IsImageSourceIndexed)
    {
     this.isImageSourceIndexed = true;
    }
   }
  }

  public void oneStepBackward()
  {
   if (!videoPlay)
   {
    singelFrameMode = true;
    // The index is changed here while the paused loop is still blocked; setting the pause handle
    // releases it for one pass, after which the loop resets the handle again.
    currentFrameIndex--;
    this.videoPauseWait.Set();
   }
  }

  public float GetRealTimeErrorRunningMean
  {
   get { return 0f; }
  }

  public void oneStepForward()
  {
   if (!videoPlay)
   {
    singelFrameMode = true;
    currentFrameIndex++;
    this.videoPauseWait.Set();
   }
  }

  public void pause()
  {
   if (videoPlay)
   {
    videoPlay = false;
    this.videoPauseWait.Reset();
   }
  }

  public void play()
  {
   if (!videoPlay)
   {
    videoPlay = true;
    this.videoPauseWait.Set();
   }
  }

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
   this.processFrameDelegate = aProcessFrameDelegate;
  }

  public void setProcessFrameFinishedDelegate(ProcessFrame aProcessFrameFinishedDelegate)
  {
   this.processFinishedDelegate = aProcessFrameFinishedDelegate;
  }

  public void slow()
  {
   if (!videoSlow)
   {
    videoSlow = true;
    this.videoSlowWait.Reset();
   }
  }

  public void slowFast()
  {
   videoSlow = !videoSlow;

   if (!videoSlow)
   {
    this.videoSlowWait.Set();
   }
   else
   {
    this.videoSlowWait.Reset();
   }
  }

  public void startLoadingAndProcessing()
  {
   this.startImageLoadingAndProcessingThread();
  }

  public void StepBackward(int i)
  {
   if (!videoPlay)
   {
    singelFrameMode = true;
    currentFrameIndex -= i;
    this.videoPauseWait.Set();
   }
  }

  public void StepForward(int i)
  {
   if (!videoPlay)
   {
    singelFrameMode = true;
    currentFrameIndex += i;
    this.videoPauseWait.Set();
   }
  }

  public void stopLoadingAndProcessing()
  {
   this.stopImageLoadingAndPrecessingThread();
  }

  public int TotalFrameCount
  {
   get { return totalFrameCount; }
  }

  public bool VideoForward
  {
   get { return videoForward; }
   set
   {
    videoForward = value;

    if (videoForward)
     foward();
    else
     backward();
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
  #endregion

  #region private methods
  /// <summary>
  /// Initialises the object and sets it up to be ready to run.
  /// </summary>
  private void init()
  {
   this.processFrameDelegate = null;
   this.imageLoadedDelegate = null;

   this.imageFileList = new SortedList();

   videoPlay = false;

   this.setupImageLoadingAndProcessingThread();
  }

  /// <summary>
  /// Setus up the image loading thread.
  /// </summary>
  private void setupImageLoadingAndProcessingThread()
  {
   // create new thread to run on
   this.imageLoadingAndProcessingThreadEntryPoint = new ThreadStart(this.loadImagesAndProcess);
   this.imageLoadingAndProcessingThread = new Thread(this.imageLoadingAndProcessingThreadEntryPoint);
   this.imageLoadingAndProcessingThread.Name = "ImageLoadingAndProcessingThread";
   this.imageLoadingAndProcessingThread.IsBackground = true;

   // create an event object to run/pause the thread
   this.videoPauseWait = new EventWaitHandle(videoPlay, EventResetMode.ManualReset);

   // create an event object to run/pause the thread
   this.videoSlowWait = new EventWaitHandle(!videoSlow, EventResetMode.ManualReset);

   // create an event object to wait for trigger
   this.waitForTriggerEvent = new AutoResetEvent(waitForTrigger);
  }

  /// <summary>
  /// Analyes the directory specified by the aPath and returns a sorted list of images in the
  /// specified directory. 
  /// The sorting is done according to the time at which the image was collected.
  /// </summary>
  /// <param name="aPath">The path to analyse.</param>
  /// <returns>A SortedList of images.</returns>
  public static SortedList analyseDirectory(string aPath, string cameraIP)
  {
   String dateTimeFormat = "";
   String camString = cameraIP + "_";

   String[] images = Directory.GetFiles(aPath, "*.jpg");
   SortedList imageBuffer = new SortedList();

   IjpgImage currentImage;
   string fileName;
   string fileNameWithoutExtension;

   foreach (string image in images)
   {
    fileName = Path.GetFileName(image);
    fileNameWithoutExtension = Path.GetFileNameWithoutExtension(image);

    if (fileName.StartsWith(camString))
    {
     if (dateTimeFormat == "")
     {
      // The format is chosen once, from the first matching file, and used for all the others: four
      // underscore-separated parts means the short time-only form.
      if (ImbadaImageProcessingThread.dateStringShort(fileNameWithoutExtension.Substring(camString.Length)))
      {
       dateTimeFormat = ImbadaImageProcessingThread.DATE_TIME_FORMAT_SHORT;
      }
      else
      {
       dateTimeFormat = ImbadaImageProcessingThread.DATE_TIME_FORMAT_LONG;
      }
     }

     currentImage = new jpgImage();
     currentImage.FileName = fileName;
     currentImage.FullPath = image;
     currentImage.TimeMilli = dateStringToMilliseconds(fileNameWithoutExtension.Substring(camString.Length), dateTimeFormat);

     // Keyed by the stamp text, which sorts by date and time, then by the file name.
     imageBuffer.Add(fileNameWithoutExtension.Substring(fileNameWithoutExtension.Length - dateTimeFormat.Length) + fileName, currentImage);
    }
   }

   return imageBuffer;
  }

  private static bool dateStringShort(String dateString)
  {

   if (dateString.Split('_').Length == 4)
    return true;
   else
    return false;
  }

  /// <summary>
  /// Converts dateString to a corresponding milliseconds number 
  /// </summary>
  /// <param name="aDateStr">The date string to convert.</param>
  /// <returns> The corresponding milliseconds number (the frame id)</returns>
  private static int dateStringToMilliseconds(String aDateStr, string dateTimeFormat)
  {
   IFormatProvider culture = System.Globalization.CultureInfo.CurrentCulture;

   // The timestamp is taken from the end of the name, with the same length as the format string,
   // so any extra prefix is ignored.
   string dateString = aDateStr.Substring(aDateStr.Length - dateTimeFormat.Length, dateTimeFormat.Length);

   return (int)DateTime.ParseExact(dateString, dateTimeFormat, culture).TimeOfDay.TotalMilliseconds;
  }

  /// <summary>
  /// Starts the image loading thread in the backgroud.
  /// </summary>
  private void startImageLoadingAndProcessingThread()
  {
   if (!imageLoadingAndProcessingThread.IsAlive)
   {
    // A thread that has stopped cannot be restarted, so a new one is built before calling Start.
    if (imageLoadingAndProcessingThread.ThreadState == System.Threading.ThreadState.Stopped)
    {
      this.setupImageLoadingAndProcessingThread();
      imageLoadingOn = true;
    }

    imageLoadingAndProcessingThread.Start();
   }
  }

  /// <summary>
  /// Makes the loading and processing thread stop and kills the thread.
  /// </summary>
  private void stopImageLoadingAndPrecessingThread()
  {
   if (imageLoadingAndProcessingThread.IsAlive)
   {
    imageLoadingOn = false;

    // Both handles are set so that a blocked loop wakes up before the thread is aborted.
    videoPauseWait.Set();
    videoSlowWait.Set();

    imageLoadingAndProcessingThread.Abort();
   }
  }

  /// <summary>
  /// Background thread that makes the loading cycle and process pocessor.  
  /// </summary>
  private void loadImagesAndProcess()
  {
   totalFrameCount = this.imageFileList.Count;

   while (imageLoadingOn)
   {
    // check if we have an indexed image source
    if (isImageSourceIndexed)
    {
      // set the current image index
      ((FileImageSource)this.imageSource).setIndex(currentFrameIndex);
      currentJpgImage = ((FileImageSource)this.imageSource).CurrentJpgImage;
    }

    if (this.waitForTrigger)
    {
      // wait to be triggered
      this.waitForTriggerEvent.WaitOne();
    }

    // get image from image source
    currentBitmapImage = this.imageSource.getImage();
    // The loaded-image delegate is called even when getImage returned null.
    ImageLoaded(currentBitmapImage, currentJpgImage);

    if (currentBitmapImage == null)
    {
     MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "Skipping image.");
    }
    else if (imageProcessingOn)
    {
     ProcessImage(currentBitmapImage, currentJpgImage);

     if (this.processFinishedDelegate != null)
     {
      this.processFinishedDelegate(currentBitmapImage, currentJpgImage);
     }
    }

    counter++;

    // pause after the user-defined number of frames
    if (pauseAfterCount && counter > pauseCount)
    {
     this.pause();
     pauseAfterCount = false;
     counter = 0;
    }

     // wait to simulate slower video
     videoSlowWait.WaitOne(videoSlowDownMills, false);

     // check the play/pause operation 
     videoPauseWait.WaitOne();

     // check if we work with a single frame
     if (singelFrameMode)
     {
      // In single-frame mode the index was already moved by the step call, so here it is not
      // advanced and the loop pauses again.
      this.videoPauseWait.Reset();
      singelFrameMode = false;
     }
     else if (isImageSourceIndexed)
     {
      currentFrameIndex += this.frameStep;
     }
     else
     {
      currentFrameIndex++;
     }

     // check if we have loaded all the frames -> restart the buffer loading
     if (this.isImageSourceIndexed)
     {
      // Wrapping only applies to indexed sources. Running past the end wraps the index to 0, and
      // to the last frame when stepping backwards before 0.
      if (currentFrameIndex >= ((FileImageSource)this.imageSource).TotalFrameCount)
      {
       if (this.allProcessingFinishedDelegate != null)
       {
         this.allProcessingFinishedDelegate(currentBitmapImage, currentJpgImage);
       }

       if (finishAfterFullRun)
       {
        // Ending the run pauses the loop, so the thread stays blocked in the pause wait until it
        // is released.
        imageLoadingOn = false;
        this.pause();
       }

       currentFrameIndex = 0;
      }
      else if (currentFrameIndex < 0)
      {
       currentFrameIndex = ((FileImageSource)this.imageSource).TotalFrameCount - 1;
      }
     }
   }
  }

  /// <summary>
  /// Processes all the data processors in the list one after another.
  /// </summary>
  /// <param name="anImage"></param>
  private void ProcessImage(Bitmap anImage, IjpgImage aCurrentJpgImage)
  {
   if (this.processFrameDelegate != null)
   {
    this.processFrameDelegate(anImage, aCurrentJpgImage);
   }
  }

  private void ImageLoaded(Bitmap anImage, IjpgImage aCurrentJpgImage)
  {
   if (this.imageLoadedDelegate != null)
   {
    this.imageLoadedDelegate(anImage, aCurrentJpgImage);
   }
  }
  #endregion



  public void TriggerCamera()
  {
    this.waitForTriggerEvent.Set();
  }

  public bool WaitForTrigger
  {
    get
    {
      return this.waitForTrigger;
    }
    set
    {
      this.waitForTrigger = value;
    }
  }

  private delegate void SetTextCallback(string text);
 }
}
