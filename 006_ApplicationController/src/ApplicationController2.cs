using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

using ElbeRen;
using ElbeRen.Interfaces;
using Image = ElbeRen.Image;

namespace ApplicationController
{
	// Just running on the form's thread isn't enough to make this async
	// hence going with a helper thread

	public class ApplicationController2
	{
		/// <summary>
		/// Receives the working-folder path on assignment; must be set before the worker thread
		/// runs.
		/// </summary>
		IController parentController;
		public event ApplicationControllerEventHandler applicationControllerEvent;
		protected ApplicationControllerEventArgs applicationEventArg;
		bool processingFrame;
		bool active;
		private ThreadStart applicationThreadEntryPoint;
		private Thread applicationThread;
		Hashtable imageDataList;
		/// <summary>
		/// Auto-reset, so repeated ProcessNow calls made while a frame is running collapse into one
		/// further wake-up.
		/// </summary>
		private AutoResetEvent imageArrivedEvent;
		private IApplication[] applicationArray;
		private string activeCameraName;
		BitmapData camera;

		public ApplicationController2()
		{
			imageDataList = new Hashtable();
			imageArrivedEvent = new AutoResetEvent(false);
		}

		public IController ParentController
		{
			get
			{
				return parentController;
			}
			set 
			{
				parentController = value;
				
				parentController.setSoftCamDir("c://temp");
				
			}
		}

		public string ActiveCameraName
		{
			get { return activeCameraName; }
			set {activeCameraName = value;}
		}

		public bool Active
		{
			get {return active;}
			set {active = value;}
		}
		public bool ProcessingFrame
		{
			get {return processingFrame;}
		}

		/// <summary>
		/// Peform the Application specific frame processing.
		/// </summary>
		private void DoSomeProcessing()
		{
		}
		private void initialiseApplication()
		{
		}

		private void setupApplicationThread()
		{
			applicationThreadEntryPoint = new ThreadStart(WorkerThread); 
			// Creates a new, not yet started thread. A thread that has stopped cannot be started
			// again, hence the re-creation below.
			applicationThread = new Thread(applicationThreadEntryPoint);
			applicationThread.Name = "Application";


		}

		private void startApplicationThread()
		{
			// only start the thread if not already running (to protect against Init being called twice)
			if(!applicationThread.IsAlive)
			{
				// Since we are re-starting the thread which we previously stopped, we need to request
				// a new instance of the thread to start
				if(applicationThread.ThreadState == System.Threading.ThreadState.Stopped)
					setupApplicationThread();					// just re-create the thread
				// Throws if setupApplicationThread has never been called, since applicationThread
				// would still be null.
				applicationThread.Start();
			}
		}
		
		/// <summary>
		/// Clears Active first, then signals the event so the blocked WaitOne returns, the loop
		/// sees Active false and exits, and Join can return.
		/// </summary>
		private void stopApplicationThread()
		{
			if(applicationThread.IsAlive)
			{
				Active = false;
				ProcessNow();
				applicationThread.Join();
			}
		}

		public void WorkerThread()
		{
			while(active)
			{
				imageArrivedEvent.WaitOne();
				if(active)
				{
					try
					{
						// Holding the monitor on this instance serialises frame processing with
						// any other code that locks the same object.
						System.Threading.Monitor.Enter(this);
						startProcessingFrame();
						//applications move images to the scratch space and
						//complete a pipelined frame transfer

						applicationArray[0].ProcessFrame();

						// call a routine to perform the applications processing
						DoSomeProcessing();
					}
					catch(Exception ex)
					{
						ApplicationControllerEventArgs errorArg = new ApplicationControllerEventArgs();
						errorArg.EventType = "Error";
						errorArg.EventName = "Processing failed: " + ex.Message;
						FireApplicationEvent(errorArg);
					}
					finally
					{
						System.Threading.Monitor.Exit(this);
					}
					// Runs even when processing threw, so listeners still receive the finished
					// event and processingFrame is reset.
					FinishedProcessingFrame();
				}
			}

		}
			
		public void ProcessNow()
		{
			imageArrivedEvent.Set();
		}

		public void startProcessingFrame()
		{
			processingFrame = true;
			applicationEventArg = new ApplicationControllerEventArgs();
			applicationEventArg.EventType = "Information";
			applicationEventArg.EventName= "Processing started";
			FireApplicationEvent(applicationEventArg);
		}
		public void FinishedProcessingFrame()
		{
			processingFrame = false;
			applicationEventArg = new ApplicationControllerEventArgs();
			applicationEventArg.EventType = "Information";
			applicationEventArg.EventName= "Processing finished";
			FireApplicationEvent(applicationEventArg);
		}
		
		protected virtual void FireApplicationEvent(ApplicationControllerEventArgs e)
		{
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Verbose, "ApplicationEvent " + e.EventName);
			if(this.applicationControllerEvent != null)
				applicationControllerEvent(this,e);
		}
		private bool firstTime=true;
		private Size size= Size.Empty;
		/// <summary>
		/// Initialise/re-initialise images
		/// All space is assumed to be the same until such time as a frame arrives with different dimensions.
		/// </summary>
		private void initialiseImages()
		{
			lock(parentController.ImageTable.Values.SyncRoot)
			{
				// Unlike the other controller, this reads the size from ImageTable rather than
				// DeviceImageTable, so the camera name must be present in ImageTable.
				size = ((Image)parentController.ImageTable[activeCameraName]).Size;
				
				foreach(Image temp in parentController.ImageTable.Values)
				{
					if(temp.Size != size)
					{
						temp.BitmapImage = new Bitmap(size.Width,size.Height,PixelFormat.Format24bppRgb);
					}
				}
			}
		}
	}
}
