/*
 * Declares a file log that is started with a path and a prefix, written to, and closed.
 */
using System;
using System.Runtime.CompilerServices;
using LanviZa.Resources.Log;

namespace LanviZa.Interfaces.Log
{
    /// <summary>
    ///     A file log of the API's messages.
    /// </summary>
    public interface ILog
    {
        DateTime LogStartTime { get; }

        /// <summary>
        /// The compiler fills callingMember with the caller's member name when the argument is left
        /// out.
        /// </summary>
        void LogMessage(Type callingClass, MessageType messageType, string message, [CallerMemberName] string callingMember = "");

        void StartLog(string logPath, string prefix);

        void CloseLog();

        string LogFilePath();

        bool LoggingActive();

        void EnableLogging();

        void DisableLogging();
    }
}
