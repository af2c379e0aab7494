/*
 * Event payload: a required event type plus optional message, status, data and calibration result.
 * Each optional field stays null unless a producer sets it, usually through an object initializer.
 */
using System;

namespace LanviZa
{
    public class MeldatroEventArgs : EventArgs
    {
        #region variables
        public MeldatroConstants.EventTypes EventType;
        public string Message;

        public MeldatroStatus Status;
        public MeldatroData Data;

        public MeldatroCalibrationResult CalibrationResult;
        #endregion

        #region init
        /// <summary>
        /// Only the event type is set here; the other fields are filled afterwards by the caller.
        /// </summary>
        public MeldatroEventArgs(MeldatroConstants.EventTypes anEventType)
        {
            this.EventType = anEventType;
        }
        #endregion

        #region ToString
        /// <summary>
        /// Called for every event logged by OnMeldatroEventHandler, so this string appears in the
        /// debug log.
        /// </summary>
        public override string ToString()
        {
            string aString = "";
            aString += "Type: " + EventType.ToString();
            // Only the parts that are present are appended. For example, "Type: CassetteAtZero
            // Message: At zero after 456 steps." has no Info or Data section.
            if (!String.IsNullOrEmpty(Message))
            {
                aString += " Message: " + Message;
            }
            if (Status != null)
            {
                aString += " Info: " + Status.ToString();
            }
            if (Data != null)
            {
                aString += " Data: " + Data.ToString();
            }
            if (CalibrationResult != null)
            {
                aString += " CalibrationResult: " + CalibrationResult.ToString();
            }
            return aString;
        }
        #endregion
    }
}
