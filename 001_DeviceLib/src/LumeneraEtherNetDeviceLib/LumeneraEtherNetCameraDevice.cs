/*
 * Drives a networked camera: commands go over telnet, single images come over HTTP, and continuous
 * video arrives as UDP packets that are put back together into JPEG frames. The UDP data handler
 * collects packets into frames and hands each finished frame to a shared queue. A saver thread
 * takes frames from that queue, strips packet headers, writes files and can decode a bitmap. A
 * status thread reports counters on a timer. The constructor resolves settings and creates the UDP
 * server and threads but starts nothing. Connect opens telnet, and startStreaming/stopStreaming
 * start and stop the streaming threads, UDP listener and camera stream in a set order.
 */
using ElbeRen;
using System;
using System.Net;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Utils;
using ElbeRen.IO;
using ElbeRen.IO.Telnet;
using System.Threading;
using System.Collections;

namespace LumeneraEtherNetDeviceLib
{
    /// <summary>
    /// Camera device that reaches the camera over telnet for commands and settings, HTTP for single
    /// images, and a UDP listener for streamed frames.
    /// </summary>
    public class LumeneraEtherNetCameraDevice : CameraDevice
    {
        /// <summary>
        /// Settings keys, also used as the names of the two read-only IP parameters registered in
        /// buildParameters.
        /// </summary>
        private const string LUMENERA_PAR_CAMERA_IP = "CameraIP";
        private const string LUMENERA_PAR_CLIENT_IP = "ClientIP";
        /// <summary>
        /// The next six names are matched in GetParameter and SetParameter and are sent as the key
        /// of "luether get" queries.
        /// </summary>
        public const string LUMENERA_PAR_EXPOSURE = "exposure";
        public const string LUMENERA_PAR_MAX_GAIN = "maximum_gain";
        public const string LUMENERA_PAR_OFFSET_X = "x";
        public const string LUMENERA_PAR_OFFSET_Y = "y";
        public const string LUMENERA_PAR_OFFSET_WIDTH = "width";
        public const string LUMENERA_PAR_OFFSET_HEIGHT = "height";
        private const int httpPort = 80;
        /// <summary>
        /// Port used by the TelnetClient created in the constructor.
        /// </summary>
        private const int telnetPort = 23;
        private const string THREAD_FILE_SAVER_NAME = "SaveFilesThread";
        private const string THREAD_STREAMING_STATUS = "StreamingStatusThread";

        /// <summary>
        /// Replaced in the constructor by the configured frame rate before it is put into the start
        /// command.
        /// </summary>
        private int framerate = 11;
        private bool createBitamp;
        /// <summary>
        /// Underlying list for udpImageStor, which the constructor wraps in a synchronized
        /// ArrayList.
        /// </summary>
        private ArrayList ImageStorNonSync = new ArrayList();
        /// <summary>
        /// Receive buffer for oldGrabImage; its length caps how many bytes one read loop takes.
        /// </summary>
        private byte[] jpgImage = new byte[200000];
        /// <summary>
        /// Replaced in the constructor by the configured client address, and possibly by a local
        /// adapter address matching the camera's subnet prefix.
        /// </summary>
        private string LocalIFIP = "192.168.1.1";
        private bool newestImageFirst;
        private bool saveImagesToFile = true;
        private String sessionPath = "";
        /// <summary>
        /// Template whose CLIENT_IP, UDP_PORT_NUMBER and FRAME_RATE placeholders are replaced in
        /// the constructor, so the finished command is fixed for the object's lifetime.
        /// </summary>
        private string startUDPStreamingCommand = "luether udp_stream client=CLIENT_IP port=UDP_PORT_NUMBER end=0 start=1 framerate=FRAME_RATE";
        private bool statusDisplayActive = true;
        /// <summary>
        /// Timeout in milliseconds between status reports; overwritten from settings in the
        /// constructor.
        /// </summary>
        private int statusSleep = 10000;
        private string stopUDPStreamingCommand = "luether udp_stream_stop_all";
        /// <summary>
        /// Largest number of finished frames allowed in the queue before the saver thread drops the
        /// oldest half.
        /// </summary>
        private int streaminImageBufferSize = 100;
        /// <summary>
        /// Its length at construction sets the receive size passed to the UDP server; later each
        /// arriving packet replaces it with a fresh copy.
        /// </summary>
        private byte[] udpBuffer = new byte[524288];
        /// <summary>
        /// Starts at 1 while the running size starts at 0, so the first start-of-frame packet does
        /// not look like the end of a complete earlier frame and nothing empty is queued.
        /// </summary>
        private uint udpImageSize = 1;
        private int udpPort = 7000;
        /// <summary>
        /// Queue of finished frames; each entry is an ArrayList whose first item is the base file
        /// name and whose remaining items are raw packets that still carry 16-byte headers.
        /// </summary>
        private ArrayList udpStreamingImageBuffer = new ArrayList();
        /// <summary>
        /// Guards udpStreamingImageBuffer between the UDP handler, the saver thread and the
        /// overflow trimming.
        /// </summary>
        private readonly object udpStreamingImageBufferLock = new object();
        /// <summary>
        /// Loop flag of the saver thread; cleared by stopBufferedSaveThread.
        /// </summary>
        private bool unwrappedAndSaveImagesOn = true;

        private string CameraIP;

        private Bitmap b;
        private CameraDeviceEventArgs cameraEventArg;
        private Bitmap currentBitmap;
        private FileStream fileStream;
        private HttpWebRequest myReq;
        private HttpWebResponse myRes;
        /// <summary>
        /// Auto-reset event set after each decoded bitmap; getCurrentBitmap waits on it.
        /// </summary>
        private AutoResetEvent newImageEvent;
        private Stream receiveStream;
        /// <summary>
        /// Auto-reset event that wakes the saver thread when the UDP handler queues a frame.
        /// </summary>
        private AutoResetEvent saveFileEvent;
        private ThreadStart saveImagesThreadEntryPoint;
        private Thread saveImagesToFilesThread;
        /// <summary>
        /// Time of the last startStreaming; the status thread measures total recording time from
        /// it.
        /// </summary>
        private DateTime statusStreamingStart;
        private ThreadStart statusThreadEntryPoint;
        /// <summary>
        /// Counts frames lost in transit, trimmed on overflow or discarded after a saver error;
        /// changed with Interlocked from several threads.
        /// </summary>
        private long statusTotalDroppedFramesCount;
        /// <summary>
        /// Sum of JPEG payload bytes (packets minus headers) processed by the saver thread.
        /// </summary>
        private long statusTotalFileSizes;
        private long statusTotalImageCount;
        private AutoResetEvent statusUpdateEvent;
        private statusMessage streamingStatusCallback;
        private Thread streamingStatusThread;
        private TelnetClient telnetClient;
        private BinaryReader tempBreader;
        private BufferedStream tempbuffer;
        /// <summary>
        /// Frame ID of the frame being assembled; 0 means no frame yet in this streaming session.
        /// </summary>
        private uint udpImageNumber;
        private ArrayList udpImageStor;
        /// <summary>
        /// Payload bytes collected so far for the current frame, compared against the size declared
        /// in its header.
        /// </summary>
        private int udpRunningImageSize;
        private easy_socket.udp.Socket_Server udpServer;
        private bool UDPStreamActive;

        /// <summary>
        /// Reads camera, client, frame rate, status interval and UDP port from settings, finishes
        /// the start command, then builds the streaming objects, telnet client and parameter table;
        /// no connection is opened here.
        /// </summary>
        public LumeneraEtherNetCameraDevice(string aDeviceName)
            : base(aDeviceName)
        {
            settingsGroupDevice = Settings.GROUP_DEVICE_LUMENERA;
            // The device name is set to the configured camera address.
            DeviceName = (String)Settings.GetSettings().GetSetting(settingsGroupDevice, LUMENERA_PAR_CAMERA_IP);
            CameraIP = (String)Settings.GetSettings().GetSetting(settingsGroupDevice, LUMENERA_PAR_CAMERA_IP);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Using camera IP: " + CameraIP + ".");

            LocalIFIP = (String)Settings.GetSettings().GetSetting(settingsGroupDevice, LUMENERA_PAR_CLIENT_IP);
            framerate = (int)Settings.GetSettings().GetSetting(settingsGroupDevice, Settings.DEVICE_LUMENERA_FRAMERATE);
            statusSleep = (int)Settings.GetSettings().GetSetting(settingsGroupDevice, Settings.DEVICE_LUMENERA_STATUS_SLEEP);
            startUDPStreamingCommand = startUDPStreamingCommand.Replace("FRAME_RATE", framerate.ToString());

            udpImageStor = ArrayList.Synchronized(ImageStorNonSync);
            IPAddress[] iplist = NetHelper.GetLocalIPList();

            // Keeps the configured client address only if a local adapter really has it; otherwise
            // any local address sharing the camera address's first 10 characters is used, and the
            // last match wins; with no match the configured value is kept. Substring throws if the
            // camera address has fewer than 10 characters.
            bool correctAdapter = false;
            foreach (IPAddress localIP in iplist)
            {
                if (localIP.ToString() == LocalIFIP)
                {
                    correctAdapter = true;
                    break;
                }
            }
            if (!correctAdapter)
            {
                foreach (IPAddress localIP in iplist)
                {
                    if (localIP.ToString().StartsWith(CameraIP.Substring(0, 10)))
                    {
                        LocalIFIP = localIP.ToString();
                    }
                }
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Using local IP: " + LocalIFIP + ".");

            // Filled in only after the adapter choice, so the camera is told the address the UDP
            // server will listen on.
            startUDPStreamingCommand = startUDPStreamingCommand.Replace("CLIENT_IP", LocalIFIP);

            udpPort = (int)Settings.GetSettings().GetSetting(settingsGroupDevice, Settings.DEVICE_LUMENERA_UDP_PORT_NUMBER);
            startUDPStreamingCommand = startUDPStreamingCommand.Replace("UDP_PORT_NUMBER", udpPort.ToString());
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "UDP streaming string: " + startUDPStreamingCommand + ".");

            // Runs after LocalIFIP and udpPort are final, because the UDP server is created with
            // them.
            setupStreaming();

            telnetClient = new TelnetClient(CameraIP, telnetPort);
            // Comes last because the IP parameters copy the resolved LocalIFIP and CameraIP.
            buildParameters();
        }

        /// <summary>
        /// Overflow threshold for the frame queue; read by the saver thread after every saved
        /// frame.
        /// </summary>
        public int StreaminImageBufferSize
        {
            get { return streaminImageBufferSize; }
            set { streaminImageBufferSize = value; }
        }

        /// <summary>
        /// When true the saver thread decodes each frame into currentBitmap and signals
        /// getCurrentBitmap.
        /// </summary>
        public bool CreateBitamp
        {
            get { return createBitamp; }
            set { createBitamp = value; }
        }

        /// <summary>
        /// When true the saver thread takes only the newest queued frame and clears the rest
        /// without counting them as dropped; when false frames are handled first in, first out.
        /// </summary>
        public bool NewestImageFirst
        {
            get { return newestImageFirst; }
            set { newestImageFirst = value; }
        }

        /// <summary>
        /// When false, frames are still decoded (if enabled) and counted but not written to disk.
        /// </summary>
        public bool SaveImagesToFile
        {
            get { return saveImagesToFile; }
            set { saveImagesToFile = value; }
        }

        /// <summary>
        /// Creates the UDP server on the chosen local address and port and wires its events;
        /// udpEventDataArrival is the handler that builds frames.
        /// </summary>
        private void setupUDPServer()
        {
            udpServer = new easy_socket.udp.Socket_Server(LocalIFIP, udpPort, udpBuffer.Length);

            udpServer.local_port = udpPort;

            udpServer.event_Socket_Server_Data_Arrival += udpEventDataArrival;
            udpServer.event_Socket_Server_Error += udpEventError;
            udpServer.event_Socket_Server_Remote_Host_Unreachable += udpEventRemoteServerHostUnreachable;
            udpServer.event_Socket_Server_Send_Completed += udpEventSendCompleted;
            udpServer.event_Socket_Server_Started += udpEventServerStarted;
            udpServer.event_Socket_Server_Stopped += udpEventServerStopped;
        }

        /// <summary>
        /// Stops before starting, so repeated streaming sessions reuse the same server object
        /// through a stop/start cycle.
        /// </summary>
        private void startUDPServer()
        {
            udpServer.stop();
            udpServer.start();
        }

        private void stopUDPServer()
        {
            udpServer.stop();
        }

        /// <summary>
        /// Only creates objects; the threads are started by startStreaming.
        /// </summary>
        private void setupStreaming()
        {
            setupUDPServer();
            setupBufferedSaveThread();
            setupStreamingStatusThread();
        }

        /// <summary>
        /// Order matters: the frame number is reset so the first packet is not compared with the
        /// last session, the saver and listener are running before the camera is told to send, and
        /// UDPStreamActive is true before the status thread starts because its loop exits when the
        /// flag is false.
        /// </summary>
        public override void startStreaming()
        {
            udpImageNumber = 0;
            startBufferedSaveThread();
            startUDPServer();
            sendTelnetCommand(startUDPStreamingCommand);
            UDPStreamActive = true;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Streaming images started.");
            startStreamingStatusThread();
            statusStreamingStart = DateTime.Now;
        }

        /// <summary>
        /// Does nothing unless streaming is active. The saver is stopped first and joined after it
        /// drains the queue, then the listener closes and the camera is told to stop all UDP
        /// streams.
        /// </summary>
        public override void stopStreaming()
        {
            if (UDPStreamActive)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Stopping streaming.");
                stopBufferedSaveThread();
                stopUDPServer();
                sendTelnetCommand(stopUDPStreamingCommand);
                UDPStreamActive = false;
                stopStreamingStatusThread();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Streaming images stopped.");
            }
        }

        /// <summary>
        /// A finished Thread cannot be started again, so a stopped status thread is rebuilt with a
        /// new thread and wake event before Start.
        /// </summary>
        private void startStreamingStatusThread()
        {
            statusDisplayActive = true;
            if (streamingStatusThread.ThreadState == ThreadState.Stopped)
            {
                setupStreamingStatusThread();
            }
            streamingStatusThread.Start();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Status thread started.");
        }

        private void stopStreamingStatusThread()
        {
            // Clearing the flag and then setting the event wakes the thread from its timed wait so
            // Join does not wait out the full status interval.
            statusDisplayActive = false;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Status thread stopping.");
            statusUpdateEvent.Set();
            streamingStatusThread.Join();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Status thread stopped.");
        }

        private void setupStreamingStatusThread()
        {
            // Recreated on every setup, so a rebuilt thread never shares a wake event with an
            // older one.
            statusUpdateEvent = new AutoResetEvent(false);
            statusThreadEntryPoint = new ThreadStart(statusThread);
            streamingStatusThread = new Thread(statusThreadEntryPoint);
            streamingStatusThread.Name = THREAD_STREAMING_STATUS;
        }

        /// <summary>
        /// Both events start signaled: the saver thread makes one pass at once, and the first
        /// getCurrentBitmap call returns right away, with null if no frame has been decoded yet.
        /// </summary>
        private void setupBufferedSaveThread()
        {
            saveImagesThreadEntryPoint = new ThreadStart(unwrappedAndSaveImagesThread);
            saveImagesToFilesThread = new Thread(saveImagesThreadEntryPoint);
            saveImagesToFilesThread.Name = THREAD_FILE_SAVER_NAME;
            unwrappedAndSaveImagesOn = true;
            saveFileEvent = new AutoResetEvent(true);
            newImageEvent = new AutoResetEvent(true);
        }

        /// <summary>
        /// Starts only when not already running; a thread that has ended is rebuilt first because
        /// Start cannot be called twice on one Thread.
        /// </summary>
        private void startBufferedSaveThread()
        {
            if (!saveImagesToFilesThread.IsAlive)
            {
                if (saveImagesToFilesThread.ThreadState == ThreadState.Stopped)
                {
                    setupBufferedSaveThread();
                }
                saveImagesToFilesThread.Start();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Buffered image saver thread started.");
            }
        }

        private void stopBufferedSaveThread()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Buffered image saver thread stopping.");
            // Setting saveFileEvent wakes the saver loop so it sees the cleared flag; setting
            // newImageEvent releases any caller blocked in getCurrentBitmap.
            unwrappedAndSaveImagesOn = false;
            saveFileEvent.Set();
            newImageEvent.Set();
            saveImagesToFilesThread.Join();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Buffered image saver thread stopped.");
        }

        /// <summary>
        /// Saver thread: waits for a frame signal, then empties the queue. The inner loop only
        /// checks the queue count, so frames already queued are still written after stop is
        /// requested, and Join returns only when the queue is empty.
        /// </summary>
        private void unwrappedAndSaveImagesThread()
        {
            while (unwrappedAndSaveImagesOn)
            {
                saveFileEvent.WaitOne();
                while (udpStreamingImageBuffer.Count > 0)
                {
                    try
                    {
                        ArrayList imageFile;
                        // The lock covers only the if/else that takes a frame, not the slower
                        // decoding and file writing below.
                        lock (udpStreamingImageBufferLock)
                        if (newestImageFirst)
                        {
                            // Newest-first mode: keeps the last frame and discards every older one
                            // in a single step.
                            imageFile = (ArrayList)udpStreamingImageBuffer[udpStreamingImageBuffer.Count - 1];
                            udpStreamingImageBuffer.Clear();
                        }
                        else
                        {
                            imageFile = (ArrayList)udpStreamingImageBuffer[0];
                            udpStreamingImageBuffer.RemoveAt(0);
                        }

                        // The first item is the base name captured when the frame's first packet
                        // arrived; removing it leaves only packets. The list is a copy made when
                        // the frame was queued, so this does not touch the list being filled by
                        // the UDP handler.
                        MemoryStream jpegMemoryStream = new MemoryStream();
                        String jpegFileName = (String)imageFile[0] + ".jpg";
                        imageFile.RemoveAt(0);

                        foreach (byte[] packet in imageFile)
                        {
                            // Each packet's 16-byte header is skipped and payloads are joined in
                            // stored order, which is arrival order; the part number is not used to
                            // reorder them.
                            jpegMemoryStream.Write(packet, 16, packet.Length - 16);
                            statusTotalFileSizes += packet.Length - 16;
                        }

                        //save images to bitmap
                        if (createBitamp)
                        {
                            // Writing left the position at the end, so the stream is rewound
                            // before decoding.
                            jpegMemoryStream.Seek(0, SeekOrigin.Begin);
                            Bitmap image = new Bitmap(jpegMemoryStream);
                            // The decoded image is deep-copied with Clone and then disposed, so
                            // currentBitmap does not depend on the memory stream, which is closed
                            // below.
                            if (currentBitmap != null)
                            {
                                lock (currentBitmap)
                                {
                                    try
                                    {
                                        currentBitmap = Clone(image, true);
                                    }
                                    catch (Exception e)
                                    {
                                        MessageHandler.Instance.ExceptionOccured("Error creating bitmap: ", e);
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    currentBitmap = Clone(image, true);
                                }
                                catch (Exception e)
                                {
                                    MessageHandler.Instance.ExceptionOccured("Error creating bitmap: ", e);
                                }
                            }
                            image.Dispose();
                            newImageEvent.Set();
                        }

                        //save image to disk
                        if (saveImagesToFile)
                        {
                            // FileMode.Create overwrites an existing file with the same time-stamp
                            // name; WriteTo copies the whole stream whatever its position.
                            FileStream jpegFile = new FileStream(jpegFileName, FileMode.Create);
                            jpegMemoryStream.WriteTo(jpegFile);
                            jpegFile.Close();
                        }
                        jpegMemoryStream.Flush();
                        jpegMemoryStream.Close();

                        statusTotalImageCount++;

                        // Overflow check after each frame: with a limit of 100 and 101 frames
                        // queued, 101 / 2 = 50 oldest frames are removed and counted dropped,
                        // leaving 51.
                        lock (udpStreamingImageBufferLock)
                        if (udpStreamingImageBuffer.Count > streaminImageBufferSize)
                        {

                            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                                "Image buffer overflow, deleting images )");

                            int deletedFrames = udpStreamingImageBuffer.Count / 2;
                            udpStreamingImageBuffer.RemoveRange(0, deletedFrames);
                            Interlocked.Add(ref statusTotalDroppedFramesCount, deletedFrames);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Exception in the unwrappedAndSaveImagesThread: " + e.ToString());
                        lock (udpStreamingImageBufferLock)
                        {
                            Interlocked.Add(ref statusTotalDroppedFramesCount, udpStreamingImageBuffer.Count);
                            udpStreamingImageBuffer = new ArrayList();
                        }
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING, "Buffer has been erased and new buffer has been created.");
                    }
                }
            }
        }

        /// <summary>
        /// Status thread: after each interval, or when woken by stop, it computes rates since its
        /// previous pass, sends a snapshot to the callback if one is set, and logs a summary. A
        /// wake from stop still produces one final report before the loop condition ends the
        /// thread.
        /// </summary>
        private void statusThread()
        {
            // Baselines start from the current totals, so the first report covers only images
            // processed after the thread started.
            ulong statusLastImageCount = (ulong)statusTotalImageCount;
            ulong statusLastFileSizes = (ulong)statusTotalFileSizes;
            ulong fileSizeAVG = 0;
            DateTime statusStart = DateTime.Now;    //start time for status thread loop
            float fpsAVG = 0;
            TimeSpan loopTime;                      //time of last loop
            TimeSpan recordTime;                    //time of last snapshot
            ulong dataSizeAVG = 0;
            ulong dataRateAVG = 0;
            ulong imageCount;
            StreamingStatus ss = null;

            while (UDPStreamActive && statusDisplayActive)
            {
                // Returns after statusSleep milliseconds, or earlier when
                // stopStreamingStatusThread sets the event.
                statusUpdateEvent.WaitOne(statusSleep, false);
                // Code should never divide by zero, but something happens around the shutdown that divides by zero.
                try
                {
                    loopTime = new TimeSpan(DateTime.Now.Ticks - statusStart.Ticks);
                    recordTime = new TimeSpan(DateTime.Now.Ticks - statusStreamingStart.Ticks);
                    // Images since the last pass divided by elapsed seconds; for example 110 new
                    // images over 10 s gives 11.00 fps.
                    fpsAVG = (float)((ulong)(statusTotalImageCount - (long)statusLastImageCount) / loopTime.TotalSeconds);
                    imageCount = ((ulong)statusTotalImageCount - statusLastImageCount);
                    if (imageCount > 0)
                    {
                        // Average payload bytes per image over the interval, such as 5,500,000
                        // bytes over 110 images giving 50,000; an interval with no images reports
                        // 0.
                        fileSizeAVG = ((ulong)(statusTotalFileSizes - (long)statusLastFileSizes) / imageCount);
                    }
                    else
                    {
                        fileSizeAVG = 0;
                    }

                    if (streamingStatusCallback != null)
                    {
                        ss = new StreamingStatus(this.statusTotalImageCount, this.statusTotalDroppedFramesCount,
                            fpsAVG, fileSizeAVG, dataSizeAVG, dataRateAVG, recordTime, udpStreamingImageBuffer.Count);
                        streamingStatusCallback(ss);
                    }

                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Total images: " + statusTotalImageCount.ToString() +
                        ", dropped frames: " + statusTotalDroppedFramesCount.ToString() +
                        ", avg fps: " + fpsAVG.ToString("N2") +
                        ", recorded so far: " + ((ulong)recordTime.TotalMinutes) + " minutes, image buffer: " +
                        udpStreamingImageBuffer.Count.ToString());
                }
                catch (DivideByZeroException dbze)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Status calculation divided by zero, " + dbze.ToString());
                }
                // Baselines move forward even after a caught exception, so the next report covers
                // only the next interval.
                statusLastImageCount = (ulong)statusTotalImageCount;
                statusStart = DateTime.Now;                    //set start time for next loop
                statusLastFileSizes = (ulong)statusTotalFileSizes;
            }
        }

        private void udpEventServerStopped(easy_socket.udp.Socket_Server sender, EventArgs e)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Udp server stopped.");
        }

        private void udpEventServerStarted(easy_socket.udp.Socket_Server sender, EventArgs e)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Udp server started.");
        }

        /// <summary>
        /// Send-completion events are subscribed but need no action here.
        /// </summary>
        private void udpEventSendCompleted(easy_socket.udp.Socket_Server sender, easy_socket.udp.EventArgs_EndPoint e)
        {
        }

        private void udpEventRemoteServerHostUnreachable(easy_socket.udp.Socket_Server sender, EventArgs e)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "UDP server host (" + CameraIP + ")unreachable");
        }

        private void udpEventError(easy_socket.udp.Socket_Server sender, easy_socket.udp.EventArgs_Exception e)
        {
            String errMsg = e.exception.Message;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, errMsg);
        }

        /// <summary>
        /// Builds frames from packets. Each packet starts with a 16-byte header of four big-endian
        /// 32-bit fields: a start field that is read but not used, the frame ID, the part number
        /// within the frame, and the frame's total byte size. The payload follows. A part-0 packet
        /// closes the previous frame and starts a new one, so a frame is queued only when the next
        /// frame's first packet arrives. The lock on udpImageStor handles one packet at a time.
        /// </summary>
        private void udpEventDataArrival(easy_socket.udp.Socket_Server sender, easy_socket.udp.EventArgs_ReceiveDataSocketUDP e)
        {
            lock (udpImageStor)
            {
                if (e.buffer == null || e.buffer.Length < 16)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING, "UDP packet shorter than header ignored.");
                    return;
                }
                // Copied so each stored packet owns its own array, separate from the event's
                // buffer.
                udpBuffer = (byte[])e.buffer.Clone();
                // packet start
                byteArrayToInt32(udpBuffer, 0);
                // image frame ID
                uint imageFrameID = byteArrayToInt32(udpBuffer, 4);
                // packet number in image
                uint partImageFrameID = byteArrayToInt32(udpBuffer, 8);
                // total size in bytes of image frame
                uint imageSize = byteArrayToInt32(udpBuffer, 12);

                // Part 0 marks a new frame: first the frame being built is judged complete or
                // lost, then the gap in frame IDs is counted, then assembly restarts.
                if (partImageFrameID == 0)
                {
                    // The previous frame is complete only when its collected payload exactly
                    // matches its declared size; a copy of the list is queued because the list is
                    // cleared below for the new frame, and the saver thread is woken.
                    if (udpRunningImageSize == udpImageSize)
                    {
                        // save image
                        lock (udpStreamingImageBufferLock)
                        udpStreamingImageBuffer.Add((ArrayList)udpImageStor.Clone());
                        saveFileEvent.Set();
                    }
                    else if (udpImageNumber != 0)   //if udpRunningImageSize == udpImageSize the accounting is handled in buffered file writter thread
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING, "UDP image data (" + udpImageNumber.ToString() + ") not correctly recived.");
                        //do image dropped counting
                        Interlocked.Increment(ref statusTotalDroppedFramesCount);
                    }


                    // check how many frames were missed between the last frame sent and the one received
                    if (udpImageNumber != 0 & udpImageNumber != imageFrameID - 1)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING, "UDP image missed frame(s) (" + imageFrameID.ToString() + ") number of frames:(" + (imageFrameID - 1 - udpImageNumber) + ").");
                        //do image dropped counting
                        if ((imageFrameID - udpImageNumber) > 1)    //check for missed frames, if same reading twice
                        {
                            Interlocked.Add(ref statusTotalDroppedFramesCount, (imageFrameID - udpImageNumber) - 1);
                        }
                    }

                    //create new frame size array - 16 bytes header
                    udpImageSize = imageSize;
                    // The first packet's payload already counts toward the new frame's size.
                    udpRunningImageSize = udpBuffer.Length - 16;
                    udpImageStor.Clear();
                    // The file name is captured when the frame's first packet arrives, not when
                    // the frame is saved.
                    udpImageStor.Add(this.getTimeStampFileName());
                    udpImageStor.Add(udpBuffer); //just add image
                    udpImageNumber = imageFrameID;
                }
                else if (imageFrameID == udpImageNumber) // no check for < and > to prevent problem with frames coming out of order
                {
                    if ((long)udpRunningImageSize + (udpBuffer.Length - 16) > udpImageSize)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING, "UDP part exceeds image size of image (" + udpImageNumber.ToString() + "), ignored.");
                        return;
                    }
                    udpRunningImageSize += udpBuffer.Length - 16;
                    udpImageStor.Add(udpBuffer); //just add 16-bytes packet
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING, "UDP part to wrong image, should be (" + udpImageNumber.ToString() + ") but is (" + imageFrameID + ").");
                }
            }
        }

        /// <summary>
        /// The status thread calls this delegate with each snapshot; null turns snapshots off and
        /// leaves only log output.
        /// </summary>
        public override void setstreamingStatusCallback(statusMessage aStreamingStatusCallback)
        {
            this.streamingStatusCallback = aStreamingStatusCallback;
        }

        public override void GrabImage()
        {
            GrabImage(null);
        }

        /// <summary>
        /// Fetches one image from the camera's web server and fires it, carrying aMessage.
        /// </summary>
        public override void GrabImage(string aMessage)
        {

            //save image to disk as it is
            String jpegFile = getTimeStampFileName() + ".jpg";

            //request a http connection to camera
            myReq = (HttpWebRequest)WebRequest.Create("http://" + CameraIP + "/cgi-bin/nph-image" + "\n\n");

            //receive websever response
            myRes = (HttpWebResponse)myReq.GetResponse();

            //get the data stream
            receiveStream = myRes.GetResponseStream();

            //create a bitmap from the stream
            b = new Bitmap(receiveStream);

            // Saving through Bitmap re-encodes the image, unlike oldGrabImage, which writes the
            // received bytes as they are.
            b.Save(jpegFile, ImageFormat.Jpeg);

            cameraEventArg = new CameraDeviceEventArgs();
            cameraEventArg.EventType = CameraDeviceEventArgs.CameraEventTypes.Acquired;
            cameraEventArg.EventName = CameraDeviceEventArgs.CameraEventNames.Source;
            cameraEventArg.EventData = b;
            cameraEventArg.EventMessage = aMessage;
            FireCameraEvent(cameraEventArg);
        }

        /// <summary>
        /// Fetches the images one after another; each call blocks on its own HTTP request and fires
        /// its own event.
        /// </summary>
        public override void GrabImage(int numberOfImages)
        {
            for (int n = 0; n < numberOfImages; n++)
            {
                GrabImage();
            }
        }

        /// <summary>
        /// Reads each HTTP response one byte at a time into jpgImage until the stream ends, writes
        /// exactly those bytes to a time-stamped file, then waits sleepTime milliseconds before the
        /// next request.
        /// </summary>
        public void oldGrabImage(int numberOfImages)
        {
            for (int n = 0; n < numberOfImages; n++)
            {
                //request a http connection to camera
                myReq = (HttpWebRequest)WebRequest.Create("http://" + CameraIP + "/cgi-bin/nph-image" + "\n\n");

                //receive websever response
                myRes = (HttpWebResponse)myReq.GetResponse();

                //get the data stream
                receiveStream = myRes.GetResponseStream();

                //strip the http header and read the JPG image
                tempbuffer = new BufferedStream(receiveStream, 200000);
                tempBreader = new BinaryReader(tempbuffer);

                //reay the stream byte by byte
                long i = 0;
                long streamLength = 0;
                try
                {
                    // End of stream is detected by EndOfStreamException, whose index gives the
                    // number of bytes received.
                    for (i = 0; i < jpgImage.Length; i++)
                        jpgImage[i] = tempBreader.ReadByte();
                }
                catch (EndOfStreamException)
                {
                    streamLength = i;
                }
                tempBreader.Close();

                //save image to disk as it is
                fileStream = new FileStream(getTimeStampFileName() + ".jpg", FileMode.Create);
                for (i = 0; i < streamLength; i++) fileStream.WriteByte(jpgImage[i]);
                fileStream.Close();

                //wait for the camera to acquire another image
                System.Threading.Thread.Sleep(sleepTime);
            }
        }

        /// <summary>
        /// IsConnected follows the result of the telnet connect; setParametersFromXMLfile runs only
        /// after a successful connection.
        /// </summary>
        public override void Connect()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Connecting camera.");
            if (!telnetClient.Connect())
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera not connected.");
                this.IsConnected = false;
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Camera connected.");
                setParametersFromXMLfile();
                this.IsConnected = true;
            }
        }

        /// <summary>
        /// Streaming is stopped first so the stop command is sent while telnet is still open; the
        /// short sleeps give each step time before the next one.
        /// </summary>
        public override void Disconnect()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Disconnecting camera.");
            if (UDPStreamActive)
            {
                stopStreaming();
                System.Threading.Thread.Sleep(100);
            }
            telnetClient.Disconnect();
            System.Threading.Thread.Sleep(100);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LOG, "Camera disconnected.");
            this.IsConnected = false;
        }

        /// <summary>
        /// Base parameters are checked first. Otherwise each known camera parameter is read over
        /// telnet and its reply is parsed as a double and truncated, so a reply of "12.7" stores
        /// 12; a non-numeric reply makes Double.Parse throw. Names in the table but missing from
        /// the switch, such as the IP parameters, log an error and return null, and unknown names
        /// return null.
        /// </summary>
        public override DeviceParameter GetParameter(String aParameterName)
        {
            DeviceParameter device = base.GetBaseParameter(aParameterName);
            if (device != null)
            {
                return device;
            }
            if (parameterTabel.ContainsKey(aParameterName))
            {
                DeviceParameter tempParameter = (DeviceParameter)parameterTabel[aParameterName];
                String res;
                switch (aParameterName)
                {
                    case LUMENERA_PAR_EXPOSURE:
                        res = readCameraValue(LUMENERA_PAR_EXPOSURE);
                        tempParameter.ValueInt = (int)(Double.Parse(res));
                        break;
                    case LUMENERA_PAR_MAX_GAIN:
                        res = readCameraValue(LUMENERA_PAR_MAX_GAIN);
                        tempParameter.ValueInt = (int)(Double.Parse(res));
                        break;
                    case LUMENERA_PAR_OFFSET_X:
                        res = readCameraValue(LUMENERA_PAR_OFFSET_X);
                        tempParameter.ValueInt = (int)(Double.Parse(res));
                        break;
                    case LUMENERA_PAR_OFFSET_Y:
                        res = readCameraValue(LUMENERA_PAR_OFFSET_Y);
                        tempParameter.ValueInt = (int)(Double.Parse(res));
                        break;
                    case LUMENERA_PAR_OFFSET_WIDTH:
                        res = readCameraValue(LUMENERA_PAR_OFFSET_WIDTH);
                        tempParameter.ValueInt = (int)(Double.Parse(res));
                        break;
                    case LUMENERA_PAR_OFFSET_HEIGHT:
                        res = readCameraValue(LUMENERA_PAR_OFFSET_HEIGHT);
                        tempParameter.ValueInt = (int)(Double.Parse(res));
                        break;
                    default:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Not a valid parameter for this device: " + aParameterName);
                        return null;
                }
                return tempParameter;
            }
            return null;
        }

        /// <summary>
        /// Only parameters marked Manual can be set, and the base class handles them first.
        /// Exposure is sent as "luether exposure N"; the others as "luether set name=N", so x = 50
        /// sends "luether set x=50". True is returned once the command is sent, whatever the camera
        /// replies.
        /// </summary>
        public override bool SetParameter(DeviceParameter aParameter)
        {
            if (aParameter.Manual)
            {
                if (SetBaseParameter(aParameter))
                {
                    return true;
                }
                else
                {
                    String command;
                    switch (aParameter.ParameterName)
                    {
                        case LUMENERA_PAR_EXPOSURE:
                            command = makeCommandSetString("exposure " + aParameter.ValueInt);
                            sendTelnetCommand(command);
                            break;
                        case LUMENERA_PAR_MAX_GAIN:
                            command = makeCommandSetString("set maximum_gain=" + aParameter.ValueInt);
                            sendTelnetCommand(command);
                            break;
                        case LUMENERA_PAR_OFFSET_X:
                            command = makeCommandSetString("set x=" + aParameter.ValueInt);
                            sendTelnetCommand(command);
                            break;
                        case LUMENERA_PAR_OFFSET_Y:
                            command = makeCommandSetString("set y=" + aParameter.ValueInt);
                            sendTelnetCommand(command);
                            break;
                        case LUMENERA_PAR_OFFSET_WIDTH:
                            command = makeCommandSetString("set width=" + aParameter.ValueInt);
                            sendTelnetCommand(command);
                            break;
                        case LUMENERA_PAR_OFFSET_HEIGHT:
                            command = makeCommandSetString("set height=" + aParameter.ValueInt);
                            sendTelnetCommand(command);
                            break;
                        default:
                            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Not a valid parameter for this device: " + aParameter.ParameterName);
                            return false;
                    }
                    return true;
                }
            }
            // Reached for non-manual parameters such as the two IP entries.
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING, "Parameter can not be set manually: " + aParameter.ParameterName);
            return false;
        }

        private String getStatusInfo()
        {
            HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create("http://" + CameraIP + "/cgi-bin/get_settings");
            HttpWebResponse myRes = (HttpWebResponse)myReq.GetResponse();
            return myRes.ToString();
        }

        /// <summary>
        /// Returns the raw telnet reply to "luether get &lt;name&gt;" with no parsing; GetParameter
        /// does the conversion.
        /// </summary>
        private string readCameraValue(String parameterName)
        {

            String res = "";
            String command = makeCommandGetString(parameterName);
            String temp = sendTelnetCommand(command);
            res = temp;
            return res;
        }

        private String sendTelnetCommand(String command)
        {
            String strSnd = "";
            strSnd = telnetClient.SendCommand(command);
            return strSnd;
        }

        /// <summary>
        /// Builds "luether get " plus the key; the suffix is empty, so nothing is added after it.
        /// </summary>
        private String makeCommandGetString(String command)
        {
            String luString = "luether get ";
            String endLuString = "";
            String tempString = luString + command + endLuString;
            return tempString;
        }

        /// <summary>
        /// Builds "luether " plus the given command text; callers supply "set ..." or "exposure
        /// ..." themselves.
        /// </summary>
        private String makeCommandSetString(String command)
        {
            String luString = "luether ";
            String endLuString = "";
            String tempString = luString + command + endLuString;
            return tempString;
        }

        /// <summary>
        /// Registers the camera's parameters with units and ranges; exposure is the only one marked
        /// Auto. The two IP entries are not manual, so SetParameter refuses them, and they hold the
        /// addresses resolved in the constructor.
        /// </summary>
        private void buildParameters()
        {
            DeviceParameter param = new DeviceParameter(LUMENERA_PAR_EXPOSURE);
            param.Units = "ms";
            param.Present = true;
            param.IsNumericParameter = true;
            param.ValueInt = 0;
            param.Max = 2000;
            param.Min = 0;
            param.Manual = true;
            param.Auto = true;
            param.StatusAutoManual = false;
            addParameter(param);

            param = new DeviceParameter(LUMENERA_PAR_MAX_GAIN);
            param.Units = null;
            param.Present = true;
            param.IsNumericParameter = true;
            param.ValueInt = 0;
            param.Max = 100;
            param.Min = 0;
            param.Manual = true;
            param.Auto = false;
            param.StatusAutoManual = false;
            addParameter(param);

            param = new DeviceParameter(LUMENERA_PAR_OFFSET_X);
            param.Units = "pixel";
            param.Present = true;
            param.IsNumericParameter = true;
            param.ValueInt = 0;
            param.Max = 10000;
            param.Min = 0;
            param.Manual = true;
            param.Auto = false;
            param.StatusAutoManual = false;
            addParameter(param);

            param = new DeviceParameter(LUMENERA_PAR_OFFSET_Y);
            param.Units = "pixel";
            param.Present = true;
            param.IsNumericParameter = true;
            param.ValueInt = 0;
            param.Max = 10000;
            param.Min = 0;
            param.Manual = true;
            param.Auto = false;
            param.StatusAutoManual = false;
            addParameter(param);

            param = new DeviceParameter(LUMENERA_PAR_OFFSET_WIDTH);
            param.Units = "pixel";
            param.Present = true;
            param.IsNumericParameter = true;
            param.ValueInt = 0;
            param.Max = 100000;
            param.Min = 0;
            param.Manual = true;
            param.Auto = false;
            param.StatusAutoManual = false;
            addParameter(param);

            param = new DeviceParameter(LUMENERA_PAR_OFFSET_HEIGHT);
            param.Units = "pixel";
            param.Present = true;
            param.IsNumericParameter = true;
            param.ValueInt = 0;
            param.Max = 100000;
            param.Min = 0;
            param.Manual = true;
            param.Auto = false;
            param.StatusAutoManual = false;
            addParameter(param);

            param = new DeviceParameter(LUMENERA_PAR_CLIENT_IP);
            param.Units = null;
            param.Present = true;
            param.Manual = false;
            param.IsIp = true;
            param.ValueIp = LocalIFIP;
            addParameter(param);

            param = new DeviceParameter(LUMENERA_PAR_CAMERA_IP);
            param.Units = null;
            param.Present = true;
            param.Manual = false;
            param.IsIp = true;
            param.ValueIp = CameraIP;
            addParameter(param);
        }

        /// <summary>
        /// Blocks until newImageEvent is signaled; since it auto-resets, each call takes one
        /// signal, so back-to-back calls wait for successive decoded frames. Stopping the saver
        /// also releases a waiting caller, which then gets the last bitmap or null.
        /// </summary>
        public Bitmap getCurrentBitmap()
        {
            newImageEvent.WaitOne();
            return currentBitmap;
        }

        /// <summary>
        /// Reads four bytes as a big-endian unsigned value: 00 00 01 2C gives 300. Throws if fewer
        /// than four bytes follow startIndex.
        /// </summary>
        public static uint byteArrayToInt32(byte[] sourceBytes, long startIndex)
        {
            uint intVal = sourceBytes[startIndex];
            intVal = intVal << 8;
            intVal = intVal + sourceBytes[startIndex + 1];
            intVal = intVal << 8;
            intVal = intVal + sourceBytes[startIndex + 2];
            intVal = intVal << 8;
            intVal = intVal + sourceBytes[startIndex + 3];
            return intVal;
        }

        /// <summary>
        /// Deep copy of a bitmap: null in gives null out. The source is locked while the clone is
        /// made, its pixel bytes are copied over the clone's, palettes of indexed formats are
        /// copied, and EXIF property items are copied when keepExif is true.
        /// </summary>
        public static Bitmap Clone(Bitmap src, bool keepExif)
        {
            if (src == null)
            {
                return null;
            }
            Bitmap result;
            lock (src)
            {
                int width = src.Width;
                int height = src.Height;
                // Both bitmaps are locked with the source pixel format, and height times stride
                // bytes are copied raw. This assumes both bitmaps share the same layout, which
                // holds because copy is a clone of src.
                BitmapData srcData = src.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, src.PixelFormat);
                Bitmap copy = (Bitmap)src.Clone();
                BitmapData copyData = copy.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, copy.PixelFormat);
                // Copies the whole locked area in one block, height times stride bytes, including
                // any row padding.
                Win32.memcpy(copyData.Scan0, srcData.Scan0, height * srcData.Stride);
                copy.UnlockBits(copyData);
                src.UnlockBits(srcData);
                if (((src.PixelFormat == PixelFormat.Format1bppIndexed) || (src.PixelFormat == PixelFormat.Format4bppIndexed)) || ((src.PixelFormat == PixelFormat.Format8bppIndexed) || (src.PixelFormat == PixelFormat.Indexed)))
                {
                    ColorPalette srcPalette = src.Palette;
                    ColorPalette copyPalette = copy.Palette;
                    int length = srcPalette.Entries.Length;
                    int index = 0;
                    while (index < length)
                    {
                        copyPalette.Entries[index] = srcPalette.Entries[index];
                        index++;
                    }
                    // Palette returns a copy, so the edited palette only takes effect when it is
                    // assigned back.
                    copy.Palette = copyPalette;
                }
                if (keepExif)
                {
                    // Each property item from the source is set on the copy with the same ID and
                    // value.
                    foreach (PropertyItem item in src.PropertyItems)
                    {
                        copy.SetPropertyItem(item);
                    }
                }
                result = copy;
            }
            return result;
        }
    }
}
