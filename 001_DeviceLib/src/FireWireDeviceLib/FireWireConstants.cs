/*
 * Defines camera error codes and FireWire format/mode pairs, and pairs each with a readable
 * description in a lookup table. Both nested classes build their table the same way. An instance
 * field holds a Hashtable and the constructor fills it. A static field then creates one throwaway
 * instance during type initialization and wraps that table in a BidirHashtable. PAR_STRUCT is a
 * separate record, laid out sequentially for marshaling.
 */
using System.Collections;
using System.Runtime.InteropServices;
using ElbeRen;

namespace FireWireDeviceLib
{
	public class FireWireConstants
	{
		public class error
		{
			public const int CAM_ERROR = -1; // General Error from the I/O subsystem, try GetLastError() to find out what.
			public const int CAM_ERROR_BUSY = 3; // The camera is acquiring or capturing images and whatever you tried to do would break it.
			public const int CAM_ERROR_FRAME_TIMEOUT = 6; // The call to AcquireImage() timed out; the current image buffer contains invalid data.
			public const int CAM_ERROR_INSUFFICIENT_RESOURCES = 4; // Usually happens when a GlobalAlloc fails, which is almost never.
			public const int CAM_ERROR_INVALID_VIDEO_SETTINGS = 2; // Somehow, you snuck invalid video settings into the system.
			public const int CAM_ERROR_NOT_INITIALIZED = 1; // You forget some required initialization function.
			public const int CAM_ERROR_PARAM_OUT_OF_RANGE = 5; // Some parameter you passed is out of range (usually NULL).
			public const int CAM_SUCCESS = 0;

			/// <summary>
			/// Only the constructor fills this table. It exists so the static ERROR_LIST
			/// initializer can take a fully populated table from a temporary instance.
			/// </summary>
			Hashtable ERROR_LIST_TEMP = new Hashtable();

			/// <summary>
			/// Runs once, during static initialization of error. The constructor reads only const
			/// fields, so the table is complete before it is wrapped.
			/// </summary>
			public static BidirHashtable ERROR_LIST = new BidirHashtable(new error().ERROR_LIST_TEMP);

			public error()
			{
				// Each code must be added only once. A repeated key makes Hashtable.Add throw
				// ArgumentException, and the first use of error would then fail with
				// TypeInitializationException.
				ERROR_LIST_TEMP.Add(error.CAM_SUCCESS, "The operation completed successfully");
				ERROR_LIST_TEMP.Add(error.CAM_ERROR, "General Error from the I/O subsystem, try GetLastError() to find out what.");
				ERROR_LIST_TEMP.Add(error.CAM_ERROR_NOT_INITIALIZED, "You forget some required initialization function.");
				ERROR_LIST_TEMP.Add(error.CAM_ERROR_INVALID_VIDEO_SETTINGS, "Somehow, you snuck invalid video settings into the system.");
				ERROR_LIST_TEMP.Add(error.CAM_ERROR_BUSY, "The camera is acquiring or capturing images and whatever you tried to do would break it.");
				ERROR_LIST_TEMP.Add(error.CAM_ERROR_INSUFFICIENT_RESOURCES, "Usually happens when a GlobalAlloc fails, which is almost never.");
				ERROR_LIST_TEMP.Add(error.CAM_ERROR_PARAM_OUT_OF_RANGE, "Some parameter you passed is out of range (usually NULL).");
				ERROR_LIST_TEMP.Add(error.CAM_ERROR_FRAME_TIMEOUT, "The call to AcquireImage() timed out; the current image buffer contains invalid data.");
			}
		}

		public class ImageFormat
		{
			/// <summary>
			/// As a struct holding only ints, its default Equals and GetHashCode compare field
			/// values, so new ImageType(1, 3) finds the same FORMAT_LIST entry as IMAGE_TYPE_10.
			/// </summary>
			public struct ImageType
			{
				public int IFormat;
				public int IMode;

				public ImageType(int format, int mode)
				{
					this.IFormat = format;
					this.IMode = mode;
				}
			}

			private Hashtable FORMAT_LIST_TEMP = new Hashtable();

			/// <summary>
			/// IMAGE_TYPE_0 to 6 are format 0, modes 0 to 6; 7 to 14 are format 1, modes 0 to 7; 15
			/// to 22 are format 2; 23 to 30 are format 7. The fields are sorted as text, so
			/// IMAGE_TYPE_10 follows IMAGE_TYPE_1.
			/// </summary>
			public static ImageType IMAGE_TYPE_0 = new ImageType(0, 0);

			public static ImageType IMAGE_TYPE_1 = new ImageType(0, 1);

			public static ImageType IMAGE_TYPE_10 = new ImageType(1, 3);

			public static ImageType IMAGE_TYPE_11 = new ImageType(1, 4);

			public static ImageType IMAGE_TYPE_12 = new ImageType(1, 5);

			public static ImageType IMAGE_TYPE_13 = new ImageType(1, 6);

			public static ImageType IMAGE_TYPE_14 = new ImageType(1, 7);

			public static ImageType IMAGE_TYPE_15 = new ImageType(2, 0);

			public static ImageType IMAGE_TYPE_16 = new ImageType(2, 1);

			public static ImageType IMAGE_TYPE_17 = new ImageType(2, 2);

			public static ImageType IMAGE_TYPE_18 = new ImageType(2, 3);

			public static ImageType IMAGE_TYPE_19 = new ImageType(2, 4);

			public static ImageType IMAGE_TYPE_2 = new ImageType(0, 2);

			public static ImageType IMAGE_TYPE_20 = new ImageType(2, 5);

			public static ImageType IMAGE_TYPE_21 = new ImageType(2, 6);

			public static ImageType IMAGE_TYPE_22 = new ImageType(2, 7);

			public static ImageType IMAGE_TYPE_23 = new ImageType(7, 0);

			public static ImageType IMAGE_TYPE_24 = new ImageType(7, 1);

			public static ImageType IMAGE_TYPE_25 = new ImageType(7, 2);

			public static ImageType IMAGE_TYPE_26 = new ImageType(7, 3);

			public static ImageType IMAGE_TYPE_27 = new ImageType(7, 4);

			public static ImageType IMAGE_TYPE_28 = new ImageType(7, 5);

			public static ImageType IMAGE_TYPE_29 = new ImageType(7, 6);

			public static ImageType IMAGE_TYPE_3 = new ImageType(0, 3);

			public static ImageType IMAGE_TYPE_30 = new ImageType(7, 7);

			public static ImageType IMAGE_TYPE_4 = new ImageType(0, 4);

			public static ImageType IMAGE_TYPE_5 = new ImageType(0, 5);

			public static ImageType IMAGE_TYPE_6 = new ImageType(0, 6);

			public static ImageType IMAGE_TYPE_7 = new ImageType(1, 0);

			public static ImageType IMAGE_TYPE_8 = new ImageType(1, 1);

			public static ImageType IMAGE_TYPE_9 = new ImageType(1, 2);

			/// <summary>
			/// This must stay after every IMAGE_TYPE field, because static initializers run in
			/// textual order. If it ran first, the constructor would add default (0, 0) keys
			/// repeatedly, Add would throw on the duplicate, and ImageFormat would fail to
			/// initialize.
			/// </summary>
			public static BidirHashtable FORMAT_LIST = new BidirHashtable(new ImageFormat().FORMAT_LIST_TEMP);

			public ImageFormat()
			{
				// Each key is the value a static field holds at that moment; for example
				// IMAGE_TYPE_10, which is (1, 3), maps to "1024x768  YUV(4:2:2)".
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_0, "160x120 YUV(4:4:4)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_1, "320x240 YUV(4:2:2)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_2, "640x480  YUV(4:1:1)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_3, "640x480  YUV(4:2:2)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_4, "640x480  RGB");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_5, "640x480  Mono (8-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_6, "640x480  Mono (16-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_7, "800x600  YUV(4:2:2)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_8, "800x600  RGB");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_9, "800x600  Mono (8-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_10, "1024x768  YUV(4:2:2)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_11, "1024x768  RGB");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_12, "1024x768  Mono (8-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_13, "800x600  Mono (16-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_14, "1024x768  Mono (16-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_15, "1280x960  YUV(4:2:2)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_16, "1280x960  RGB");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_17, "1280x960  Mono (8-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_18, "1600x1200  YUV(4:2:2)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_19, "1600x1200  RGB");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_20, "1600x1200  Mono (8-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_21, "1280x960  Mono (16-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_22, "1600x1200  Mono (16-bit)");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_23, "Partial Scan Selectable 0");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_24, "Partial Scan Selectable 1");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_25, "Partial Scan Selectable 2");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_26, "Partial Scan Selectable 3");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_27, "Partial Scan Selectable 4");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_28, "Partial Scan Selectable 5");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_29, "Partial Scan Selectable 6");
				FORMAT_LIST_TEMP.Add(IMAGE_TYPE_30, "Partial Scan Selectable 7");
			}

			/// <summary>
			/// Fields marshal in declared order, and by default each bool here marshals as a 4-byte
			/// Win32 BOOL rather than a single byte.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
			public struct PAR_STRUCT
			{
				public bool present;

				public bool manual;

				public bool autoset;

				public int min;

				public int max;

				public int value1;

				public int value2;

				public bool statusAutoManual;
			}
		}
	}
}
