/*
 * Receives a camera's image stream as UDP packets, reassembles the packets of each frame and saves
 * every complete frame as a timestamped JPEG file. The packet handler collects one frame at a time
 * in udpImageStor. When the next frame begins, it queues the finished frame in
 * udpStreamingImageBuffer and signals a saver thread. That thread strips each packet's 16-byte
 * header, concatenates the payloads, writes the file and can also decode a Bitmap, while a status
 * thread reports counts and rates at intervals. setupStreaming must run before startStreaming,
 * which starts the saver thread, the server and the status thread; stopStreaming stops them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Runtime.InteropServices;
using ElbeRen;
using easy_socket.udp;
using LumeneraEtherNetDeviceLib;

namespace Lumenera
{
    public partial class LumeneraUDPStreaming
    {
        /// <summary>
        /// Millisecond resolution keeps apart the names of frames arriving within the same second;
        /// each name is built from the time of the frame's first packet.
        /// </summary>
        public const String DATE_TIME_FORMAT = "yyyy_MM_dd_HH_mm_ss_fff";
        private const String THREAD_FILE_SAVER_NAME = "SaveFilesThread";
		private const String THREAD_STREAMING_STATUS = "StreamingStatusThread";

        private String CameraIP = "192.168.1.222";
        private String LocalIFIP = "192.168.1.1";
        private bool createBitamp = false;
        private Bitmap currentBitmap = null;
		protected string deviceName;
        protected string outputDirectory = "c:\\";
        /// <summary>
        /// When set, the saver takes only the newest queued frame and clears the rest of the queue
        /// instead of saving frames in arrival order.
        /// </summary>
        private bool newestImageFirst = false;
        private bool saveImagesToFile = true;
        /// <summary>
        /// Milliseconds the status thread waits between reports unless it is woken early.
        /// </summary>
        private int statusSleep = 10000;
        /// <summary>
        /// Queue length above which the saver discards the oldest half of the queue.
        /// </summary>
        private int streaminImageBufferSize = 100;
        protected string subDirectory = "";
        /// <summary>
        /// Its initial length sizes the server's receive buffer; the arrival handler then replaces
        /// it with a copy of each packet.
        /// </summary>
        private byte[] udpBuffer = new byte[2048 * 256];
        private uint udpImageNumber = 0;
        /// <summary>
        /// Announced payload size of the frame being collected; starting at 1 against a running
        /// size of 0 means the first frame start finds no complete frame to queue.
        /// </summary>
        private uint udpImageSize = 1;
        /// <summary>
        /// Frame under construction: element 0 is the output file name without extension, and the
        /// rest are the received packets.
        /// </summary>
        private ArrayList udpImageStor;
        private int udpPort = 7000;
        private int udpRunningImageSize = 0;
        private Socket_Server udpServer;
        /// <summary>
        /// Queue of finished frames, shared by the UDP handler and the saver thread under
        /// udpStreamingImageBufferLock.
        /// </summary>
        private ArrayList udpStreamingImageBuffer = new ArrayList();
        private readonly object udpStreamingImageBufferLock = new object();
        private bool UDPStreamActive = false;
        protected bool usDateSubdir = true;
        /// <summary>
        /// Set after each decoded Bitmap; no code here waits on it.
        /// </summary>
        private AutoResetEvent newImageEvent = null;
        private AutoResetEvent saveFileEvent;
        private bool statusDisplayActive = true;
        private DateTime statusStreamingStart;
        private ThreadStart statusThreadEntryPoint;
        private long statusTotalDroppedFramesCount = 0;
        private long statusTotalFileSizes = 0;
        private long statusTotalImageCount = 0;
        private AutoResetEvent statusUpdateEvent;
        private Thread streamingStatusThread;
        /// <summary>
        /// Loop flag of the saver thread, cleared by stopBufferedSaveThread.
        /// </summary>
        private bool unwrappedAndSaveImagesOn = true;
        private ThreadStart saveImagesThreadEntryPoint;
        private Thread saveImagesToFilesThread;
        private statusMessage streamingStatusCallback = null;

        private void setupUDPServer()
        {
            udpServer = new Socket_Server(LocalIFIP, udpPort, udpBuffer.Length);
            udpServer.local_port = udpPort;
            udpServer.event_Socket_Server_Data_Arrival += udpEventDataArrival;
            udpServer.event_Socket_Server_Error += udpEventError;
            udpServer.event_Socket_Server_Remote_Host_Unreachable += udpEventRemoteServerHostUnreachable;
            udpServer.event_Socket_Server_Send_Completed += udpEventSendCompleted;
            udpServer.event_Socket_Server_Started += udpEventServerStarted;
            udpServer.event_Socket_Server_Stopped += udpEventServerStopped;
        }

        private void startUDPServer()
        {
            // stop is called first so each start begins from a stopped server.
            udpServer.stop();
            udpServer.start();
        }

        private void stopUDPServer()
        {
            udpServer.stop();
        }

        private void setupStreaming()
        {
            setupUDPServer();
            setupBufferedSaveThread();
            setupStreamingStatusThread();
        }
        public void startStreaming()
        {
            // Resetting to 0 makes the handler skip the frame-gap and incomplete-frame checks at
            // the first frame of this session.
            udpImageNumber = 0;
            // The saver thread is started before the server so queued frames have a consumer from
            // the first packet.
            startBufferedSaveThread();
            startUDPServer();
            UDPStreamActive = true;
			MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Info, "Streaming images started.");
			startStreamingStatusThread ();
			statusStreamingStart = DateTime.Now;
		}

        public void stopStreaming()
        {
			// Does nothing unless streaming is active, so a second call raises no messages and
			// joins no threads.
			if (UDPStreamActive) {
				MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Info, "Stopping streaming.");
				stopBufferedSaveThread ();
				stopUDPServer ();
				UDPStreamActive = false;
				stopStreamingStatusThread ();
				MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Info, "Streaming images stopped.");
			}
        }

        private void startStreamingStatusThread()
        {
			statusDisplayActive = true;
			// A Thread that has finished cannot be started again, so a fresh one is created in
			// that case.
			if (streamingStatusThread.ThreadState == System.Threading.ThreadState.Stopped)
				setupStreamingStatusThread ();
			streamingStatusThread.Start ();
			MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Info, "Status thread started.");
        }
		private void stopStreamingStatusThread(){
			statusDisplayActive = false;
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info,"Status thread stopping.");
			// Wakes the thread from its wait of up to statusSleep so it sees the cleared flag;
			// Join then blocks until it has exited.
			statusUpdateEvent.Set();
			streamingStatusThread.Join();
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info,"Status thread stopped.");
		}
        private void setupStreamingStatusThread()
        {
			statusUpdateEvent = new AutoResetEvent (false);
			statusThreadEntryPoint = new ThreadStart (statusThread);
			streamingStatusThread = new Thread (statusThreadEntryPoint);
			streamingStatusThread.Name = THREAD_STREAMING_STATUS;
		}
		/// <summary>
		/// Setups the buffered save thread.
		/// </summary>
		private void setupBufferedSaveThread(){
			saveImagesThreadEntryPoint = new ThreadStart(unwrappedAndSaveImagesThread);
			saveImagesToFilesThread = new Thread(saveImagesThreadEntryPoint);
			saveImagesToFilesThread.Name = THREAD_FILE_SAVER_NAME;
			unwrappedAndSaveImagesOn = true;
			// Both events start signaled, so the saver's first WaitOne returns at once and checks
			// the queue.
			saveFileEvent = new AutoResetEvent (true);
			newImageEvent = new AutoResetEvent (true);
		}
		private void startBufferedSaveThread(){
			// A running thread is left alone; a finished one is rebuilt, since a stopped Thread
			// cannot be restarted.
			if (!saveImagesToFilesThread.IsAlive) {
				if (saveImagesToFilesThread.ThreadState == System.Threading.ThreadState.Stopped)
					setupBufferedSaveThread ();
				saveImagesToFilesThread.Start ();
				MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Info, "Buffered image saver thread started.");
			}
		}
		private void stopBufferedSaveThread(){
			MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Info, "Buffered image saver thread stopping.");
			// The flag is cleared before the events are set; the thread may still finish one more
			// pass over the buffer before it sees the flag and exits.
			unwrappedAndSaveImagesOn  = false;
			saveFileEvent.Set ();
			newImageEvent.Set ();
			// Blocks until the saver loop exits, so no file write is in progress after this
			// returns.
			saveImagesToFilesThread.Join ();
			MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Info, "Buffered image saver thread stopped.");
		}
		/// <summary>
		/// This thread saves individual UDP packages in image files, it handles the High speed bug and buffers
		/// images when the frame picture is running at higher speeds than the disk can handle. 
		/// </summary>
		private void unwrappedAndSaveImagesThread(){
			Bitmap mutex;
			while (unwrappedAndSaveImagesOn) {
				// An AutoResetEvent keeps only one pending signal, so several frames queued before
				// the wait wake the thread once; the inner loop then drains all of them.
				saveFileEvent.WaitOne ();
				while (udpStreamingImageBuffer.Count > 0) {
					try {
						ArrayList imageData;

						lock (udpStreamingImageBufferLock) {
						// The newest frame is kept, and all older queued frames are removed in the
						// same locked step.
						if (newestImageFirst) {
							imageData = (ArrayList)udpStreamingImageBuffer [udpStreamingImageBuffer.Count - 1];
							udpStreamingImageBuffer.Clear ();
						} else {
							imageData = (ArrayList)udpStreamingImageBuffer [0];
							udpStreamingImageBuffer.RemoveAt(0);
						} 
						}
						MemoryStream imageStream = new MemoryStream ();
						// Element 0 is the base name; removing it leaves only packet arrays for
						// the loop.
						String fileName = (string)imageData [0] + ".jpg";
						imageData.RemoveAt (0);
						foreach (byte [] part in imageData) {
							// The first 16 bytes of each packet are header; a 512-byte packet puts
							// 496 bytes into the image and into the total size count.
							imageStream.Write (part, 16, part.Length - 16);
							statusTotalFileSizes += part.Length - 16;
						}
						if(createBitamp){
							// Rewound so the Bitmap decodes from the start; WriteTo below writes
							// the whole buffer regardless of position.
							imageStream.Position = 0;
							Bitmap tempBitMap = new Bitmap(imageStream);
							if (currentBitmap != null) {
								// The lock is taken on the bitmap being replaced, held in mutex,
								// while currentBitmap is reassigned.
								lock (mutex = currentBitmap) {
									try{
										currentBitmap = LumeneraEtherNetCameraDevice.Clone(tempBitMap,true);
									}
									catch(Exception error){
										MessageHandler.Instance.ExceptionOccured("Error creating bitmap: ",error);
									}
								}
							}
							else{
								try{
									currentBitmap = LumeneraEtherNetCameraDevice.Clone(tempBitMap,true);
								}
								catch(Exception error){
									MessageHandler.Instance.ExceptionOccured("Error creating bitmap: ",error);
								}
							}
							tempBitMap.Dispose ();
							newImageEvent.Set ();
						}

						if (saveImagesToFile) {
							// FileMode.Create overwrites an existing file of the same name.
							FileStream imageFile = new FileStream (fileName, FileMode.Create);
							imageStream.WriteTo (imageFile);
							imageFile.Close ();
						}
						imageStream.Flush ();
						imageStream.Close ();

						statusTotalImageCount ++;

						if (udpStreamingImageBuffer.Count > streaminImageBufferSize) {
							// We have more than X images waiting to be saved, this means the disk
							// drive can't keep up.
							MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Warning, "Image buffer overflow, deleting images )");
							lock (udpStreamingImageBufferLock) {
							// Example: 101 waiting frames gives 50 removed from the front, which
							// leaves 51 and adds 50 to the dropped count.
							int lHalfbuffer = udpStreamingImageBuffer.Count / 2;
							udpStreamingImageBuffer.RemoveRange (0,lHalfbuffer);
							Interlocked.Add (ref statusTotalDroppedFramesCount, lHalfbuffer);
							}
						} 
					} catch (Exception e) {
						// If exception occurs, drop stream.
						MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Error, "Exception in the unwrappedAndSaveImagesThread: " + e.ToString ());
						lock (udpStreamingImageBufferLock) {
						// The whole queue is discarded and counted as dropped, and a new list
						// replaces it.
						Interlocked.Add (ref statusTotalDroppedFramesCount, udpStreamingImageBuffer.Count);
						udpStreamingImageBuffer = new ArrayList ();
						}
						MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Warning, "Buffer has been erased and new buffer has been created.");
					}
				}
			}
		}

		private void statusThread ()
		{
            ulong oldStatusImageCount = (ulong)statusTotalImageCount;
            ulong oldStatusTotalFileSizes = (ulong)statusTotalFileSizes;
			ulong imageAvgSize = 0;
			DateTime tempoldTime = DateTime.Now;
			float avgFPS = 0.0f;
            ulong lMinDataRate = 0;
            ulong lActualAvgDataRate = 0;
            ulong deltaImageCount = 0;
			TimeSpan deltatime;
			TimeSpan streamingTime;
			// Ends when either streaming stops or stopStreamingStatusThread clears its flag.
			while (UDPStreamActive && statusDisplayActive) {
				// Returns after statusSleep milliseconds or as soon as the event is set, so each
				// report uses the real elapsed interval measured below.
				statusUpdateEvent.WaitOne (statusSleep, false);
				try {
					DateTime tempNewTime = DateTime.Now;
					deltatime = new TimeSpan (tempNewTime.Ticks - tempoldTime.Ticks);
					DateTime temp = DateTime.Now;
					streamingTime = new TimeSpan (temp.Ticks - statusStreamingStart.Ticks);
					// Frames saved since the last report divided by the elapsed seconds: 250
					// frames over 10 s gives 25.
					avgFPS = (float)((ulong)(statusTotalImageCount - (long)oldStatusImageCount) / deltatime.TotalSeconds);
                    deltaImageCount = (ulong)statusTotalImageCount - oldStatusImageCount;
					// Example: 2,480,000 payload bytes over 25 frames gives an average of 99,200
					// bytes; the guard avoids an integer division by zero when no frame was saved.
					if (deltaImageCount > 0) {
						// This can be made more efficiently.
						imageAvgSize = (ulong)(statusTotalFileSizes - (long)oldStatusTotalFileSizes) / deltaImageCount;
					} else {
						// If static picture, we will generate a wrong average image size of 0, this shoud be indicated
						// as +0 
						imageAvgSize = 0;
					}

					if (streamingStatusCallback != null) {
                        // The callback receives a snapshot of the counters, rates, elapsed time
                        // and current queue length.
                        StreamingStatus status = new StreamingStatus(statusTotalImageCount, statusTotalDroppedFramesCount, avgFPS, imageAvgSize, lMinDataRate, lActualAvgDataRate, streamingTime, udpStreamingImageBuffer.Count);
						streamingStatusCallback (status);
					}
					MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Info, "Total images: " + statusTotalImageCount.ToString () + ", dropped frames: " + statusTotalDroppedFramesCount.ToString () + ", avg fps: " + (avgFPS).ToString ("N2") + ", recorded so far: " + ((UInt64)streamingTime.TotalMinutes).ToString () + " minutes, image buffer: " + udpStreamingImageBuffer.Count.ToString ());
				} catch (DivideByZeroException e) {
					// Exception here should not be interpreted as an ertor or failuer on the IO operations. We may
					// not have had updates on the images and the division comes to 0 raising an exception.
					MessageHandler.Instance.RaiseMessage (MessageHandler.MessageEventTypes.Error, "Status calculation divided by zero, " + e.ToString ());
				}
				// Baselines are taken after the report so the next interval counts only new frames
				// and bytes.
				oldStatusImageCount = (ulong)statusTotalImageCount;
				tempoldTime = DateTime.Now;
                oldStatusTotalFileSizes = (ulong)statusTotalFileSizes;
            }
		}
        #region UDP communication

        private void udpEventServerStopped(Socket_Server sender, EventArgs e)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Udp server stopped.");
        }

        private void udpEventServerStarted(Socket_Server sender, EventArgs e)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Udp server started.");
        }

        private void udpEventSendCompleted(Socket_Server sender, EventArgs_EndPoint e)
        {
        }

        private void udpEventRemoteServerHostUnreachable(Socket_Server sender, EventArgs e)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Error, "UDP server host (" + CameraIP + ")unreachable");
        }

        private void udpEventError(Socket_Server sender, EventArgs_Exception e)
        {
            string lReceivedString = e.exception.Message;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Error, lReceivedString);
        }

        private void udpEventDataArrival(Socket_Server sender, EventArgs_ReceiveDataSocketUDP e)
        {
            // Packets shorter than the 16-byte header carry no usable data and are dropped without
            // touching the frame state.
            if (e.buffer == null || e.buffer.Length < 16)
            {
                MessageHandler.Instance.InvokeMessage(MessageHandler.MessageEventTypes.Warning, "UDP packet too short, ignored.");
                return;
            }
            lock (udpImageStor)
            {
                // A copy is stored so each queued part is its own array, independent of the
                // event's buffer.
                udpBuffer = (byte[])e.buffer.Clone();
				// UDP Protocol used here:
				// Total array size: 512 bytes.
				// Offset 0: 4 bytes unknown.
				// Offset 4: 4 bytes, frame number
				// Offset 8: 4 bytes, always 03 00 00 00
				// Offset 12: if frame number 0: Total frame size.
				uint lThisUDPImageNumber = LumeneraEtherNetCameraDevice.byteArrayToInt32(udpBuffer, 4);
				uint udpCounter1 = LumeneraEtherNetCameraDevice.byteArrayToInt32(udpBuffer, 8);
                uint lThisUDPImageSize = LumeneraEtherNetCameraDevice.byteArrayToInt32(udpBuffer, 12);

                // A zero at offset 8 marks the first packet of a frame; any other value marks a
                // continuation packet.
                if (udpCounter1 == 0)
                {
                    // Counter 1 is 0 when we have the first packet of a new image.
                    // So we save the existing one.
                    if (udpRunningImageSize == udpImageSize)
                    {
                        lock (udpStreamingImageBufferLock)
                        {
                            // The list is shallow-copied so the Clear below does not empty the
                            // queued frame. Example: an announced size of 1984 with four 512-byte
                            // packets gives 4 × 496 = 1984, so the frame is queued.
                            udpStreamingImageBuffer.Add(udpImageStor.Clone());
                        }
						saveFileEvent.Set ();
                    }
					else if(udpImageNumber != 0){
						MessageHandler.Instance.InvokeMessage (MessageHandler.MessageEventTypes.Warning, "UDP image data (" + udpImageNumber.ToString () + ") not correctly recived.");
						Interlocked.Increment (ref statusTotalDroppedFramesCount);
					}

					// Example: a previous frame of 7 and a new frame of 10 means 8 and 9 were
					// missed, which adds 2 to the dropped count.
					if((udpImageNumber != 0) && (udpImageNumber != lThisUDPImageNumber-1)){
						MessageHandler.Instance.InvokeMessage (MessageHandler.MessageEventTypes.Warning, "UDP image missed frame(s) (" + lThisUDPImageNumber.ToString () + ") number of frames:(" + (lThisUDPImageNumber-1-udpImageNumber).ToString () + ").");
						if (lThisUDPImageNumber - udpImageNumber > 1) {
							Interlocked.Add (ref statusTotalDroppedFramesCount, lThisUDPImageNumber - udpImageNumber - 1);
						}
					}
                    udpImageSize = lThisUDPImageSize;
                    // The first packet's payload starts the running size of the new frame.
                    udpRunningImageSize = udpBuffer.Length - 16;
                    udpImageStor.Clear();
                    // The file name is fixed when the frame's first packet arrives.
                    udpImageStor.Add(getTimeStampFileName());
                    udpImageStor.Add(udpBuffer);
                    udpImageNumber = lThisUDPImageNumber;
                }
                else if (lThisUDPImageNumber == udpImageNumber)
                {
                    udpRunningImageSize += udpBuffer.Length - 16;
                    // Packets beyond the announced size are not stored, but their bytes still
                    // count, so the frame no longer matches its size and is dropped at the next
                    // frame start.
                    if (udpRunningImageSize <= udpImageSize)
                    {
                        udpImageStor.Add(udpBuffer);
                    }
                }
				else {
					// Continuation packets for any other frame number are ignored.
					MessageHandler.Instance.InvokeMessage (MessageHandler.MessageEventTypes.Warning, "UDP part to wrong image, should be (" + udpImageNumber.ToString () + ") but is (" + lThisUDPImageNumber + ").");
				}
            }
        }
        #endregion
        #region Common

        protected static string getTimeStampString()
        {
            string lTempString = DateTime.Now.ToString(DATE_TIME_FORMAT);
            return lTempString;
        }
		
        protected string getTimeStampFileName()
        {
            string lTempString;
            string pathAndFile;

            pathAndFile = getPath();

            // No extension is added here; the saver appends .jpg.
            lTempString = Path.Combine(pathAndFile, deviceName + "_" + getTimeStampString());
            return lTempString;

        }
		
        protected string getPath()
        {
            string path;
            // The result is outputDirectory, then subDirectory, then a yyyy_MM_dd folder when
            // usDateSubdir is set; an empty subDirectory adds no level.
            path = Path.Combine(outputDirectory, subDirectory);
            if (usDateSubdir)
            {
                path = Path.Combine(path, DateTime.Now.ToString("yyyy_MM_dd"));

            }
            // The directory is created on any call that finds it missing, so a frame start can
            // create the day folder.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }
        #endregion
    }
}
