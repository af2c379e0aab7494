using System;
using System.Runtime.InteropServices;

namespace CannonDeviceLib
{
	/// <summary>
	/// Structures and callback types of the camera control kit (CDSDK.dll) as cdAPI passes them
	/// to the native library; only the fields the camera device reads or writes are declared.
	/// </summary>
	public class cdType
	{
		public delegate uint cdEventCallbackFunction(uint EventID, ref uint pData, uint DataSize, uint Context);
		public delegate uint cdReleaseEventCallbackFunction(uint EventID, ref uint pData, uint DataSize, uint Context);
		public delegate uint cdProgressCallbackFunction(uint Progress, uint Status, uint Context);
		public delegate uint cdViewFinderCallbackFunction(IntPtr pBuf, uint Size, uint Format, uint Context);

		/// <summary>
		/// Version asked for at start and reported back by the kit; Size is the struct's
		/// marshalled size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct cdVersionInfo
		{
			public int Size;
			public int MajorVersion;
			public int MinorVersion;
			public int ReleaseVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string chVersion;
		}

		/// <summary>
		/// One camera found by the device enumeration.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct cdSourceInfo
		{
			public uint SourceType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string Name;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct cdURational
		{
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct cdVolumeInfo
		{
			public uint TotalSpace;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct cdItemInfo
		{
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct cdStgMediumData
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string lpszFileName;
		}

		/// <summary>
		/// Where released data goes: Type 0 with u.lpszFileName names a file.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct cdStgMedium
		{
			public uint Type;
			public cdStgMediumData u;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct cdReleaseImageInfo
		{
			public uint DataType;
			public uint DataSize;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct cdRelCamSettingStruct
		{
			public uint SettingID;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct cdImageSizeSpec
		{
			public ImageSize Size;
		}
	}

	/// <summary>
	/// Width and height of an image size the camera supports.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ImageSize
	{
		public int Width;
		public int Height;
	}
}

namespace CannonDeviceLib.cdSDK
{
	/// <summary>
	/// Constants of the camera control kit that the camera device passes to cdAPI.
	/// </summary>
	public class cdConstants
	{
		/// <summary>Source type of a source info that names no camera.</summary>
		public const uint cdENUM_SOURCETYPE_NONE = 0;
		public const uint cdDEVICE_PROPERTY_RELCTRLCAP = cdDevicePropertyID.cdDEVICE_PROP_RELEASE_CONTROL_CAP;
		/// <summary>Released data is the picture, sent to the PC.</summary>
		public const ushort cdRELEASE_DATAKIND_IMAGEDATA = cdRelDataKind.cdREL_KIND_PICT_TO_PC;
		public const ushort cdRELEASE_SHOOTINGPRO_DEFAULT = 0;
		/// <summary>Release camera setting id of the ISO speed.</summary>
		public const uint cdREL_CAM_SETTING_ISOSPEED = 0x0002;
		/// <summary>No white balance light source read yet.</summary>
		public const ushort cdWB_LIGHTSRC_NONE = cdWBLightSrc.cdWB_INVALID;
	}

	/// <summary>
	/// Progress options of a release.
	/// </summary>
	public class cdRelease
	{
		public const uint cdRELEASE_ASYNC = 0x00000001;
	}
}
