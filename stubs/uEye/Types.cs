// Stand-in for the uEye camera .NET SDK (uEye.Types): the structures the project's code reads.
using System;

namespace uEye.Types
{
    /// <summary>Wait mode for a single-frame capture (Acquisition.Freeze).</summary>
    public enum DeviceParameter
    {
        Wait = 1,
    }

    public struct Range<T>
    {
        public T Minimum;
        public T Maximum;
        public T Increment;

        public Range(T minimum, T maximum, T increment)
        {
            Minimum = minimum;
            Maximum = maximum;
            Increment = increment;
        }
    }

    /// <summary>One entry of the list of attached cameras.</summary>
    public struct CameraInformation
    {
        public int CameraID;
        public int DeviceID;
        public int SensorID;
        public bool InUse;
        public string Model;
        public string SerialNumber;
        public int Status;
    }

    public struct CameraInfo
    {
        public string SerialNumber;
        public string ID;
        public string Version;
        public DateTime Date;
        public int CameraID;
        public string BoardType;
    }

    public struct SensorInfo
    {
        public uEye.Defines.SensorColorMode SensorColorMode;
    }

    public struct SensorScalerInformation
    {
        public uEye.Defines.SensorScalerMode CurrentMode;
        public double FactorCurrent;
        public Range<double> FactorRange;
        public int NumberOfSteps;
    }

    public struct CaptureStatus
    {
        public struct ApiErrors
        {
            public int ConversionFailed;
            public int ImageLocked;
            public int NoDestMem;
        }

        public struct DriverErrors
        {
            public int DeviceNotReady;
            public int OutOfBuffer;
        }

        public struct EthErrors
        {
            public int BufferOverrun;
            public int MissedImages;
        }

        public struct UsbErrors
        {
            public int TransferFailed;
        }

        public ApiErrors Api;
        public DriverErrors Driver;
        public EthErrors Eth;
        public UsbErrors Usb;
        public int DevTimeout;
        public int Total;
    }

    public static class AutoFeature
    {
        public struct BrightnessStatus
        {
            /// <summary>Mean grey level of the last frame in the auto brightness area.</summary>
            public int Value;
            public int Controller;
            public int CtrlStatus;
            public int Error;
        }

        public struct Information
        {
            public BrightnessStatus BrightStatus;
        }
    }
}
