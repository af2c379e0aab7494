/*
 * Writes timestamped, tagged text lines to a log file through one shared process-wide instance.
 * The first LogMessage call, or one after CloseLog, opens a default file if none is open. StartLog
 * closes any current file and opens a new one named from its start time and an optional prefix. A
 * static lock guards the stream fields so that opening, writing and closing don't interleave, and
 * the active flag turns both writing and opening off without closing anything.
 */
using LanviZa.Interfaces.Log;
using LanviZa.Resources.Log;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace LanviZa.Log
{
    public class MessageLog : ILog
    {
        /// <summary>
        /// Created lazily by Instance under instanceSyncLock, so concurrent first calls all get the
        /// same object.
        /// </summary>
        private static ILog _Instance;

        private System.DateTime _LogStartTime;

        private string _logFilePath;

        private System.IO.FileStream logStream;

        private System.IO.StreamWriter logStreamWriter;

        /// <summary>
        /// When false, LogMessage writes nothing and StartLog only closes the current file.
        /// </summary>
        private bool loggingIsActive = true;

        private MessageLog()
        {
        }

        public static ILog Instance
        {
            get
            {
                lock (instanceSyncLock)
                {
                    if (null == _Instance)
                    {
                        _Instance = new MessageLog();
                    }
                    return _Instance;
                }
            }
        }

        /// <summary>
        /// Holds DateTime.MinValue until the first StartLog.
        /// </summary>
        public DateTime LogStartTime => _LogStartTime;

        public void LogMessage(Type callingClass, MessageType messageType, string message, [CallerMemberName] string callingMember = "")
        {
            if (LoggingActive())
            {
                // This check runs outside the lock, so the writer is tested again inside it in
                // case another thread has closed the log in between.
                if (logStreamWriter == null)
                {
                    StartLog(DefaultLogPath(), null);
                }
                lock (logStreamSyncLock)
                {
                    if (logStreamWriter != null)
                    {
                        // With a null class both parts stay empty, so a call from a member named
                        // Run gets the tag [..Run].
                        var nameSpace = string.Empty;
                        var funcName = string.Empty;

                        if (callingClass != null)
                        {
                            funcName = callingClass.Name;
                            nameSpace = callingClass.Namespace;
                        }

                        // Wait makes each write finish before the lock is released, which keeps
                        // lines whole and in order.
                        logStreamWriter.WriteLineAsync(string.Format("[{0}] [{1}] [{2}.{3}.{4}] {5}",
                            System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss:ffff"),
                            messageType.ToString(),
                            nameSpace,
                            funcName, 
                            callingMember,
                            message)).Wait();
                    }
                }
            }
        }

        public void CloseLog()
        {
            lock (logStreamSyncLock)
            {
                DoCloseLog();
            }
        }

        public void StartLog(String logPath, String prefix)
        {
            lock (logStreamSyncLock)
            {
                this.DoCloseLog();
                if (LoggingActive())
                {
                    if (logPath == null)
                    {
                        logPath = DefaultLogPath();
                    }
                    // StartLog adds "Logs" itself, so callers pass the parent folder. Null gives
                    // AppData\Meldatro\Logs.
                    logPath = string.Format("{0}\\Logs", logPath);
                    if (!Directory.Exists(logPath))
                    {
                        Directory.CreateDirectory(logPath);
                    }
                    this._LogStartTime = System.DateTime.Now;
                    // A prefix of "run" puts run- before the yyyy-MM-dd HH-mm-ss start time, and a
                    // null or blank prefix gives the time alone.
                    this._logFilePath = string.Format("{0}\\{1}{2}.log", logPath, (!string.IsNullOrWhiteSpace(prefix) ? string.Format("{0}-", prefix) : string.Empty), this.LogStartTime.ToString("yyyy-MM-dd HH-mm-ss"));
                    
                    // FileMode.Create overwrites a file of the same name, such as one from another
                    // start with the same prefix in the same second. FileShare.Read lets other
                    // processes read the file while it is open.
                    logStream = new System.IO.FileStream(LogFilePath(), System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
                    logStreamWriter = new System.IO.StreamWriter(logStream)
                    {
                        AutoFlush = true
                    };
                }
            }
            // Runs after the lock is released. Because the writer already exists, LogMessage
            // writes this line instead of opening another file.
            LogMessage(GetType(), MessageType.Debug, string.Format("Opened log file: {0}", LogFilePath()));
        }

        public string LogFilePath()
        {
            return _logFilePath;
        }

        public bool LoggingActive()
        {
            return loggingIsActive;
        }

        public void EnableLogging()
        {
            loggingIsActive = true;
        }

        public void DisableLogging()
        {
            loggingIsActive = false;
        }

        private string DefaultLogPath()
        {
            return string.Format("{0}\\Meldatro", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        /// <summary>
        /// Callers must hold logStreamSyncLock. Setting both fields to null is what makes the next
        /// LogMessage open a default log.
        /// </summary>
        private void DoCloseLog()
        {
            if (logStreamWriter != null)
            {
                logStreamWriter.Flush();
                logStream.Flush();
                logStreamWriter.Close();
                logStream.Close();
                logStreamWriter.Dispose();
                logStream.Dispose();
                logStreamWriter = null;
                logStream = null;
            }
        }

        private static object instanceSyncLock = new object();
        private static object logStreamSyncLock = new object();
    }
}
