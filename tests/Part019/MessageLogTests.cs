/*
 * Starts the MessageLog singleton in a new temp folder, logs one warning, and closes it. The test
 * then checks that exactly one unit-*.log file exists under the Logs subfolder and that it holds
 * the start line and the warning in the expected format.
 */
using System;
using System.IO;
using LanviZa.Log;
using LanviZa.Resources.Log;
using Xunit;

namespace Enterprise.Tests.Part019
{
    [Collection("LanviZa devices")]
    public class MessageLogTests
    {
        [Fact]
        public void MessageLog_WritesItsLogFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            var log = MessageLog.Instance;

            log.StartLog(folder, "unit");
            log.LogMessage(typeof(MessageLogTests), MessageType.Warning, "cassette jammed", "Eject");
            string path = log.LogFilePath();
            log.CloseLog();

            string[] files = Directory.GetFiles(Path.Combine(folder, "Logs"), "unit-*.log");
            Assert.Single(files);
            string text = File.ReadAllText(path);
            Assert.Contains("[Debug] [LanviZa.Log.MessageLog.StartLog] Opened log file: ", text);
            // The last argument, Eject, appears after the caller's type name where a method name
            // would go.
            Assert.Contains("[Warning] [Enterprise.Tests.Part019.MessageLogTests.Eject] cassette jammed", text);
        }
    }
}
