/*
 * Holds one lazily loaded settings object for the process. The first GetSettings call reads
 * MeldatroSettings.xml from the executing assembly's folder, and later calls return the cached
 * object. SaveSettings writes that cached object back, so GetSettings must have run first.
 */
using ElbeRen;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ElbeRen.IO;
namespace IxvoTra
{
    public class GlobalSettings
    {
        private static GlobalSettings theGlobalSettings;
        MeldaTroettings theSettingsSet;
        const string DefaultFileName = "MeldatroSettings.xml";
        /// <summary>
        /// the singleton constructor is private
        /// </summary>
        private GlobalSettings() { }

        /// <summary>
        /// Get the global Settings
        /// </summary>
        /// <returns>The global settings</returns>
        public static MeldaTroettings GetSettings()
        {
            // Loads only once; if loading fails, the cached value stays null and later calls
            // return null without retrying.
            if (theGlobalSettings == null)
            {
                theGlobalSettings = new GlobalSettings();
                theGlobalSettings.theSettingsSet = LoadFromFileIfExist(DefaultFileName);
            }
            return theGlobalSettings.theSettingsSet;
        }

        private static MeldaTroettings LoadFromFileIfExist(string fileName)
        {
            try
            {
                fileName = Path.Combine(
                    //executablePath
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    fileName);

                MeldaTroettings settings = new MeldaTroettings();
                // The deserialized result replaces the default instance created just above.
                settings = (MeldaTroettings)NorrotraSerializer.LoadFromXmlIfExists(fileName, settings);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.SETTINGS_LOADED, "Loading settings from: " + fileName);
                // Logs the complete loaded settings as XML.
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "Settings: ".AddNewLine() + NorrotraSerializer.SerializeObjectToXml(settings));
                return settings;
            }
            catch (Exception ec)
            {
                MessageHandler.Instance.ExceptionOccured("LoadFromFileIfExist(" + fileName + "): ", ec);
                MessageBox.Show("Error: read/write settings file: " + fileName + " " + ec);
                return null;
            }
        }

        /// <summary>
        /// Save the settings to the given file, or to the default file if none is given
        /// </summary>
        /// <param name="fileName"></param>
        public static void SaveSettings(string fileName)
        {
            // A null or empty name falls back to the default file name, which is then placed in
            // the executable directory.
            if (String.IsNullOrEmpty(fileName))
            {
                fileName = DefaultFileName;
            }
            fileName=Path.Combine(
                MessageHandler.GetExecutableDirectory(),
                fileName);
            NorrotraSerializer.SaveToXml(fileName, theGlobalSettings.theSettingsSet);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.SETTINGS_LOADED, "Saved settings to: " + fileName);
        }
    }
}
