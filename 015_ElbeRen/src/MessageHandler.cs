/*
 * One instance, created on first use of Instance, collects every message, whether it comes from
 * callers, Trace output or unhandled exceptions. RaiseMessage goes to SendMessage, which stamps
 * the message, writes it to a buffered file logger (opening the logger when needed) and passes it
 * to subscribers of MessageEvents; RaiseMessage then updates the warning, error, exception and
 * console counters. Building the instance runs Init, which reads the settings, hooks the WinForms
 * and AppDomain exception events, opens the log and sends Console output to a TextBoxStreamWriter.
 * Close undoes those steps, and ForceClose also drops the instance so that the next access builds
 * a fresh one.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using NSpring.Logging;


namespace ElbeRen
{
    /// <summary>
    /// This class is a singleton aned also a TraceListener.
    /// It also logs to file
    /// </summary>
    public sealed class MessageHandler : TraceListener
    {
        #region Heading constant strings
        /// <summary>
        /// Used for timestamps in message lines; fff adds milliseconds.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyy.MM.dd HH:mm:ss:fff";
        public const string DATE_TIME_FORMAT_SHORT = "yyyy.MM.dd HH:mm:ss";
        /// <summary>
        /// The file formats avoid colons and spaces so that they can go into file names; OpenLogger
        /// uses the MEDIUM one.
        /// </summary>
        public const string DATE_TIME_FILE_FORMAT = "yyyy_MM_dd_HH_mm_ss_fff";
        public const string DATE_TIME_FILE_FORMAT_MEDIUM = "yyyy_MM_dd_HH_mm_ss";
        public const string DATE_TIME_FILE_FORMAT_SHORT = "yyyyMMddHHmmss";

        /// <summary>
        /// Printed before and after each unhandled-exception dump so that the dump stands out in
        /// the log.
        /// </summary>
        public const string MESSAGE_STRING_SEPARATOR = "************************************";
        #endregion

        #region Class variables
        /// <summary>
        /// Created lazily by Instance and set back to null by ForceClose.
        /// </summary>
        private static MessageHandler instance = null;

        /// <summary>
        /// Null while file logging is off, after CloseLogger, or when OpenLogger failed.
        /// </summary>
        private Logger logger;

        /// <summary>
        /// While true, OpenLogger replaces logFilePath with a new timestamped file in the log
        /// directory.
        /// </summary>
        public readonly static bool EnableSessionLog = true;

        private const string logSubPath = "logs";
        private static string logDirectory = "";
        #endregion

        #region Member variables
        /// <summary>
        /// Overwritten by Init from the settings or a fallback, then by OpenLogger.
        /// </summary>
        private string logFilePath = @"C:\";
        private bool logMessagesToFile = true;
        #endregion


        #region Counters
        /// <summary>
        /// While set, Init returns at once, so an instance built in that window gets no hooks,
        /// logger or console redirect.
        /// </summary>
        private static Boolean forceClose = false;
        /// <summary>
        /// Reset in Init and raised by RaiseMessage according to the low bits of the type;
        /// ExceptionOccured also adds one directly.
        /// </summary>
        public long MessageTypeCountException = 0;
        public long MessageTypeCountError = 0;
        public long MessageTypeCountWarning = 0;
        public long MessageTypeCountRedirectedFromConsol = 0;

        #endregion

        #region Actual messages and log file handling

        #region Event definitions

        /// <summary>
        /// Guards the add and remove accessors; raising the event copies the delegate instead of
        /// taking the lock.
        /// </summary>
        private readonly object eventLock = new object();

        private MessageEventHandler messageEvents;
        
        public event MessageEventHandler MessageEvents
        {
            add 
            {
                lock (eventLock)
                {

                    // Removing before adding keeps one subscription per handler, even when the
                    // same handler subscribes twice. The handler is already attached when the Info
                    // message is raised, so it receives the log path at once.
                    messageEvents -= value;
                    messageEvents += value;
                    this.RaiseMessage(MessageEventTypes.Info, "Logging to :" + this.logFilePath);
                }
            }
            remove 
            {
                lock (eventLock)
                {
                    messageEvents -= value;
                }
            }
        }

        private void InvokeMessageEvent(MessageEventsArgs  eventArgs)
        {
            // Copying to a local means that a removal on another thread cannot null the field
            // between the check and the call.
            MessageEventHandler myEvent = messageEvents;
            if (myEvent != null)
            {
                myEvent(this, eventArgs);
            }                    
        }
         #endregion
    
        /// <summary>
        /// The local values are single bits, but RaiseMessage counts only exact single values, plus the one
        /// combined Unknown|Debug case.
        /// </summary>
        [Flags]
        public enum MessageEventTypes : int
        {
            // Local types
            Unknown = 1 << 0,
            Debug = 1 << 1,
            Event = 1 << 2,
            Info = 1 << 3,
            UserInfo = 1 << 4,
            TraceListenerWrite = 1 << 5,
            TraceListenerWriteLine = 1 << 6,

            /// <summary>
            /// Warning, Error, Exception and RedirectedFromConsol are the only local types that
            /// RaiseMessage counts.
            /// </summary>
            Warning = 1 << 7,
            Error = 1 << 8,
            Exception = 1 << 9,
            RedirectedFromConsol = 1 << 10,

            // Names the other parts use. Each is counted as the local type in its low bits and
            // keeps its own name in the log.
            ERROR = Error | 1 << 11,
            /// <summary>
            /// The shift binds tighter than |, so each value is the local bit plus an index from
            /// bit 11 up. _ERROR is 256 | 4096 = 4352, and masking with 2047 leaves 256, which is
            /// Error. No two indices are equal, so each name keeps a value of its own.
            /// </summary>
            _ERROR = Error | 2 << 11,
            error = Error | 3 << 11,
            ErrorDetailed = Error | 4 << 11,
            ErrorMessage = Error | 5 << 11,
            MessageError = Error | 6 << 11,
            ConsoleError = Error | 7 << 11,
            xConsoleError = Error | 8 << 11,
            _CRITICAL = Error | 9 << 11,
            Fatal = Error | 10 << 11,
            WARNING = Warning | 11 << 11,
            WARNING_MESSAGE = Warning | 12 << 11,
            WarningMessage = Warning | 13 << 11,
            MessageWarning = Warning | 14 << 11,
            LogWarning = Warning | 15 << 11,
            SevereWarning = Warning | 16 << 11,
            SeriousWarning = Warning | 17 << 11,
            EXCEPTION = Exception | 18 << 11,
            DEBUG = Debug | 19 << 11,
            _DEBUG = Debug | 20 << 11,
            MessageDebug = Debug | 21 << 11,
            AllDebugMessages = Debug | 22 << 11,
            LowLevel = Debug | 23 << 11,
            Trace1 = Debug | 24 << 11,
            Verbose = Debug | 25 << 11,
            EVERYTHING = Debug | 26 << 11,
            All = Debug | 27 << 11,
            EVENT = Event | 28 << 11,
            MessageEvent = Event | 29 << 11,
            DEVICE = Event | 30 << 11,
            INFO = Info | 31 << 11,
            Information = Info | 32 << 11,
            _NOTICE = Info | 33 << 11,
            NOTICE = Info | 34 << 11,
            Note = Info | 35 << 11,
            NotCritical = Info | 36 << 11,
            Normal = Info | 37 << 11,
            Interesting = Info | 38 << 11,
            ImportantMessage = Info | 39 << 11,
            Status = Info | 40 << 11,
            STATUS = Info | 41 << 11,
            StatusMessage = Info | 42 << 11,
            MainWindowUpdate = Info | 43 << 11,
            TimeInfo = Info | 44 << 11,
            LOG = Info | 45 << 11,
            LogMessage = Info | 46 << 11,
            LogNetMessage = Info | 47 << 11,
            MESSAGE = Info | 48 << 11,
            message = Info | 49 << 11,
            Message1 = Info | 50 << 11,
            MessageData = Info | 51 << 11,
            ConsoleInfo = Info | 52 << 11,
            CONFIG = Info | 53 << 11,
            SETTING = Info | 54 << 11,
            SETTINGS_LOADED = Info | 55 << 11
        }
        #endregion

        #region Exception handling
        /// <summary>
        /// Set by SetUpExceptionCatcher. Init reports it, and RemoveExceptionCatcher unhooks only
        /// when it is true.
        /// </summary>
        private static bool isAppExceptionHandling = false;
        #endregion
        #region  Console redirection fields
        /// <summary>
        /// Installed as Console output in Init; ResetConsolOutput replaces it in Close.
        /// </summary>
        private TextBoxStreamWriter consolWriter;
        #endregion

        #region Construction
        /// <summary>
        /// Private, so only the Instance getter creates an object.
        /// </summary>
        private MessageHandler()
        {           
            Init();
        }

        /// <summary>
        /// Init messageHandler....reset all counters, setup Excepion catching, open logfile, redirect console,
        /// </summary>
        private void Init()
        {
            if (forceClose)
            {
                return;
            }
            // hasBeenClosed is static and shared with Close, which sets it. Each new instance
            // starts its counters at zero.
            hasBeenClosed = false;
            MessageTypeCountException = 0; 
            MessageTypeCountError = 0; 
            MessageTypeCountWarning = 0; 
            MessageTypeCountRedirectedFromConsol = 0;

             
            // Hooked first because SetUnhandledExceptionMode throws once the application has
            // created a window; in that case the flag stays false and the messages below report
            // it.
            SetUpExceptionCatcher();


            try
            {
                // Any failure, including a missing setting or a failed cast, falls back to logging
                // into imbada.log in the current directory, with file logging on.
                logMessagesToFile = (bool)Settings.GetSettings().GetSettingNoLogMessage(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_LOG_MESSAGES_TO_FILE);
                logFilePath = (string)Settings.GetSettings().GetSettingNoLogMessage(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_LOG_FILE_PATH);
            }
            catch(FileNotFoundException)
            {
                logMessagesToFile = true;
                logFilePath = Path.GetFullPath(@"./imbada.log");
            }
            catch(Exception)
            {
                logMessagesToFile = true;
                logFilePath = Path.GetFullPath(@"./imbada.log");
            }

            // The path read above is replaced inside OpenLogger by the timestamped session file.
            if (logMessagesToFile)
            {
                OpenLogger();
            }

            if (isAppExceptionHandling)
            {
              RaiseMessage(MessageEventTypes.Info, "Added exception handler to: " + Application.ProductName);
            }
            else
            {
                // Raised as Exception, so a failed hookup starts this instance's exception count
                // at 2.
                RaiseMessage(MessageEventTypes.Exception, "When Added exception handler to: " + Application.ProductName);
                RaiseMessage(MessageEventTypes.Exception, "This has to be done before the Application.Run() command.");
            }

            // From here on, Console writes anywhere in the process go to this writer until
            // ResetConsolOutput.
            consolWriter = new TextBoxStreamWriter();
            Console.SetOut(consolWriter);
            RaiseMessage(MessageEventTypes.Info, "Added Console redirect to the messageHandler.");
            
            RaiseMessage(MessageEventTypes.Info, "Finished setting up message handler for: " + Application.ProductName);
        }
        #endregion

        #region Exception handler
        /// <summary>
        /// CatchException mode sends UI-thread exceptions to ThreadException; exceptions on other
        /// threads reach the AppDomain handler.
        /// </summary>
        private static void SetUpExceptionCatcher()
        {
            try
            {
                // Add exception catcher to the current app domain...called first
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ApplicationThreadException);
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

                // Add exception catcher to the current app domain...called second
                AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(CurrentDomainUnhandledException);

                isAppExceptionHandling = true;
            }
            catch (Exception)
            {
                isAppExceptionHandling = false;
            }
        }

        /// <summary>
        /// Unhooking with new delegate objects works because delegates to the same static method
        /// compare equal.
        /// </summary>
        private static void RemoveExceptionCatcher()
        {
            try
            {
                if (isAppExceptionHandling)
                {
                    Application.ThreadException -= new System.Threading.ThreadExceptionEventHandler(ApplicationThreadException);
                    AppDomain.CurrentDomain.UnhandledException -= new System.UnhandledExceptionEventHandler(CurrentDomainUnhandledException);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Brackets the dump with separators. ExceptionOccured adds the details, and the flush
        /// pushes the buffered lines to disk. One call adds 8 to the exception count: 3 raises
        /// here, 4 from ExceptionOccured and the closing separator.
        /// </summary>
        static void ApplicationThreadException(object sender, System.Threading.ThreadExceptionEventArgs e) 
        {
            
            
            Instance.RaiseMessage(MessageEventTypes.Exception, MESSAGE_STRING_SEPARATOR);
            Instance.RaiseMessage(MessageEventTypes.Exception, "ApplicationThreadException.");
            Instance.RaiseMessage(MessageEventTypes.Exception,  e.ToString());
            
            Instance.ExceptionOccured("The Exception: ", e.Exception);
            Instance.RaiseMessage(MessageEventTypes.Exception, MESSAGE_STRING_SEPARATOR);
            Instance.FlushLogger();

        }


        /// <summary>
        /// ExceptionObject is not always an Exception, so both cases are printed. The final flush
        /// writes the buffered lines before the process may end.
        /// </summary>
        static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
                    

            Instance.RaiseMessage(MessageEventTypes.Exception, MESSAGE_STRING_SEPARATOR);
            Instance.RaiseMessage(MessageEventTypes.Exception, "CurrentDomain_UnhandledException.");
            String senderStr = sender.ToString();

            Instance.RaiseMessage(MessageEventTypes.Exception, "Sender: " + senderStr);
            Instance.RaiseMessage(MessageEventTypes.Exception, e.ToString());
            if (e.ExceptionObject != null)
            {
                if (e.ExceptionObject is Exception)
                {
                    Exception exception = ((Exception)e.ExceptionObject);
                    Instance.RaiseMessage(MessageEventTypes.Exception, "ExceptionObject: " + exception);
                    
                }
                else
                {
 
                    Instance.RaiseMessage(MessageEventTypes.Exception, "ExceptionObject: " + e.ExceptionObject);
                }
                              
            }
            
            Instance.RaiseMessage(MessageEventTypes.Exception, MESSAGE_STRING_SEPARATOR);
            Instance.FlushLogger();
        }
        #endregion

        #region Properties and accessors

        /// <summary>
        /// The first access runs Init. During construction Init calls RaiseMessage on this object,
        /// not on Instance, so the getter is not entered again.
        /// </summary>
        public static MessageHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MessageHandler();
                }
                return instance;
            }
        }

        /// <summary>
        /// The goodbye message is raised while the logger is still open, so it reaches the file
        /// before CloseLogger. Setting true only sets the flag; the next SendMessage opens the
        /// logger.
        /// </summary>
        public bool LogMessagesToFile
        {
            get
            {
                return logMessagesToFile;
            }
            set
            {
                if (!value)
                {
                    Instance.RaiseMessage(MessageEventTypes.Info, "Disabling logging to file. Goodbye.");
                }
                logMessagesToFile = value;
                if (!logMessagesToFile)
                {
                    CloseLogger();
                }
            }
        }

        public static string GetNiceDateTimeString(DateTime aDateTime)
        {
            return (aDateTime.ToString(DATE_TIME_FORMAT));
        }

        /// <summary>
        /// Longer text is cut to maxLength characters plus "...", so ("abcdef", 4) gives "abcd...",
        /// which is 7 characters long.
        /// </summary>
        public static string ShortenMessgae(string aMessage, int maxLength)
        {
            if (aMessage.Length > maxLength)
            {
                return (aMessage.Substring(0, maxLength) + "...");
            }
            else
            {                
                return aMessage;
            }
        }

        public string LogFilePath
        {
            get
            {
                return logFilePath;
            }
        }

        #endregion

        #region Session log file
        /// <summary>
        /// Get the session log directory, and create it, if not already present.
        /// <exception  cref="Exception">Unknown</exception>
        /// </summary>
        /// <returns>the string with the full path</returns>
        public static string GetAndCreateLogDirectory()
        {
            // The fallback path in case an exception is raised
                        
            string configLogPath = String.Format(@"{0}\Meldatro\LogFiles", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

                
            // On any failure the ApplicationData fallback stays. Afterwards %NAME% tokens in the
            // path are expanded, and the directory is created with any missing parent directories.
            try
            {
                configLogPath = (string)Settings.GetSettings().GetSettingNoLogMessage(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_LOG_FILE_PATH);
            }
            catch
            {
                // Ordinary exceptions could occur here. Remember that we are about to open
                // the log file and the default fallback value must be used.
            }
            // Use environment variables for the path
            configLogPath = System.Environment.ExpandEnvironmentVariables(configLogPath);


            if(! Directory.Exists(configLogPath))
            {
                Directory.CreateDirectory(configLogPath); 
            }
            return configLogPath;                
        
        }

        /// <summary>
        /// Open the logger for session log file, if needed
        /// </summary>
        private void OpenLogger()
        {
            // Each open creates a new name, imbada_ followed by the MEDIUM timestamp and .log, so
            // two opens in the same second share a file name. Buffering is on, which is why
            // exception paths call FlushLogger.
            try
            {
                // Extended logging functionality controlled my static readonly fild EnableSessionLog
                if (EnableSessionLog)
                {
                    logDirectory = GetAndCreateLogDirectory();
                    string fileName;
                    fileName = "imbada_" + DateTime.Now.ToString(MessageHandler.DATE_TIME_FILE_FORMAT_MEDIUM) + ".log";
                    logFilePath = Path.Combine(logDirectory, fileName);
                }

                logger = Logger.CreateFileLogger(logFilePath, "{msg}");
                logger.EventFormatter.Suffix = "";
                logger.IsBufferingEnabled = true;
                logger.BufferSize = 1000;
                logger.Open();

            }
            catch(Exception exception)
            {
                // The message box blocks the calling thread until it is dismissed. Turning file
                // logging off stops SendMessage from trying again and showing the box on every
                // message.
                System.Windows.Forms.MessageBox.Show("Error creating log file: " + exception + " disabling logging to file.", "Exception in OpenLogger()");
                logMessagesToFile = false;
                logger = null;
            }

            // Don't log the session file path as it will only show for the internal settings

        }



        /// <summary>
        /// Close logger fro session log file, if needed.
        /// </summary>
        private void CloseLogger()
        {
            // Setting logger to null lets SendMessage reopen a new session file while file logging
            // is still on.
            if (this.logger != null)
            {
                this.logger.Close();
                this.logger = null;
            }
        }
        #endregion
           
        #region Closing
        private static bool hasBeenClosed = false;

        public override void Close()
        {

            // The summary is logged before CloseLogger so that it reaches the file; the console
            // and the hooks are restored only after that.
            this.RaiseMessage(MessageEventTypes.Debug, "Closing MessageHandler");
            this.RaiseMessage(MessageEventTypes.Debug, "Exceptions: " + MessageTypeCountException + ", Errors: " + MessageTypeCountError + ", Warnings: " + this.MessageTypeCountWarning + ", RedirectedFromConsol: " + MessageTypeCountRedirectedFromConsol);

            ResetConsolOutput();
            RemoveExceptionCatcher();
            CloseLogger();
           
            base.Close();
            hasBeenClosed = true;           
        }

        public static void ResetConsolOutput()
        {
            // AutoFlush makes console text appear at once instead of waiting in the writer's
            // buffer.
            StreamWriter standardOutput = new StreamWriter(Console.OpenStandardOutput());
            standardOutput.AutoFlush = true;
            Console.SetOut(standardOutput);
         }

        public void ForceClose()
        {
            // The flag is cleared again after instance is set to null, so the next Instance access
            // builds and initialises a new handler with a new log file.
            forceClose = true;
            Close();
            instance = null;
            forceClose = false;      
        }
        #endregion


        /// <summary>
        /// Invoke a message, that it is safe to call from worker threads
        /// </summary>
        /// <param name="aMessageType"></param>
        /// <param name="message"></param>
        public void InvokeMessage(MessageEventTypes aMessageType, string message)
        {
            // One new thread per message, so the call returns at once. Handlers run on that
            // thread, and two messages sent this way may arrive in either order.
            Thread messageThread = new Thread(delegate() { this.RaiseMessage(aMessageType, message); });
            messageThread.Start();            
        }

        public void RaiseMessage(MessageEventTypes aMessageEventType, string message)
        {
            
            // The message is sent first; counting comes after and is based only on the masked
            // type.
            SendMessage(aMessageEventType, message);
            // The other parts' names carry the local type in the low 11 bits.
            switch (aMessageEventType & (MessageEventTypes)((1 << 11) - 1))
            {

                // Masking with 2047 keeps the local bits: WARNING = 128 | 22528 masks to 128 and
                // is counted as a Warning. Combinations that are not listed, such as Warning|Error
                // = 384, match no case and are not counted.
                case MessageEventTypes.Unknown:
                case MessageEventTypes.Debug:
                case MessageEventTypes.Unknown | MessageEventTypes.Debug:
                case MessageEventTypes.Event:
                case MessageEventTypes.Info:
                case MessageEventTypes.UserInfo:
                case MessageEventTypes.TraceListenerWrite:
                case MessageEventTypes.TraceListenerWriteLine:
                    break;
                case MessageEventTypes.Warning:
                    MessageTypeCountWarning++;
                    break;
                case MessageEventTypes.Error:
                    MessageTypeCountError++;
                    break;
                case MessageEventTypes.Exception:
                    MessageTypeCountException++;
                    break;
                case MessageEventTypes.RedirectedFromConsol:
                    MessageTypeCountRedirectedFromConsol++;
                    break;
                    
            }

           
        }

        private void SendMessage(MessageEventTypes aMessageEventType, string aMessage)
        {
            // The time is taken here, so a message sent through InvokeMessage is stamped when its
            // thread runs.
            DateTime currentDateTime = DateTime.Now;
            MessageEventsArgs eventArgs = new MessageEventsArgs();

            eventArgs.TheMessage = aMessage;
            eventArgs.TheMessageEventType = aMessageEventType;
            eventArgs.TheMessageTime = currentDateTime;
            String formattedMessage =  eventArgs.ToString();


 

            if (this.logMessagesToFile)
            {
                // Every line is logged at Level.Info; the type is part of the formatted text. A
                // missing or closed logger is reopened on demand.
                if (logger != null && logger.IsOpen)
                {
                    logger.Log(Level.Info, formattedMessage);

                }
                else
                {
                    OpenLogger();
                    if (logger != null)
                    {
                        logger.Log(Level.Info, formattedMessage);
                    }

                }
            }
                       
            // Subscribers are called on the caller's thread, even when file logging is off.
            InvokeMessageEvent(eventArgs);
            
        }

        #region Central exception handling 
        /// <summary>
        /// Handle exceptions in one place.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="anException"></param>
        public void ExceptionOccured(String message, Exception anException)
        {
            // A null InnerException concatenates as an empty string. The three raises plus the
            // direct increment add 4 to the exception count.
            RaiseMessage(MessageEventTypes.Exception, "[1] " + message);
            RaiseMessage(MessageEventTypes.Exception, "[2] " + anException);
            RaiseMessage(MessageEventTypes.Exception, "[3] InnerException: " + anException.InnerException);
            FlushLogger();
            MessageTypeCountException++;
   
        }
        #endregion

        #region Central modifying point
        /// <summary>
        /// General utility method in order to utilize the logger in an appropiate way.
        /// </summary>
        public void FlushLogger() 
        {
            // Flushes only when file logging is on and the logger is open.
            if (logMessagesToFile)
            {
                if (logger != null && logger.IsOpen)
                {
                    logger.Flush();

                }
            }
        }

        #endregion

        #region Utility functions
        /// <summary>
        /// Create an entry string used by this message handler.
        /// </summary>
        /// <param name="aDateTime">The actual time of the entry</param>
        /// <returns></returns>
        internal static string GetTimeStampString(DateTime aDateTime)
        {
            String timeString = aDateTime.ToString(DATE_TIME_FORMAT);
            return timeString;
        }

        #region Return useful strings and paths for the calling application
        /// <summary>
        /// Get the location of the entry assembly.
        /// </summary>
        /// <returns></returns>
        private static string GetExecutablePath()
        {
           
            String executableName = Assembly.GetEntryAssembly().Location;
            return executableName;
        }

        /// <summary>
        /// Resolves the entry assembly's file and keeps its folder, so dir\app.exe gives dir.
        /// </summary>
        public static string GetExecutableDirectory()
        {
            string fullPath = GetExecutablePath();            
            fullPath = Path.GetFullPath(fullPath);            
            fullPath = Path.GetDirectoryName(fullPath);
            return fullPath;
        }


        #endregion
        #endregion

        #region Trace listener methods
        /// <summary>
        /// Trace text that reaches this listener becomes a TraceListenerWrite or
        /// TraceListenerWriteLine message, and neither type is counted.
        /// </summary>
        public override void Write(string message)
        {
            RaiseMessage(MessageEventTypes.TraceListenerWrite, message);
        }

        public override void WriteLine(string message)
        {
            RaiseMessage(MessageEventTypes.TraceListenerWriteLine, message);
        }
        #endregion
    }
}
