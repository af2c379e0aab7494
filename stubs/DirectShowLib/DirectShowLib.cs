// Stand-in for DirectShowLib, the .NET wrapper of the Windows DirectShow COM interfaces.
// There is no DirectShow here: DsDevice.GetDevicesOfCat finds no device, and the filter graph
// classes cannot be created. Only the types and members the project's code names are present.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public class DsDevice
    {
        public string Name { get; private set; }
        public IMoniker Mon { get; private set; }

        /// <summary>Devices of a filter category; DirectShow is not present, so none.</summary>
        public static DsDevice[] GetDevicesOfCat(Guid aFilterCategory)
        {
            return new DsDevice[0];
        }
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
        public static readonly Guid VideoInfo2 = new Guid("f72a76a0-eb0a-11d0-ace4-0000c0cc16ba");
    }

    public enum PinDirection
    {
        Input,
        Output
    }

    public enum VideoProcAmpProperty
    {
        Brightness,
        Contrast,
        Hue,
        Saturation,
        Sharpness,
        Gamma,
        ColorEnable,
        WhiteBalance,
        BacklightCompensation,
        Gain
    }

    [Flags]
    public enum VideoProcAmpFlags
    {
        None = 0,
        Auto = 0x0001,
        Manual = 0x0002
    }

    public enum CameraControlProperty
    {
        Pan,
        Tilt,
        Roll,
        Zoom,
        Exposure,
        Iris,
        Focus
    }

    [Flags]
    public enum CameraControlFlags
    {
        None = 0,
        Auto = 0x0001,
        Manual = 0x0002
    }

    [Flags]
    public enum VideoControlFlags
    {
        None = 0,
        ExternalTriggerEnable = 0x0004
    }

    public enum EventCode
    {
        DeviceLost = 0x1f
    }

    [Flags]
    public enum WindowStyle
    {
        ClipChildren = 0x02000000,
        ClipSiblings = 0x04000000,
        Child = 0x40000000
    }

    public enum OABool
    {
        False = 0,
        True = -1
    }

    /// <summary>
    /// Carries only five of the fields of the DirectShowLib class, which also has the fixed-size
    /// and temporal-compression flags, the sample size and an unknown-interface pointer, so this
    /// sequential layout does not match the native media type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;
    }

    /// <summary>
    /// Ends after BitCount, whereas the DirectShowLib header goes on with compression, image size,
    /// resolution and colour counts; the library's VideoInfoHeader classes also hold source and
    /// target rectangles and bit rates ahead of AvgTimePerFrame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader2
    {
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoStreamConfigCaps
    {
        public Guid guid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AudioStreamConfigCaps
    {
        public Guid guid;
        public int MinimumChannels;
    }

    /// <summary>
    /// Empty here and in the interfaces below that have no members; in DirectShowLib these are COM
    /// imports with their full method lists, which these lack.
    /// </summary>
    public interface IPin
    {
    }

    public interface IBaseFilter
    {
    }

    public interface IMediaSample
    {
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pmt);
        int GetConnectedMediaType(AMMediaType pmt);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface IFilterGraph2
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int Connect(IPin ppinOut, IPin ppinIn);
        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface IMediaControl
    {
        int Run();
        int Stop();
        int StopWhenReady();
    }

    public interface IMediaEvent
    {
        int GetEventHandle(out IntPtr hEvent);
        int GetEvent(out EventCode lEventCode, out int lParam1, out int lParam2, int msTimeout);
        int FreeEventParams(EventCode lEvCode, int lParam1, int lParam2);
    }

    public interface IMediaEventEx : IMediaEvent
    {
    }

    public interface IAMVideoProcAmp
    {
        int GetRange(VideoProcAmpProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out VideoProcAmpFlags pCapsFlags);
        int Set(VideoProcAmpProperty Property, int lValue, VideoProcAmpFlags Flags);
        int Get(VideoProcAmpProperty Property, out int lValue, out VideoProcAmpFlags Flags);
    }

    public interface IAMCameraControl
    {
        int GetRange(CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags);
        int Set(CameraControlProperty Property, int lValue, CameraControlFlags Flags);
        int Get(CameraControlProperty Property, out int lValue, out CameraControlFlags Flags);
    }

    public interface IAMVideoControl
    {
        int GetCaps(IPin pPin, out VideoControlFlags pCapsFlags);
        int SetMode(IPin pPin, VideoControlFlags Mode);
    }

    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType pmt);
        int GetFormat(out AMMediaType pmt);
        int GetNumberOfCapabilities(out int piCount, out int piSize);
        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);
    }

    public interface IVideoWindow
    {
        int put_Owner(IntPtr Owner);
        int put_WindowStyle(WindowStyle WindowStyle);
        int put_Visible(OABool Visible);
        int SetWindowPosition(int Left, int Top, int Width, int Height);
    }

    /// <summary>Running object table entry of a filter graph.</summary>
    public class DsROTEntry
    {
    }

    /// <summary>DirectShow COM classes: none can be created without DirectShow.</summary>
    public class FilterGraph
    {
        public FilterGraph()
        {
            throw new PlatformNotSupportedException("DirectShow is not available on this system.");
        }
    }

    public class SmartTee
    {
        public SmartTee()
        {
            throw new PlatformNotSupportedException("DirectShow is not available on this system.");
        }
    }

    public class SampleGrabber
    {
        public SampleGrabber()
        {
            throw new PlatformNotSupportedException("DirectShow is not available on this system.");
        }
    }

    public class VideoRendererDefault
    {
        public VideoRendererDefault()
        {
            throw new PlatformNotSupportedException("DirectShow is not available on this system.");
        }
    }

    public static class DsError
    {
        /// <summary>Throws the exception for a failed HRESULT (negative value).</summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsFindPin
    {
        /// <summary>Pins of a filter: no filter exists without DirectShow, so none is found.</summary>
        public static IPin ByName(IBaseFilter vSource, string vPinName)
        {
            return null;
        }

        public static IPin ByCategory(IBaseFilter vSource, Guid PinCategory, int iIndex)
        {
            return null;
        }

        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            return null;
        }
    }

    public static class DsUtils
    {
        /// <summary>Frees the format block of a media type.</summary>
        public static void FreeAMMediaType(AMMediaType mt)
        {
            if (mt == null)
            {
                return;
            }
            // DirectShowLib also releases the media type's unknown-interface pointer, for which
            // this stub has no field.
            if (mt.formatSize != 0 && mt.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mt.formatPtr);
            }
            mt.formatSize = 0;
            mt.formatPtr = IntPtr.Zero;
        }
    }

    public static class DsToString
    {
        public static string MediaSubTypeToString(Guid guid)
        {
            // Only RGB24 gets a name in this stub; DirectShowLib also names its other known
            // subtypes.
            if (guid == MediaSubType.RGB24)
            {
                return "RGB24";
            }
            return guid.ToString();
        }
    }
}
