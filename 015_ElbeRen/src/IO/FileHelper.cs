/*
 * Reads text files and reports through the MessageHandler singleton. ReadFileToString returns the
 * whole file, or an empty string when the file is missing or reading throws, and reports both
 * cases. LogFileToMessageHandler sends that text as a debug message.
 */
using System;
using System.IO;

namespace ElbeRen.IO
{
    public static class FileHelper
    {

        public static string ReadFileToString(string aFilePath)
        {
            try
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Reading file into string: " + aFilePath);
                string fileContent = "";

                if (File.Exists(aFilePath))
                {
                    fileContent = File.ReadAllText(aFilePath);
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Error, "File does not exist: " + aFilePath);
                }

                return fileContent;
            }
            catch (Exception ex)
            {
                MessageHandler.Instance.ExceptionOccured("ReadFileToString: ", ex);
            }

            // Reached only after an exception was reported, so the caller gets the same empty
            // string as for a missing file.
            return String.Empty;
        }

        public static void LogFileToMessageHandler(string aFilePath)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "File content of " + aFilePath + ": " + Environment.NewLine
                                                + ReadFileToString(aFilePath));
        }


    }
}
