// Stand-in for the uEye camera .NET SDK (uEye.Defines): the enums the project's code uses.
using System;

namespace uEye.Defines
{
    public enum Status
    {
        NoSuccess = -1,
        SUCCESS = 0,
        Success = 0,
        InvalidParameter = 125,
    }

    [Flags]
    public enum BinningMode
    {
        Disable = 0,
        Vertical4X = 0x0004,
        Horizontal4X = 0x0040,
    }

    public enum TriggerMode
    {
        Software = 8,
    }

    public enum DisplayMode
    {
        DiB = 1,
    }

    public enum ColorMode
    {
        BGRA8Packed = 0,
        Mono8 = 6,
    }

    public enum SensorColorMode
    {
        Bayer = 2,
    }

    public enum SensorScalerMode
    {
        Enable = 1,
        SensorScaler = 2,
    }

    /// <summary>CPU idle states switched off while a camera is open (per power source).</summary>
    [Flags]
    public enum IdleState
    {
        OnAC = 1,
        OnDC = 2,
        BothDisabled = OnAC | OnDC,
    }

    public enum ActivateMode
    {
        Disable = 0,
        Enable = 1,
    }

    public enum Message
    {
        Device = 1,
    }
}
