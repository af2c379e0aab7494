/*
 * Defines the interop shapes and code tables for talking to a native device library: marshallable
 * structs for PTP-style event containers, device lists, version lists and download progress, plus
 * ushort enums for device property, data type, form and event codes. Everything is nested in
 * PSRecType, so callers write PSRecType.prDeviceList and so on. The only state is the static Type
 * aliases and the transfer size constant. The struct layouts, fixed string widths and one-element
 * inline arrays fix the marshalled byte sizes, so changing a field type or a SizeConst changes
 * what is read from or written to native memory.
 */
using System;
using System.Runtime.InteropServices;


namespace DeviceLib.ZenriLix
{
  public class PSRecType
  {
    /// <summary>
    /// With no StructLayout attribute this takes the C# struct default of sequential layout:
    /// 4+2+2+4 header bytes plus the single inline uint of Parameter make 16 bytes when marshalled,
    /// and only one parameter fits inline.
    /// </summary>
    public struct EVENT_GENERIC_CONTAINER
    {
      public uint ContainerLength;
      public ushort ContainerType;
      public ushort Code;
      public uint TransactionID;
      /// <summary>
      /// Each element is marshalled as an unsigned 4-byte value, matching the field type uint.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.U4)]
      public uint[] Parameter;
    };

    //Type
    public static Type prObjectHandle = typeof(uint);       // オブジェクトハンドル
    /// <summary>
    /// Together with prObjectHandle these aliases give the native widths: handle, context and
    /// response are 4-byte uint, while the boolean below is a 2-byte ushort, so a boolean read
    /// through prBoolean takes two bytes, not one.
    /// </summary>
    public static Type prHandle = typeof(uint);             // ハンドル
    public static Type prContext = typeof(uint);            // コンテキスト
    public static Type prResponse = typeof(uint);           // レスポンスコード
    public static Type prBoolean = typeof(ushort);           // ブーリアン

    // デバイスプロパティの定義
    public enum prptpDevicePropCode : ushort
    {
      /// <summary>
      /// The underlying type is ushort, so a raw 16-bit code casts straight to this enum; a code
      /// not listed still casts but matches no member name.
      /// </summary>
      prPTP_DEV_PROP_BUZZER = 0xD001,
      prPTP_DEV_PROP_BATTERY_KIND = 0xD002,
      prPTP_DEV_PROP_BATTERY_STATUS = 0xD003,
      prPTP_DEV_PROP_COMP_QUALITY = 0xD006,
      prPTP_DEV_PROP_FULLVIEW_FILE_FORMAT = 0xD007,
      prPTP_DEV_PROP_IMAGE_SIZE = 0xD008,
      prPTP_DEV_PROP_SELFTIMER = 0xD009,
      prPTP_DEV_PROP_STROBE_SETTING = 0xD00A,
      prPTP_DEV_PROP_BEEP = 0xD00B,
      prPTP_DEV_PROP_EXPOSURE_MODE = 0xD00C,      
      prPTP_DEV_PROP_IMAGE_MODE = 0xD00D,
      prPTP_DEV_PROP_DRIVE_MODE = 0xD00E,
      prPTP_DEV_PROP_EZOOM = 0xD00F,
      prPTP_DEV_PROP_ML_WEI_MODE = 0xD010,
      prPTP_DEV_PROP_AF_DISTANCE = 0xD011,
      prPTP_DEV_PROP_FOCUS_POINT_SETTING = 0xD012,
      prPTP_DEV_PROP_WB_SETTING = 0xD013,
      prPTP_DEV_PROP_SLOW_SHUTTER_SETTING = 0xD014,
      prPTP_DEV_PROP_AF_MODE = 0xD015,
      prPTP_DEV_PROP_IMAGE_STABILIZATION = 0xD016,
      prPTP_DEV_PROP_CONTRAST = 0xD017,
      prPTP_DEV_PROP_COLOR_GAIN = 0xD018,
      prPTP_DEV_PROP_SHARPNESS = 0xD019,
      prPTP_DEV_PROP_SENSITIVITY = 0xD01A,
      prPTP_DEV_PROP_PARAMETER_SET = 0xD01B,
      prPTP_DEV_PROP_ISO = 0xD01C,
      prPTP_DEV_PROP_AV = 0xD01D,
      prPTP_DEV_PROP_TV = 0xD01E,
      prPTP_DEV_PROP_EXPOSURE_COMP = 0xD01F,
      prPTP_DEV_PROP_FLASH_COMP = 0xD020,
      prPTP_DEV_PROP_AEB_EXPOSURE_COMP = 0xD021,
      prPTP_DEV_PROP_AV_OPEN = 0xD023,
      prPTP_DEV_PROP_AV_MAX = 0xD024,
      prPTP_DEV_PROP_FOCAL_LENGTH = 0xD025,
      prPTP_DEV_PROP_FOCAL_LENGTH_TELE = 0xD026,
      prPTP_DEV_PROP_FOCAL_LENGTH_WIDE = 0xD027,
      prPTP_DEV_PROP_FOCAL_LENGTH_DENOMI = 0xD028,
      prPTP_DEV_PROP_CAPTURE_TRANSFER_MODE = 0xD029,
      prPTP_DEV_PROP_ZOOM_POS = 0xD02A,
      prPTP_DEV_PROP_SUPPORTED_SIZE = 0xD02C,
      prPTP_DEV_PROP_SUPPORTED_THUMB_SIZE = 0xD02D,
      prPTP_DEV_PROP_FIRMWARE_VERSION = 0xD031,
      prPTP_DEV_PROP_CAMERA_MODEL_NAME = 0xD032,
      prPTP_DEV_PROP_OWNER_NAME = 0xD033,
      prPTP_DEV_PROP_CAMERA_TIME = 0xD034,
      prPTP_DEV_PROP_CAMERA_OUTPUT = 0xD036,
      prPTP_DEV_PROP_DISP_AV = 0xD037,
      prPTP_DEV_PROP_AV_OPEN_APEX = 0xD038,
      prPTP_DEV_PROP_EZOOM_SIZE = 0xD039,
      prPTP_DEV_PROP_ML_SPOT_POS = 0xD03A,
      prPTP_DEV_PROP_DISP_AV_MAX = 0xD03B,
      prPTP_DEV_PROP_AV_MAX_APEX = 0xD03C,
      prPTP_DEV_PROP_EZOOM_START_POS = 0xD03D,
      prPTP_DEV_PROP_FOCAL_LENGTH_OF_TELE = 0xD03E,
      prPTP_DEV_PROP_EZOOM_SIZE_OF_TELE = 0xD03F,
      prPTP_DEV_PROP_PHOTO_EFFECT = 0xD040,
      prPTP_DEV_PROP_AF_LIGHT = 0xD041,
      prPTP_DEV_PROP_FLASH_QUANTITY = 0xD042,
      prPTP_DEV_PROP_ROTATION_ANGLE = 0xD043,
      prPTP_DEV_PROP_ROTATION_SENCE = 0xD044,
      prPTP_DEV_PROP_IMEGE_FILE_SIZE = 0xD048,  // Added 0xD048 for Digic-IV                                
      prPTP_DEV_PROP_CAMERA_MODEL_ID = 0xD049,   // Added 0xD049 for Digic-IV
      /// <summary>
      /// The six temperature codes are scattered through the range (0xD02E, 0xD02F, 0xD030, 0xD046,
      /// 0xD047, 0xD04A) rather than following the order above, and none reuses another member's
      /// value, so each received code yields a single name.
      /// </summary>
      prPTP_DEV_PROP_CAMERA_TEMP_1   = 0xD04a,   // Added for multiple temperature elements.
      prPTP_DEV_PROP_CAMERA_TEMP_2   = 0xD02e,
      prPTP_DEV_PROP_CAMERA_TEMP_3   = 0xD02f,
      prPTP_DEV_PROP_CAMERA_TEMP_4   = 0xD047,
      prPTP_DEV_PROP_CAMERA_TEMP_5   = 0xD046,
      prPTP_DEV_PROP_CAMERA_TEMP_6   = 0xD030
    }

    /// <summary>
    /// PTP data type codes at offset 2 of a device property description.
    /// </summary>
    public enum prptpDataTypeCode : ushort
    {
      /// <summary>
      /// Only the 8- and 16-bit unsigned codes are listed; any other data type code read from a
      /// description matches no member.
      /// </summary>
      PTP_DT_UINT8 = 0x0002,
      PTP_DT_UINT16 = 0x0004
    }

    /// <summary>
    /// PTP form flag at the end of a device property description: the values form a range.
    /// </summary>
    public enum prRangeForm : byte
    {
      prRANGE_FORM_Range = 0x01
    }

    // イベントオブジェクトの定義
    public enum prptpEventCode : ushort
    {
      prPTP_DEVICE_PROP_CHANGED = 0x4006,
      prPTP_CAPTURE_COMPLETE = 0x400D,
      prPTP_SHUTDOWN_CF_GATE_WAS_OPENED = 0xC001,
      prPTP_RESET_HW_ERROR = 0xC005,
      prPTP_ABORT_PC_EVF = 0xC006,
      prPTP_ENABLE_PC_EVF = 0xC007,
      prPTP_FULL_VIEW_RELEASED = 0xC008,
      prPTP_THUMBNAIL_RELEASED = 0xC009,
      prPTP_CHANGE_BATTERY_STATUS = 0xC00A,
      prPTP_PUSHED_RELEASE_SW = 0xC00B,
      prPTP_RC_PROP_CHANGED = 0xC00C,
      prPTP_RC_ROTATION_ANGLE_CHANGED = 0xC00D,
      prPTP_RC_CHANGED_BY_CAM_UI = 0xC00E,
      /// <summary>
      /// This shares the number 0xD001 with prPTP_DEV_PROP_BUZZER; the two enums are separate
      /// types, so a comparison must use the enum that matches where the code came from.
      /// </summary>
      prCAL_SHUTDOWN = 0xD001
    }

    // プロパティの情報テーブルの定義
    [StructLayout( LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public struct prDeviceInfoTable
    {
      /// <summary>
      /// With CharSet.Unicode each ByValTStr slot holds SizeConst UTF-16 characters inline: 512
      /// characters is 1024 bytes here and 32 is 64 bytes for ModelName, so Generation starts at
      /// byte 1088.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
      public string DeviceInternalName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public string ModelName;
      public ushort Generation;
      /// <summary>
      /// With default packing Reserved1 is aligned to 4, leaving 2 padding bytes after Generation
      /// (offset 1092); the later fields sit at 1096, 1100, 1102 and 1104, for 1108 bytes in all.
      /// </summary>
      public uint Reserved1;
      public uint ModelID;
      public ushort Reserved2;
      public ushort PortType;
      public uint Reserved3;
    }

    // デバイスリストの定義
    public struct prDeviceList
    {
      /// <summary>
      /// NumList carries the entry count, but the marshalled DeviceInfo array reserves only one
      /// inline prDeviceInfoTable, so only the first entry comes through this field.
      /// </summary>
      public uint NumList;
     [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
      public  prDeviceInfoTable[] DeviceInfo;
    }

    // バージョン情報テーブルの定義
    [StructLayout( LayoutKind.Sequential,CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public struct prVerInfo
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
      public string ModuleName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public string Version;
    }

    // バージョン情報リスト定義
    [StructLayout( LayoutKind.Sequential,Pack=2)]
    public struct prDllsVerInfo
    {
      /// <summary>
      /// Pack=2 caps alignment at 2 bytes; Entry fills 4 bytes, so the single inline prVerInfo
      /// (1024 + 64 = 1088 bytes) starts at offset 4, for 1092 bytes in total.
      /// </summary>
      public uint Entry;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
      public prVerInfo[] VerInfo;
    }

    // ダウンロードの進捗状況取得の為のデータ型
    public struct prProgress
    {
      /// <summary>
      /// All eight fields are 4 bytes (the enum defaults to int), giving a 32-byte block in which
      /// lMessage says which stage the other fields describe.
      /// </summary>
      public PSRecType.prProgressMsg lMessage;
      public int lStatus;
      public uint lPercentComplete;
      public uint lOffset;
      public uint lLength;
      public uint lReserved;
      public uint lResLength;
      public uint pbData;
    }

    // ダウンロードのステータス
    public enum prProgressMsg
    {
      /// <summary>
      /// The codes are 1, 2 and 4 rather than consecutive, so each occupies its own bit.
      /// </summary>
      prMSG_DATA_HEADER = 1,
      prMSG_DATA = 2,
      prMSG_TERMINATION = 4
    }
    /// <summary>
    /// 1000 * 500 folds at compile time to 500,000, a decimal figure rather than a power of two.
    /// </summary>
    public const int TRANSFER_BUFFER_SIZE = 1000 * 500;
  }
}
