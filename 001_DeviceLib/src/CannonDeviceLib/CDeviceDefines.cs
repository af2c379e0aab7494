/*
 * Mirrors numeric codes from the Canon C interface as C# constants grouped into classes, so device
 * code can compare and pass the same raw values. Some groups also carry helpers that split a
 * packed event word or battery word with bit masks. Seven classes turn their constants into
 * readable text: severity, camera events, release events, battery, quality, image size and white
 * balance. In each of them, a private Hashtable instance field is filled in the instance
 * constructor, and a public static field builds one instance during type initialization and passes
 * its filled table to ElbeRen.BidirHashtable. Hashtable.Add throws on a repeated key, so two
 * constants with the same value must never both be added, or the first access to that class fails
 * with a TypeInitializationException.
 */
using System;

namespace CannonDeviceLib
{
	/*
		Common defines associated with the Canon C code.
		Some of the Canon C defines needed in C#.
	*/

	public class cdStreamError
	{
		/// <summary>
		/// Codes run from 0xA0 to 0xAC and each of the thirteen values is used once, so a returned
		/// stream error matches exactly one name; no text table is built for this group.
		/// </summary>
		public const uint cdSTREAM_ALREADY_OPEN		=0xA2;
		public const uint cdSTREAM_BAD_OPTIONS		=0xAB;
		public const uint cdSTREAM_CLOSE_ERROR		=0xA4;
		public const uint cdSTREAM_COULDNT_BEGIN_THREAD	=0xAA;
		public const uint cdSTREAM_END_OF_STREAM		=0xAC;
		public const uint cdSTREAM_IO_ERROR			=0xA0;
		public const uint cdSTREAM_NOT_OPEN			=0xA1;
		public const uint cdSTREAM_OPEN_ERROR		=0xA3;
		public const uint cdSTREAM_PERMISSION_ERROR		=0xA9;
		public const uint cdSTREAM_READ_ERROR		=0xA7;
		public const uint cdSTREAM_SEEK_ERROR		=0xA5;
		public const uint cdSTREAM_TELL_ERROR		=0xA6;
		public const uint cdSTREAM_WRITE_ERROR		=0xA8;
	}; /* cdStreamError */

	/// <summary>
	/// Progress stage codes run from 1 to 3: transfer is 1, convert 2 and development 3, so the
	/// order declared here is not numeric order.
	/// </summary>
	public class cdProgressStatus
	{
		public const uint cdSTATUS_CONVERT     = 0x00000002u;
		public const uint cdSTATUS_DEVELOPMENT = 0x00000003u;
		public const uint cdSTATUS_TRANSFER    = 0x00000001u;
	}; /* cdProgressStatus */
 
	public class cdEVENT_SPECIFIER
	{
		/// <summary>
		/// These masks split one event word into fields: bits 0 to 15 hold the event id, 16 to 19
		/// the severity, 20 to 26 a reserved field and bit 27 the specific flag; no helper here
		/// reads bits 28 to 31.
		/// </summary>
		public const uint cdEVENT_EVENTID_MASK   =	0x0000FFFFu;
		public const uint cdEVENT_ISSPECIFIC_MASK =	0x08000000u;
		public const uint cdEVENT_RESERVED_MASK  =	0x07F00000u;
		public const uint cdEVENT_SEVERITY_MASK  =	0x000F0000u;
	
		/// <summary>
		/// Each helper only masks and never shifts, so the severity keeps its bit position and can
		/// be compared directly with the cdEVENT_SEVERITY constants. Example: 0x08020005 gives
		/// ISSPECIFIC true, SEVERITY 0x00020000 (warning), RESERVEDID 0 and EVENTID 0x0005, which
		/// is cdEVENT_CONNECTION_TIME_OUT.
		/// </summary>
		public static bool cdEVENT_ISSPECIFIC(uint anEvent) {return   0 != (anEvent & cdEVENT_ISSPECIFIC_MASK);}
		public static uint cdEVENT_SEVERITY  (uint anEvent) {return anEvent & cdEVENT_SEVERITY_MASK;}
		public static uint cdEVENT_RESERVEDID(uint anEvent) {return anEvent & cdEVENT_RESERVED_MASK;}
		public static uint cdEVENT_EVENTID   (uint anEvent) {return anEvent & cdEVENT_EVENTID_MASK;}
	}; /* cdEVENT_SPECIFIER */

	public class cdEVENT_SEVERITY
	{
		/// <summary>
		/// Severity values sit in bits 16 to 19, the same bits as cdEVENT_SEVERITY_MASK, so they
		/// match the masked, unshifted result of cdEVENT_SPECIFIER.cdEVENT_SEVERITY.
		/// </summary>
		public const uint  cdEVENT_SEVERITY_NONE     =     0x00000000u;
		public const uint  cdEVENT_SEVERITY_INFO     =     0x00010000u;
		public const uint  cdEVENT_SEVERITY_SHUTDOWN =     0x00040000u;
		public const uint  cdEVENT_SEVERITY_WARNING  =     0x00020000u;

		/// <summary>
		/// Fills the text table with three of the four severity values: none, warning and shutdown;
		/// the info value has no entry here. Keys are boxed uint, and a Hashtable treats a boxed
		/// int or ushort holding the same number as a different key.
		/// </summary>
		public cdEVENT_SEVERITY()
		{cdEVENT_LIST_TEMP.Add(cdEVENT_SEVERITY_NONE,"none");
			cdEVENT_LIST_TEMP.Add(cdEVENT_SEVERITY_WARNING,"warning");
			cdEVENT_LIST_TEMP.Add(cdEVENT_SEVERITY_SHUTDOWN,"shutdown");
		}

		System.Collections.Hashtable cdEVENT_LIST_TEMP= new System.Collections.Hashtable();

		/// <summary>
		/// Instance field initializers run before the constructor body, so cdEVENT_LIST_TEMP
		/// already exists when the constructor adds to it and is full when it is passed here; the
		/// temporary instance itself is not kept.
		/// </summary>
		public static ElbeRen.BidirHashtable cdEVENT_LIST = new ElbeRen.BidirHashtable(new cdEVENT_SEVERITY().cdEVENT_LIST_TEMP);
	};
	


	/* info associated with events concerning the camera internals */
	public class cdEVENT_CAMERA_EVENTS
	{
		/* common events = 0x0000 to 0x0FFF */
		public const uint   cdEVENT_BATTERY_LEVEL_CHANGED		=      0x0001;
		/// <summary>
		/// All ids sit in the common range named above and fit in cdEVENT_EVENTID_MASK, so the uint
		/// returned by cdEVENT_SPECIFIER.cdEVENT_EVENTID has the same key type as the table built
		/// below.
		/// </summary>
		public const uint   cdEVENT_DIAL_CHANGE				=	0x0002;
		public const uint   cdEVENT_CONNECTION_TIME_OUT		=	0x0005;
		public const uint   cdEVENT_ACPOWER_CHANGED			=	0x0009;
		public const uint   cdEVENT_CF_GATE_CHANGED			=	0x0003;
		public const uint   cdEVENT_BATT_COVER_CHANGED		=	0x0004;
		public const uint   cdEVENT_CONNECTION_DISAPPEARED	= 0x000D;
		public const uint   cdEVENT_CHANGE_LOCK_STATUS		= 0x000F;
		public const uint   cdEVENT_UPDATE_CAMERA_CONDITIONS	= 0x000E;

		public const uint   cdEVENT_UNRECOVERABLE_ERROR		=	0x0006;
		public const uint   cdEVENT_UNKNOWN_COMMAND_RECEIVED	=	0x0007;
		public const uint	cdEVENT_RELEASE_PARAM_CHANGED = 0x0b;

		System.Collections.Hashtable cdEVENT_CAMERA_TEMP= new System.Collections.Hashtable();

		/// <summary>
		/// Adds one entry for each of the eleven constants, and all of their values are distinct,
		/// so no Add throws. A new constant needs its own Add here to get text, and its value must
		/// not already be in use.
		/// </summary>
		public cdEVENT_CAMERA_EVENTS ()
		{
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_BATTERY_LEVEL_CHANGED,"battery level changed");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_DIAL_CHANGE,"dial changed");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_CONNECTION_TIME_OUT,"connection time out");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_CF_GATE_CHANGED,"CF gate changed");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_BATT_COVER_CHANGED,"battery cover changed");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_CONNECTION_DISAPPEARED,"connection disappeared");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_CHANGE_LOCK_STATUS,"change lock status");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_UPDATE_CAMERA_CONDITIONS,"update camera conditions");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_UNRECOVERABLE_ERROR,"unrecoverable error");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_UNKNOWN_COMMAND_RECEIVED,"unknon command recived");
			cdEVENT_CAMERA_TEMP.Add(cdEVENT_RELEASE_PARAM_CHANGED,"release parameter changed");

		}
	
	
		public static ElbeRen.BidirHashtable cdEVENT_CAMERA_LIST = new ElbeRen.BidirHashtable(new cdEVENT_CAMERA_EVENTS().cdEVENT_CAMERA_TEMP);
	};

	public class cdEVENT_PARAM
	{
		/// <summary>
		/// Values overlap across meanings: both open states are 0, FILE_CREATED equals LOCK_TYPE1
		/// and FILE_REMOVED equals LOCK_TYPE2. A parameter value alone therefore does not say which
		/// constant it is, and it must be read together with the event that carried it.
		/// </summary>
		public const uint cdEVENT_PARAM_BATT_COVER_OPEN				= 0x00000000u;
		public const uint cdEVENT_PARAM_CF_GATE_OPEN                              = 0x00000000u;
		public const uint cdEVENT_PARAM_DISPLAY_PLAY_OR_NENU              = 0x01000000u;
		public const uint cdEVENT_PARAM_FILE_ATTRIBUTE_CHANGED       = 0x00000004u;
		public const uint cdEVENT_PARAM_FILE_CREATED                              = 0x00000001u;
		public const uint cdEVENT_PARAM_FILE_REMOVED                              = 0x00000002u;
		public const uint cdEVENT_PARAM_FORMATED                                       = 0x00000100u;
		/// <summary>
		/// The six lock types are separate single bits, from 0x01 to 0x20.
		/// </summary>
		public const uint cdEVENT_PARAM_LOCK_TYPE1                             = 0x00000001u;
		public const uint cdEVENT_PARAM_LOCK_TYPE2                             = 0x00000002u;
		public const uint cdEVENT_PARAM_LOCK_TYPE3                             = 0x00000004u;
		public const uint cdEVENT_PARAM_LOCK_TYPE4                             = 0x00000008u;
		public const uint cdEVENT_PARAM_LOCK_TYPE5                             = 0x00000010u;
		public const uint cdEVENT_PARAM_LOCK_TYPE6                             = 0x00000020u;
		public const uint cdEVENT_PARAM_PROCESSING_REC_OR_PREPARE_REC = 0x02000000u;
		public const uint cdEVENT_PARAM_PTP                                              = 0x00010000u;
	}; /* cdEVENT_PARAM */

	/* Events reported by the release mechanism */
   public class cdReleaseEvent
	{
		/// <summary>
		/// A single const statement declares every release event code: 0x0a, plus 0x1b to 0x21.
		/// cdRESEASE_EVENT_RELEASE_COMPLETE keeps that exact spelling, and the table below refers
		/// to it by that name.
		/// </summary>
		public const uint 
			cdRELEASE_EVENT_ABORT_PC_EVF                     = 0x20,
			cdRELEASE_EVENT_CAM_RELEASE_ON                   = 0x1e,
			cdRELEASE_EVENT_CHANGED_BY_UI                    = 0x1b,
			cdRELEASE_EVENT_ENABLE_PC_EVF                    = 0x21,
			cdRELEASE_EVENT_RELEASE_START                    = 0x1c,
			cdRELEASE_EVENT_RESET_HW_ERROR                   = 0x0a,
			cdRELEASE_EVENT_ROTATION_ANGLE_CHANGED           = 0x1f,
			cdRESEASE_EVENT_RELEASE_COMPLETE                 = 0x1d;

		System.Collections.Hashtable cdRELEASE_EVENT_LIST_TEMP= new System.Collections.Hashtable();
		/// <summary>
		/// Adds all eight release event codes. The keys are boxed uint, because the constants are
		/// uint even though they are written as small literals.
		/// </summary>
		public cdReleaseEvent()
		{
			cdRELEASE_EVENT_LIST_TEMP.Add(cdRELEASE_EVENT_RESET_HW_ERROR,"reset hw error");
			cdRELEASE_EVENT_LIST_TEMP.Add(cdRELEASE_EVENT_CHANGED_BY_UI,"changed by ui");
			cdRELEASE_EVENT_LIST_TEMP.Add(cdRELEASE_EVENT_RELEASE_START,"release start");
			cdRELEASE_EVENT_LIST_TEMP.Add(cdRESEASE_EVENT_RELEASE_COMPLETE,"release complete");
			cdRELEASE_EVENT_LIST_TEMP.Add(cdRELEASE_EVENT_CAM_RELEASE_ON,"cam release on");
			cdRELEASE_EVENT_LIST_TEMP.Add(cdRELEASE_EVENT_ROTATION_ANGLE_CHANGED,"rotation angle changed"); 
			cdRELEASE_EVENT_LIST_TEMP.Add(cdRELEASE_EVENT_ABORT_PC_EVF,"abort pc evf");
			cdRELEASE_EVENT_LIST_TEMP.Add(cdRELEASE_EVENT_ENABLE_PC_EVF,"enable pc evf"); 
		}
	
		public static ElbeRen.BidirHashtable cdRELEASE_EVENT_LIST = new ElbeRen.BidirHashtable(new cdReleaseEvent().cdRELEASE_EVENT_LIST_TEMP);
	};
	    public class cdEVENT_BATTERY
		{
			/// <summary>
			/// The battery word holds the kind in its top four bits (BATTERY_KIND_MASK) and the
			/// level in its bottom four (BATTERY_LEVEL_MASK). Example: 0x20000006 masks to kind
			/// 0x20000000, which is BATTERY_KIND_LI, and to level 6, which is BATTERY_LEVEL_NORMAL.
			/// </summary>
			public const uint BATTERY_KIND_AC                 =    0x10000000u;
			public const uint BATTERY_KIND_ALMN                =	0x50000000u;
			public const uint BATTERY_KIND_LI                  =	0x20000000u;
			public const uint BATTERY_KIND_MASK              =	0xF0000000u;
			public const uint BATTERY_KIND_NICD                =	0x40000000u;
			public const uint BATTERY_KIND_NIH                 =	0x30000000u;
			public const uint BATTERY_KIND_UNKNOWN       =	0x00000000u;
			public const uint BATTERY_LEVEL_LB                      = 2;
			public const uint BATTERY_LEVEL_MASK          =	0x0000000Fu;
			public const uint BATTERY_LEVEL_NORMAL       =  0x00000006u;
			public const uint BATTERY_LEVEL_SAFETY_LOW   =  0x00000003u;
			public const uint BATTERY_LEVEL_WEAK              =  0x00000004u;
			/// <summary>
			/// The status constants repeat the level values 6, 3 and 4, so they stay out of the
			/// text table; adding them to the same Hashtable would repeat keys and throw.
			/// </summary>
			public const uint BATTERY_STATUS_NORMAL    =  0x6;
			public const uint BATTERY_STATUS_SAFETY_LOW=  0x3;
			public const uint BATTERY_STATUS_WEAK          =  0x4;

			System.Collections.Hashtable cdEVENT_BATTERY_LIST_TEMP= new System.Collections.Hashtable();

			/// <summary>
			/// Puts the two masks in as entries beside the kinds and levels, and all twelve values
			/// are distinct, with kind 0 being BATTERY_KIND_UNKNOWN. Levels and kinds share one
			/// table, so a raw word has to be masked down to one field before it can match an
			/// entry.
			/// </summary>
			public cdEVENT_BATTERY ()
			{
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_LEVEL_MASK,"level mask");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_LEVEL_NORMAL,"level normal");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_LEVEL_WEAK,"level weak");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_LEVEL_SAFETY_LOW,"level safety low");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_LEVEL_LB,"level low battery");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_KIND_MASK,"kind mask");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_KIND_UNKNOWN,"kind unknown");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_KIND_AC,"kind AC");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_KIND_LI,"kind LI");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_KIND_NIH,"kind NIH");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_KIND_NICD,"kind NICD");
				cdEVENT_BATTERY_LIST_TEMP.Add(BATTERY_KIND_ALMN,"kind ALMN");
			}
		    /// <summary>
		    /// Returns only the low four level bits, so 0x20000006 gives 6. There is no matching
		    /// helper for the kind, which is read by masking with BATTERY_KIND_MASK.
		    /// </summary>
		    public static uint cdEVENT_BATTERYLEVELID(uint pData) {return pData & BATTERY_LEVEL_MASK;}

			public static ElbeRen.BidirHashtable cdEVENT_BATTERY_LIST = new ElbeRen.BidirHashtable(new cdEVENT_BATTERY().cdEVENT_BATTERY_LIST_TEMP);
		}
	    public class cdCompQuality
	{
		/* compression quality */
		public const ushort cdCOMP_QUALITY_ECONOMY         = 1;
		public const ushort cdCOMP_QUALITY_FINE             = 3;
		public const ushort cdCOMP_QUALITY_LOSSLESS       = 4;  
		public const ushort cdCOMP_QUALITY_NORMAL         = 2;
		/// <summary>
		/// RAW and LOSSLESS share the value 4, so only LOSSLESS has a table entry; adding RAW as
		/// well would repeat the key and throw during type initialization.
		/// </summary>
		public const ushort cdCOMP_QUALITY_RAW             = 4;
		public const ushort cdCOMP_QUALITY_SUPERFINE     = 5;
		public const ushort cdCOMP_QUALITY_UNKNOWN      = 0xFFFF;

		System.Collections.Hashtable cdQualitiesTemp = new System.Collections.Hashtable();
		/// <summary>
		/// Keys here are boxed ushort, unlike the uint keys of the event tables, so a lookup value
		/// must be a ushort to match in a Hashtable.
		/// </summary>
		public cdCompQuality()
		{
			cdQualitiesTemp.Add(cdCOMP_QUALITY_UNKNOWN,"Unknown");
			cdQualitiesTemp.Add(cdCOMP_QUALITY_ECONOMY ,"Economy");
			cdQualitiesTemp.Add(cdCOMP_QUALITY_NORMAL ,"Normal");
			cdQualitiesTemp.Add(cdCOMP_QUALITY_FINE ,"Fine");
			cdQualitiesTemp.Add(cdCOMP_QUALITY_LOSSLESS ,"Lossless(Raw)");
			cdQualitiesTemp.Add(cdCOMP_QUALITY_SUPERFINE ,"Superfine");
		}
	
		public static ElbeRen.BidirHashtable cdQualities = new ElbeRen.BidirHashtable( new cdCompQuality().cdQualitiesTemp);
	};

	public class cdImageSize
	{
		/// <summary>
		/// Image size codes are 0, 1, 2 and 5 to 7, with 0xFFFF for unknown; the constructor below
		/// gives each of these seven its own text entry.
		/// </summary>
		public const ushort cdIMAGE_SIZE_LARGE     =    0;
		public const ushort cdIMAGE_SIZE_MEDIUM   =    1;
		public const ushort cdIMAGE_SIZE_MEDIUM1 =     5;
		public const ushort cdIMAGE_SIZE_MEDIUM2 =     6;
		public const ushort cdIMAGE_SIZE_MEDIUM3 =     7;
		public const ushort cdIMAGE_SIZE_SMALL      =     2;
		public const ushort cdIMAGE_SIZE_UNKNOWN = 0xFFFF;

		System.Collections.Hashtable cdImageSizesTemp = new System.Collections.Hashtable();
		public cdImageSize()
		{
			cdImageSizesTemp.Add(cdIMAGE_SIZE_UNKNOWN,"Unknown");
			cdImageSizesTemp.Add(cdIMAGE_SIZE_LARGE ,"Large");
			cdImageSizesTemp.Add(cdIMAGE_SIZE_MEDIUM ,"Medium");
			cdImageSizesTemp.Add(cdIMAGE_SIZE_SMALL ,"Small");
			cdImageSizesTemp.Add(cdIMAGE_SIZE_MEDIUM1 ,"Medium1");
			cdImageSizesTemp.Add(cdIMAGE_SIZE_MEDIUM2 ,"Medium2");
			cdImageSizesTemp.Add(cdIMAGE_SIZE_MEDIUM3 ,"Medium3");
		}

		public static ElbeRen.BidirHashtable cdImageSizes = new ElbeRen.BidirHashtable(new cdImageSize().cdImageSizesTemp);



	};
	/* LightSource for white balance type */
	public class cdWBLightSrc
	{
		/// <summary>
		/// All twenty values are distinct and each one gets a table entry in the constructor.
		/// cdWB_INVALID is 0x7FFF, and cdWB_BY_POS is the single high bit 0x8000.
		/// </summary>
		public  const ushort cdWB_ATCAPTURE        = 0x00ff,/* "As Shot" Capture=255 */
			cdWB_AUTO                              = 0x0000,
			cdWB_BW                       = 0x0007,
			cdWB_BY_POS                      = 0x8000,
			cdWB_CLOUDY                    = 0x0002,
			cdWB_CUSTOM                    = 0x0006,
			cdWB_CUSTOM_1             = 0x000f,
			cdWB_CUSTOM_2             = 0x0010,
			cdWB_DAY_LIGHT             = 0x0001,
			cdWB_FLASH                     = 0x0005,
			cdWB_FLUORESCENT         = 0x0004,
			cdWB_FLUORESCENT_H  = 0x000e,
			cdWB_INVALID                   = 0x7FFF,
			cdWB_KELVIN                      = 0x0009,
			cdWB_PCSET1                     = 0x000a,
			cdWB_PCSET2                     = 0x000b,
			cdWB_PCSET3                     = 0x000c,
			cdWB_SHADE                    = 0x0008,
			cdWB_TUNGSTEN               = 0x0003,
			cdWB_USE_COEFFICIENT   = 0x0FFF;

		System.Collections.Hashtable cdWBLightSrcsTemp = new System.Collections.Hashtable();

		public cdWBLightSrc()
		{
			cdWBLightSrcsTemp.Add(cdWB_ATCAPTURE,"As shot value");
			cdWBLightSrcsTemp.Add(cdWB_BY_POS,"White Point position");
			cdWBLightSrcsTemp.Add(cdWB_USE_COEFFICIENT,"WB coefficient");
			cdWBLightSrcsTemp.Add(cdWB_INVALID ,"Invalid Value");

			cdWBLightSrcsTemp.Add(cdWB_AUTO ,"Auto");
			cdWBLightSrcsTemp.Add(cdWB_DAY_LIGHT ,"Daylight");
			cdWBLightSrcsTemp.Add(cdWB_CLOUDY ,"Cloudy");
			cdWBLightSrcsTemp.Add(cdWB_TUNGSTEN ,"Tungsten");
			cdWBLightSrcsTemp.Add(cdWB_FLUORESCENT ,"Fluorescent");
			cdWBLightSrcsTemp.Add(cdWB_FLASH ,"Flash");
			cdWBLightSrcsTemp.Add(cdWB_CUSTOM ,"Custom");
			cdWBLightSrcsTemp.Add(cdWB_BW ,"BW");
			cdWBLightSrcsTemp.Add(cdWB_SHADE ,"Shade for Type B  (and Type C)");
			cdWBLightSrcsTemp.Add(cdWB_KELVIN ,"Kelvin for Type B  (and Type C)");
			cdWBLightSrcsTemp.Add(cdWB_PCSET1 ,"PC Set1 for Type B");
			cdWBLightSrcsTemp.Add(cdWB_PCSET2 ,"PC Set2 for Type B");
			cdWBLightSrcsTemp.Add(cdWB_PCSET3 ,"PC Set3 for Type B");
			cdWBLightSrcsTemp.Add(cdWB_FLUORESCENT_H ,"Fluorescent H");
			cdWBLightSrcsTemp.Add(cdWB_CUSTOM_1 ,"Custom 1");
			cdWBLightSrcsTemp.Add(cdWB_CUSTOM_2 ,"Custom 2");
		}
	
	
		/// <summary>
		/// This table is published as cdWBTypeList, and its keys are boxed ushort values taken from
		/// the constants above.
		/// </summary>
		public static ElbeRen.BidirHashtable cdWBTypeList = new ElbeRen.BidirHashtable(new cdWBLightSrc().cdWBLightSrcsTemp);

	};
	
	/* cdReleaseControlCap */
	public class cdReleaseControlCap
	{
		/// <summary>
		/// These are single-bit capability flags, tested by ANDing a capability word with one
		/// constant and checking for a nonzero result; cdRELEASE_CONTROL_CAP_SUPPORT is bit 30.
		/// </summary>
		public const uint	cdRELEASE_CONTROL_CAP_ABORT_VIEWFINDER	= 0x00000008u;
		public const uint	cdRELEASE_CONTROL_CAP_AF_LOCK			= 0x00000010u;
		public const uint	cdRELEASE_CONTROL_CAP_SETPRM			= 0x00000002u;
		public const uint	cdRELEASE_CONTROL_CAP_SUPPORT			= 0x40000000u;
		public const uint	cdRELEASE_CONTROL_CAP_VIEWFINDER		= 0x00000004u;
		public const uint	cdRELEASE_CONTROL_CAP_ZOOM				= 0x00000001u;
	}


		/* shooting mode */
	public class cdShootingMode	
	{
		/// <summary>
		/// Codes fall in two bands, 0 to 7 and 101 to 126, with 65535 as the invalid value; no text
		/// table is built for shooting modes.
		/// </summary>
		public const ushort cdSHOOTING_MODE_A_DEP=                    5;
		public const ushort cdSHOOTING_MODE_AUTO=                    0;
		public const ushort cdSHOOTING_MODE_AV=                        3;
		public const ushort cdSHOOTING_MODE_BEACH=                   121; 
		public const ushort cdSHOOTING_MODE_BULB=                    7; 
		public const ushort cdSHOOTING_MODE_BW=                   111;
		public const ushort cdSHOOTING_MODE_DIGITAL_MACRO=   126; 
		public const ushort cdSHOOTING_MODE_FAR_SCENE=     102;
		public const ushort cdSHOOTING_MODE_FAST_SHUTTER=   103; 
		public const ushort cdSHOOTING_MODE_FIREWORKS=   120; 
		public const ushort cdSHOOTING_MODE_FLASH_OFF=   115; 
		public const ushort cdSHOOTING_MODE_FOLIAGE=   118;
		public const ushort cdSHOOTING_MODE_GRAY_SCALE=   106;
		public const ushort cdSHOOTING_MODE_INDOOR=   119; 
		public const ushort cdSHOOTING_MODE_INVALID=    65535;  // 0xFFFF
		public const ushort cdSHOOTING_MODE_KIDS_AND_PETS=   124;
		public const ushort cdSHOOTING_MODE_LONG_SHUTTER=   116; 
		public const ushort cdSHOOTING_MODE_M_DEP=                    6; 
		public const ushort cdSHOOTING_MODE_MACRO=   110;
		public const ushort cdSHOOTING_MODE_MANUAL=                    4; 
		public const ushort cdSHOOTING_MODE_MANUAL_2=   101;
		public const ushort cdSHOOTING_MODE_NEUTRAL=   114;
		public const ushort cdSHOOTING_MODE_NIGHT_SCENE=     105;
		public const ushort cdSHOOTING_MODE_NIGHT_SNAPSHOT=  125;
		public const ushort cdSHOOTING_MODE_PANFOCUS=   112;
		public const ushort cdSHOOTING_MODE_PORTRAIT=   108; 
		public const ushort cdSHOOTING_MODE_PROGRAM=                    1; 
		public const ushort cdSHOOTING_MODE_SEPIA=   107;
		public const ushort cdSHOOTING_MODE_SLOW_SHUTTER=   104;
		public const ushort cdSHOOTING_MODE_SNOW=   123 ;
		public const ushort cdSHOOTING_MODE_SPOT=   109;
		public const ushort cdSHOOTING_MODE_SUPER_MACRO=  117; 
		public const ushort cdSHOOTING_MODE_TV=                        2; 
		public const ushort cdSHOOTING_MODE_UNDERWATER=   122;
		public const ushort cdSHOOTING_MODE_VIVID=   113;
	}

	/* AF mode for EOS */
	public class cdFocusMode
	{
		/// <summary>
		/// The values 0, 1, 8 and 16 sit beside the group 0x1000 to 0x1002, and 0xFFFF marks
		/// unknown.
		/// </summary>
		public const ushort cdFOCUS_MODE_AI_FOCUS_AF =  0x1002;
		public const ushort cdFOCUS_MODE_AI_SERVO_AF =  0x1001;
		public const ushort cdFOCUS_MODE_CONTINUOUS_AF = 1;
		public const ushort cdFOCUS_MODE_MF =  8;
		public const ushort cdFOCUS_MODE_ONE_SHOT_AF = 0x1000;
		public const ushort cdFOCUS_MODE_PAN_FOCUS = 16;
		public const ushort cdFOCUS_MODE_SINGLE_AF = 0;
		public const ushort cdFOCUS_MODE_UNKNOWN = 0xFFFF;
	};
	

	/* AF Distance of EOS */
	public class cdAFDistance
	{
		/// <summary>
		/// Distances run from 0 to 10, with 0xff for not available. UNKNOWN is 2, which lies inside
		/// the normal range rather than being a high sentinel.
		/// </summary>
		public const ushort cdAF_DISTANCE_AUTO = 1;
		public const ushort cdAF_DISTANCE_CLOSE = 5;
		public const ushort cdAF_DISTANCE_CLOSE_UP = 3;
		public const ushort cdAF_DISTANCE_FAR = 7;
		public const ushort cdAF_DISTANCE_INFINITY = 0xa;
		public const ushort cdAF_DISTANCE_MANUAL = 0;
		public const ushort cdAF_DISTANCE_MIDDLE = 6;
		public const ushort cdAF_DISTANCE_NA = 0xff;
		public const ushort cdAF_DISTANCE_PAN_FOCUS = 8;
		public const ushort cdAF_DISTANCE_SUPER_MACRO = 9;
		public const ushort cdAF_DISTANCE_UNKNOWN = 2;
		public const ushort cdAF_DISTANCE_VERY_CLOSE = 4;
	};
	

	/* PhotoEffect of EOS */
	public class cdPhotoEffect 
	{
		/// <summary>
		/// MY_COLOR is 100, apart from the run 0 to 6, and 0xFFFF marks unknown.
		/// </summary>
		public const ushort cdPHOTO_EFFECT_BW = 5;
		public const ushort cdPHOTO_EFFECT_CUSTOM = 6;
		public const ushort cdPHOTO_EFFECT_LOW_SHARPENING = 3;
		public const ushort cdPHOTO_EFFECT_MY_COLOR = 100;
		public const ushort cdPHOTO_EFFECT_NEUTRAL = 2;
		public const ushort cdPHOTO_EFFECT_OFF = 0;
		public const ushort cdPHOTO_EFFECT_SEPIA = 4;
		public const ushort cdPHOTO_EFFECT_UNKNOWN = 0xFFFF;
		public const ushort cdPHOTO_EFFECT_VIVID = 1;
	};
	

	/* Flash mode */
	public class cdFlashMode
	{
		/// <summary>
		/// Flash mode codes run from 0 to 6, with 0xff for not available, even though the type is
		/// ushort.
		/// </summary>
		public const ushort cdFLASH_MODE_AUTO = 1;
		public const ushort cdFLASH_MODE_AUTO_PLUS_RED_EYE = 5;
		public const ushort cdFLASH_MODE_NA = 0xff;
		public const ushort cdFLASH_MODE_OFF = 0;
		public const ushort cdFLASH_MODE_ON = 2;
		public const ushort cdFLASH_MODE_ON_PLUS_RED_EYE = 6;
		public const ushort cdFLASH_MODE_RED_EYE = 3;
		public const ushort cdFLASH_MODE_SLOW_SYNC = 4;
	};
	/* compensation */
	public class cdCompensation
	{
		/// <summary>
		/// Codes fall as compensation rises: 24 is zero, and each full step is 8, a third step 3, a
		/// half step 4 and a two-thirds step 5. Example: +1.33 is 24 - 8 - 3 = 13, and -2.50 is 24
		/// + 16 + 4 = 44. The range runs from 0 (+3.00) to 48 (-3.00), with 0xff for not available.
		/// </summary>
		public const ushort cdCOMP_000_PLUS = 24;
		public const ushort cdCOMP_033_MINUS = 27;
		public const ushort cdCOMP_033_PLUS = 21;
		public const ushort cdCOMP_050_MINUS = 28;
		public const ushort cdCOMP_050_PLUS = 20;
		public const ushort cdCOMP_066_MINUS = 29;
		public const ushort cdCOMP_066_PLUS = 19;
		public const ushort cdCOMP_100_MINUS = 32;
		public const ushort cdCOMP_100_PLUS = 16;
		public const ushort cdCOMP_133_MINUS = 35;
		public const ushort cdCOMP_133_PLUS = 13;
		public const ushort cdCOMP_150_MINUS = 36;
		public const ushort cdCOMP_150_PLUS = 12;
		public const ushort cdCOMP_166_MINUS = 37;
		public const ushort cdCOMP_166_PLUS = 11;
		public const ushort cdCOMP_200_MINUS = 40;
		public const ushort cdCOMP_200_PLUS = 8;
		public const ushort cdCOMP_233_MINUS = 43;
		public const ushort cdCOMP_233_PLUS = 5;
		public const ushort cdCOMP_250_MINUS = 44;
		public const ushort cdCOMP_250_PLUS = 4;
		public const ushort cdCOMP_266_MINUS = 45;
		public const ushort cdCOMP_266_PLUS = 3;
		public const ushort cdCOMP_300_MINUS = 48;
		public const ushort cdCOMP_300_PLUS = 0;
		public const ushort cdCOMP_NA = 0xff;
	};


}/* namespace CannonDeviceLib */
