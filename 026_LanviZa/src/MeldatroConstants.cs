/*
 * Gathers the delegate and enums shared across the API: the MeldatroEventHandler signature used by
 * LanviZaBase's event, well positions, event types, cassette states and camera drive states. The
 * class has no members of its own beyond these nested types. Unknown is the first value of each
 * enum, so a field that is never assigned reads Unknown. Values take implicit ordinals in
 * declaration order, so inserting a member shifts the number of every later one. That matters
 * wherever a value is stored or compared as an integer.
 */
namespace LanviZa
{
    public class MeldatroConstants
    {
        #region ** Enumerables

        /// <summary>
        /// Event handler for Meldatro
        /// </summary>
        public delegate void MeldatroEventHandler(object sender, MeldatroEventArgs args);

        /// <summary>
        /// Unknown is the default value, so a MeldatroData whose well is never set reports Unknown.
        /// </summary>
        public enum WellPositions { Unknown, Position1, Position2 };

        /// <summary>
        /// Each MeldatroEventArgs carries exactly one of these; ApiSimulation raises only a subset,
        /// and LanviZaBase treats CloseFinished specially.
        /// </summary>
        public enum EventTypes
        {
            Unknown,
            GetStatusStarted,
            GetStatusFinished,
            /// <summary>
            /// OnMeldatroEventHandler skips its debug log line for this value only, because by then
            /// the log has been closed.
            /// </summary>
            CloseFinished,
            CloseStarted,
            UserRequestInsertCassette,
            CassetteDetectedMovingToZero,
            CassetteAtZero,
            DataCapturedStarted,
            DataCapturedFinished,
            CassetteMovingToWell1Started,
            CassetteMovingToWell1Finished,
            CassetteMovingToWell2Started,
            CassetteMovingToWell2Finished,
            EjectingCassetteStarted,
            EjectingCassetteFinished,
            AbortingStarted,
            AbortingFinished,
            StartedInitialWait,
            FinishedInitialWait,
            StartedAfterMoveWait,
            FinishedAfterMoveWait,
            CameraDriveStateChanged,
            CassetteStateChanged,
            CameraDisconnected,
            CameraReady,
            MicroReady,
            MicroDisconnected,
            PowerSupplyOn,
            PowerSupplyOff,
            EjectCassetteStarted,
            CalibrateSystemStarted,
            CalibrateSystemFinished,
            CassetteDetected,
            CameraCouldNotConnectAtCorrectResolution,
            ReadyToReceiveCommands,
            ErrorDeviceNotReadyForTakeMeasurement,
            WarningCassetteNeverDetected,
            AbortingTakeMeasurementFinished,
            FinishedSetMicroConfigAndSaveToEeprom,
            MicroNoisyFault,
            CameraCouldNotGrabImage,
            ImagesStacked,
            ImagesStackStarting,
            FinishedMacroCommandTakeMeasurement,
            AbortTakeMeasurementCommand,
            AbortTaskFinished,
            AbortedTakeMeasurementCommand,
            CalibrateDone,
            CalibrateStarted,
            CameraCouldNotSetResolution,
            CameraDriveState,
            CaptureImageCommandDone,
            CassetteNotDetected,
            CassetteResetToStart,
            CassetteStates,
            ComponentsDisconnected,
            DetectedCassette,
            DeviceConnected,
            DeviceDisconnected,
            DisconnectComponents,
            EasyDriverPowerOff,
            EasyDriverPowerOn,
            EjectCassetteCommandDone,
            ErrorDeviceNotReadyForMeasurement,
            FinishedWaitTimeAfterMove,
            FinishedWaitTimeInitial,
            GetMicroStatus,
            GoCameraCapture,
            GoCassetteEject,
            GoCassetteHome,
            GoCassetteWell1,
            GoCassetteWell2,
            HomeCassetteCommandDone,
            MaeasurementMicroNoisy,
            ManualGoCassetteEject,
            MeldatroCore,
            MicroConnected,
            MotionError,
            StartWaitTimeAfterMove,
            StartWaitTimeInitial,
            Status,
            UpdateMicroConfigAndSaveToEeprom,
            UserAbortProcedure,
            WellPlate1CassetteCommandDone,
            WellPlate2CassetteCommandDone
        }

        /// <summary>
        /// Used by MeldatroImage.CassetteState. ApiSimulation never sets that field, so simulated
        /// images report Unknown.
        /// </summary>
        public enum CassetteStates
        {
            Unknown,
            OnTheWayToHome,
            AtHome,
            OnTheWayToWell1,
            AtWell1,
            OnTheWayToWell2,
            AtWell2,
            OnTheWayout,
            CueWell1,
            CueWell2,
            Ejecting,
            EjectionTray,
            Home,
            Homed,
            InstrumentWell1,
            InstrumentWell2,
            MovingToHome,
            MovingToWell1,
            MovingToWell2,
            NotInsertedDone,
            NotInsertedSearching,
            PositionUnknown,
            Removed,
            TransferingWell1To2,
            WaitForCassetteAndGoToWellCenter,
            Well1,
            Well2
        }

        /// <summary>
        /// Used by MeldatroImage.CameraState, which simulated images also leave at Unknown.
        /// </summary>
        public enum CameraDriveStates
        { 
            Unknown,
            Homing,
            AtHome,
            OnTheWayToTop,
            AtTheTop,
            AtTip,
            Homed,
            MovingToParkPosition,
            MovingToTip,
            PositionUnknown
        }
        #endregion
    }
    
}
