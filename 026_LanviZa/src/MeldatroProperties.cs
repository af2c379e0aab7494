/*
 * Holds scanner settings as public fields and properties with built-in defaults. GetDefault adds
 * the manual focus heights, and LanviZaBase starts each instance from it. ApiSimulation reads the
 * two wait times, in seconds, to size its sleeps, and ToString lists most settings on one line.
 */
using System;
using System.Collections.Generic;

namespace LanviZa
{
    /// <summary>
    /// Settings of the scanner.
    /// </summary>
    public class MeldatroProperties
    {
        /// <summary>
        /// The property and its public backing field both expose the same value, so either one can
        /// be written.
        /// </summary>
        public int WaitTimeBeforeMeasuremntInitialSec
        {
            get { return this._WaitTimeBeforeMeasuremntInitialSec; }
            set { this._WaitTimeBeforeMeasuremntInitialSec = value; }
        }
        /// <summary>
        /// TimeSpan(0,8,0) is eight minutes, which gives 480 seconds.
        /// </summary>
        public int  _WaitTimeBeforeMeasuremntInitialSec = (int)(new TimeSpan(0,8,0)).TotalSeconds;
        /// <summary>
        /// A plain field, unlike the initial wait; ApiSimulation multiplies it by 1000, so 10 gives
        /// 10000 ms.
        /// </summary>
        public int WaitTimeBeforeMeasuremntAfterMoveSec = 10;

        /// <summary>
        /// A plain new MeldatroProperties has an empty list here; only GetDefault fills it.
        /// </summary>
        private List<int> manualFocusHeights = new List<int>();
        public List<int> ManualFocusHeights 
        {
            get { return this.manualFocusHeights; }
            set { this.manualFocusHeights = value; }
        }

        /// <summary>
        /// The UEye camera settings below keep separate low- and high-resolution values for pixel
        /// clock and size scaler. Nothing in ApiSimulation reads any of them.
        /// </summary>
        public int CameraUEyeMasterExposureWellSearchValue = 100;
        public int CameraUEyeMasterGainWellSearchValue = 5;
        public int CameraUEyeLowResPixelClock = 30;
        public int CameraUEyeHighResPixelClock = 5;
        public double CameraUEyeLowResSizeScaler = 8.0;
        public double CameraUEyeHighResSizeScaler = 1.0;

        public int IlluminationValue = 255;
        public bool CameraExposureAuto = true;
        /// <summary>
        /// Exposure has three related settings: an auto flag, an integer value and a double UEye
        /// value, each with its own default.
        /// </summary>
        public int CameraExposureValue = -4;
        public double CameraUEyeExposureValue = 20;

        public bool FocusStackImages = true;
        
        /// <summary>
        /// The calibration search starts at height 1500 and ends at 2500, and uses its own
        /// exposure, gain and LED level.
        /// </summary>
        public int CameraUEyeCalibrationSearchHeightStart = 1500;
        public int CameraUEyeCalibrationSearchHeightEnd = 2500;
        public int CameraUEyeCalibrationExposure = 300;
        public int CameraUEyeCalibrationMasterGain = 0;
        public int CameraUEyeCalibrationIlluminationLed = 30;

        public bool CameraUEyeUseStreamingMode = false;

        public bool SaveImagesLocally = false;
        public bool OffsetIsFromHome = false;

        /// <summary>
        /// Each call returns a new instance, so changing one caller's settings does not affect
        /// another's.
        /// </summary>
        public static MeldatroProperties GetDefault()
        {

            // Eleven heights from -100 to 900 in steps of 100.
            return new MeldatroProperties
                {
                    ManualFocusHeights = new List<int>()
                    {
                      -100,
                        0,
                        100,
                        200,
                        300,
                        400,
                        500,
                        600,
                        700,
                        800,
                        900                     
                    }
                };
        }
        public override string ToString()
        {
            string aString = "";
            // ToString leaves out the streaming-mode flag and the ManualFocusHeights values, which
            // appear only as the list's type name.
            aString += "WaitTimeBeforeMeasuremntInitialSec: " + WaitTimeBeforeMeasuremntInitialSec;
            aString += " WaitTimeBeforeMeasuremntAfterMoveSec: " + WaitTimeBeforeMeasuremntAfterMoveSec;
            aString += " ManualFocusHeights: " + ManualFocusHeights;
            aString += " IlluminationValue: " + IlluminationValue;
            aString += " CameraExposureAuto: " + CameraExposureAuto;
            aString += " CameraExposureValue: " + CameraExposureValue;
            aString += " CameraUEyeExposureValue: " + CameraUEyeExposureValue;
            aString += " FocusStackImages: " + FocusStackImages;
            aString += " CameraUEyeCalibrationSearchHeightEnd: " + CameraUEyeCalibrationSearchHeightEnd;
            aString += " CameraUEyeCalibrationSearchHeightStart: " + CameraUEyeCalibrationSearchHeightStart;
            aString += " CameraUEyeHighResPixelClock: " + CameraUEyeHighResPixelClock;
            aString += " CameraUEyeHighResSizeScaler: " + CameraUEyeHighResSizeScaler;
            aString += " CameraUEyeLowResPixelClock: " + CameraUEyeLowResPixelClock;
            aString += " CameraUEyeLowResSizeScaler: " + CameraUEyeLowResSizeScaler;
            aString += " CameraUEyeMasterExposureWellSearchValue: " + CameraUEyeMasterExposureWellSearchValue;
            aString += " CameraUEyeMasterGainWellSearchValue: " + CameraUEyeMasterGainWellSearchValue;
            aString += " CameraUEyeCalibrationExposure: " + CameraUEyeCalibrationExposure;
            aString += " CameraUEyeCalibrationMasterGain: " + CameraUEyeCalibrationMasterGain;
            aString += " CameraUEyeCalibrationIlluminationLed: " + CameraUEyeCalibrationIlluminationLed;
            aString += " SaveImagesLocally: " + SaveImagesLocally;
            aString += " OffsetIsFromHome: " + OffsetIsFromHome;
            return aString;
        }

    }
}
