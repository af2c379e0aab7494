/*
 * Watches a serial port for ultrasonic trigger bytes on a background thread and reports them as
 * events. The constructor builds the port from defaults or saved XML settings and creates the
 * thread, but does not start it. StartMeassureing opens the port and starts the thread. Every
 * sleepTime milliseconds, the thread drains all waiting bytes. If any of them is 'T', it raises
 * SensorEvent and, when a parent is set, an application event. StopMeassureing clears the shared
 * active flag, joins the thread, and then closes the port.
 */
using System.Threading;

namespace ElbeRen.IO
{
    public class UltraSonicSwitch
    {
        private bool active = true;
        private string port = "COM1";
        private int sleepTime = 50;
        private int detection;
        private bool triggered;
        private NorrotraSerialPort serialPort;
        private ApplicationControllerEventArgs applicationControllerEventArgs;
        private Interfaces.IApplicationController parentApplication;


        public UltraSonicSwitch()
        {
            init();
        }

        private void init()
        {
            setupSerialPort();
            setupMeassuringThread();
        }

        private void setupSerialPort()
        {
            serialPort = new NorrotraSerialPort(port , 4800, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            // The object returned here replaces the default COM1 4800 8N1 port built above.
            serialPort = (NorrotraSerialPort)NorrotraSerializer.LoadFromXmlIfExists("serialPortForUltraSonicSwitch", serialPort);

        }
        #region  Sensor event

        public void FireSensorEvent(SensorEventArgs e)
        {
            // With no subscribers, the event is null, and nothing is raised.
            if (SensorEvent != null) { SensorEvent(this, e); }
        }

        public void ClearSensorEventHandler()
        {
            // Drops every subscriber at once.
            this.SensorEvent = null;
        }

        public event SensorEventHandler SensorEvent;

        public void registerForSensorEvent(SensorEventHandler eventFct)
        {
            this.SensorEvent += new SensorEventHandler(eventFct);
        }

        public void unRegisterForSensorEvent(SensorEventHandler eventFct)
        {
            this.SensorEvent -= new SensorEventHandler(eventFct);
        }
        public Interfaces.IApplicationController ParentApplication
        {
            // Write-only. While it is null, the worker raises only SensorEvent.
            set { parentApplication = value; }
        }

        #endregion

        #region Meassuring thread
        ManualResetEvent takeMeassurementEvent;

        ThreadStart meassuringThreadEntryPoint;
        Thread meassuringThread;

        private void setupMeassuringThread()
        {
            meassuringThreadEntryPoint = new ThreadStart(WorkerThread);
            meassuringThread = new Thread(meassuringThreadEntryPoint);
            meassuringThread.Name = "Ultrasonic Switch";


        }

        private void startMeassuringThread()
        {
            // A finished Thread cannot be started again, so a stopped one is replaced with a new
            // one. A live thread is left alone, so repeated start calls do nothing.
            if (!meassuringThread.IsAlive)
            {
                if (meassuringThread.ThreadState == ThreadState.Stopped)
                {
                    setupMeassuringThread();
                }

                // Stop sets active to false. Without this reset, the new thread would leave its
                // loop at once.
                active = true;
                meassuringThread.Start();
            }
        }

        private void stopMeassuringThread()
        {
            if (meassuringThread.IsAlive)
            {
                // The worker checks the flag only between polls, so Join can wait up to one sleep
                // plus a drain.
                active = false;
                meassuringThread.Join();
            }
        }

        public void WorkerThread()
        {
            byte[] theBuffer = new byte[1024];
            int bufferSize = 0;
            while (active)
            {
                if (active)
                {
                    Thread.Sleep(sleepTime);
                    int b = 0;
                    bufferSize = 0;
                    triggered = false;
                    // Keeps reading while bytes remain, so data that arrives during the drain
                    // counts toward the same poll.
                    while ((b = serialPort.BytesToRead )> 0)
                    {
                        bufferSize = b;
                        // Caps each read at the buffer length. For example, 1500 waiting bytes are
                        // asked for as 1024, and the next pass reads what is left.
                        if (bufferSize > 1024)
                        {
                            bufferSize = 1024;
                        }
                        serialPort.Read(theBuffer, 0, bufferSize);
                        for (int i = 0; i < bufferSize; i++)
                        {
                            if (theBuffer[i] == 'T') { triggered = true; }
                        }
                    }
                    // bufferSize holds the last chunk's size, so it is zero only when nothing
                    // arrived during this poll.
                    if (bufferSize > 0)
                    {
                        // Every byte of every chunk is checked; any 'T' in the drained data
                        // raises the event once.
                        if (triggered)
                        {
                            SensorEventArgs sensorEventArgs = new SensorEventArgs();
                            sensorEventArgs.EventMessage = "meassurement taken";
                            FireSensorEvent(sensorEventArgs);
                            if (parentApplication != null)
                            {
                                applicationControllerEventArgs = new ApplicationControllerEventArgs();
                                applicationControllerEventArgs.EventName = "Trigger received";
                                applicationControllerEventArgs.EventType = "Information";
                                parentApplication.FireApplicationEvent(applicationControllerEventArgs);
                            }
                            detection = 0;
                        }
                    }
                }

            }
        }
        #endregion
        #region interface

        public void StartMeassureing()
        {
            // The port is opened before the thread starts, so the first poll reads an open port.
            serialPort.OpenPort();
            startMeassuringThread();
        }
        public void StopMeassureing()
        {
            stopMeassuringThread();
            // The port is closed only after Join returns, so the worker has stopped reading it.
            serialPort.ClosePort();
        }
        #endregion 

    }
}
