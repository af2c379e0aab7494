using System;
using System.IO;
using System.Reflection;
using ElbeRen;
using Xunit;

namespace Enterprise.Tests.Part015
{
    /// <summary>
    /// Settings and MessageHandler are process-wide singletons; the tests that use them run one
    /// after another in this collection.
    /// </summary>
    [CollectionDefinition("ElbeRen singletons")]
    public class ElbeRenSingletons
    {
    }

    internal static class ElbeRenState
    {
        public static string NewTempDirectory()
        {
            string path = Path.Combine(Path.GetTempPath(), "Part015_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Forgets the loaded settings, as at the start of a new program run.
        /// </summary>
        public static void ForgetSettings()
        {
            typeof(Settings).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// A fresh settings file holding the controller group with the log directory.
        /// </summary>
        public static Settings NewSettings(string aDirectory)
        {
            Settings settings = Settings.CreateSettings(Path.Combine(aDirectory, "settings.xml"));
            settings.AddSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_LOG_MESSAGES_TO_FILE, true);
            settings.AddSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_LOG_FILE_PATH, Path.Combine(aDirectory, "logs"));
            settings.SaveSettings();
            return settings;
        }
    }
}
