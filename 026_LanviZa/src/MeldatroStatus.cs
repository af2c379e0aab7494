using ElbeRen;

namespace LanviZa
{
    /// <summary>
    /// A subset of calls and data when Meldatro sends a "GetStatus" string.
    /// </summary>
    public class MeldatroStatus
    {
        public string meldatroSerial;
        public string microFirmware;
        public double temperature;
        public string softwareVerison;
        public string pcbVersion;

        #region Camera type is Camera specific

        /// <summary>
        /// Stays "Unknown" unless the device or the simulation sets a camera type.
        /// </summary>
        public string cameraType = "Unknown";

        #endregion

        /// <summary>
        /// This is read from the global message handler every time it is accessed, so it shows the
        /// current log path, not the path at the time the status was taken.
        /// </summary>
        public string logFilePath { get { return GetLogPath(); } }

        /// <summary>
        /// current log path is used
        /// </summary>
        /// <returns></returns>
        public static string GetLogPath()
        {
            return ElbeRen.MessageHandler.Instance.LogFilePath;
        }

        /// <summary>
        /// directory for log files is used, creates directory
        /// </summary>
        /// <returns></returns>
        public static string GetLogDirectory()
        {
            // Unlike GetLogPath, this call creates the directory if it is missing, so reading it
            // has a side effect on the file system.
            return ElbeRen.MessageHandler.GetAndCreateLogDirectory();
        }

        public override string ToString()
        {
            string aString = "";
            aString += "meldatroSerial: " + this.meldatroSerial;
            aString += " microFirmware: " + this.microFirmware;
            // temperature is formatted with the current culture, so the decimal separator depends
            // on the machine.
            aString += " temperature: " + this.temperature;
            aString += " softwareVerison: " + this.softwareVerison;
            aString += " pcbVersion: " + pcbVersion;
            aString += " cameraType: " + this.cameraType;
            aString += " logFilePath: " + this.logFilePath;
            return aString;
        }
    }
}
