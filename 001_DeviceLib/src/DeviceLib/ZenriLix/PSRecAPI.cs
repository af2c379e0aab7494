/*
 * Declares the native interface to the camera SDK library PRSDK.dll: the status codes its
 * functions return, and the P/Invoke entry points used to start the SDK, list devices, open a
 * camera and drive it. Every import returns a uint status that callers compare with prOK, as the
 * device manager does after PR_StartSDK, PR_GetDeviceList and PR_FinishSDK. PR_CreateCameraObject
 * writes a camera handle through its ref parameter. That handle is what the connect, event,
 * release-control and property functions take. Two delegate types let native code call back into
 * managed code, one for events and one for file data progress.
 */
using System.Runtime.InteropServices;

namespace DeviceLib.ZenriLix
{
	/// <summary>
	/// This class provides a list of all defined constants. 
	/// </summary>
	public class PSRecConstants
	{
		/// <summary>
		/// PS-ReC SDK return and error codes
		/// </summary>
		public enum prError : uint
		{
			//error id mask 
			prERROR_COMPONENTID_MASK = 0x00F00000,
			/// <summary>
			/// A status splits into a component id in bits 20 to 23 and an error id in the low 16
			/// bits. For example, 0x00202005 AND 0x00F00000 gives 0x00200000, the PRSDK component
			/// id below, and 0x00202005 AND 0x0000FFFF gives 0x2005,
			/// prRESPONSE_OperationNotSupported.
			/// </summary>
			prERROR_ERRORID_MASK = 0x0000FFFF,
			//id storage 1MByte
			prERROR_PTP_COMPONENTID = 0x00100000,
			//id storage 1MByte
			prERROR_PRSDK_COMPONENTID = 0x00200000,
			//id storage 1MByte
			prERROR_WIA_STI_COMPONENTID = 0x00300000,
			//id storage 1MByte
			prERROR_WINDOWS_COMPONENTID = 0x00400000,
			//id storage 1MByte
			prERROR_COMIF_COMPONENTID = 0x00500000,

			/// <summary>
			/// Zero means success; each status check in the device manager compares the returned
			/// uint against this member cast to uint.
			/// </summary>
			prOK = 0x0000,
			/// <summary>
			/// Names the camera device uses for prOK and the two masks.
			/// </summary>
			prERR_NONE = prOK,
			prERR_COMPONENTNAME_MASK = prERROR_COMPONENTID_MASK,
			prERR_ERRORCODE_MASK = prERROR_ERRORID_MASK,
			/// <summary>
			/// The response codes 0x2000 to 0x2020 all fit inside the error id mask, so a status
			/// that also carries a component id in its upper bits must be masked before it can
			/// equal one of these members.
			/// </summary>
			prRESPONSE_Undefined = 0x2000,
			prRESPONSE_GeneralError = 0x2002,
			prRESPONSE_SessionNotOpen = 0x2003,
			prRESPONSE_InvalidTransactionID = 0x2004,
			prRESPONSE_OperationNotSupported = 0x2005,
			prRESPONSE_ParameterNotSupported = 0x2006,
			prRESPONSE_IncompleteTransfer = 0x2007,
			prRESPONSE_InvalidStorageID = 0x2008,
			prRESPONSE_InvalidObjectHandle = 0x2009,
			prRESPONSE_DevicePropNotSupported = 0x200A,
			prRESPONSE_InvalidObjectFormatCode = 0x200B,
			prRESPONSE_StoreFull = 0x200C,
			prRESPONSE_ObjectWriteProtected = 0x200D,
			prRESPONSE_StoreRead_Only = 0x200E,
			prRESPONSE_AccessDenied = 0x200F,
			prRESPONSE_NoThumbnailPresent = 0x2010,
			prRESPONSE_SelfTestFailed = 0x2011,
			prRESPONSE_PartialDeletion = 0x2012,
			prRESPONSE_StoreNotAvailable = 0x2013,
			prRESPONSE_SpecificationByFormatUnsupported = 0x2014,
			prRESPONSE_NoValidObjectInfo = 0x2015,
			prRESPONSE_InvalidCodeFormat = 0x2016,
			prRESPONSE_UnknownVendorCode = 0x2017,
			prRESPONSE_CaptureAlreadyTerminated = 0x2018,
			prRESPONSE_DeviceBusy = 0x2019,
			prRESPONSE_InvalidParentObject = 0x201A,
			prRESPONSE_InvalidDevicePropFormat = 0x201B,
			prRESPONSE_InvalidDevicePropValue = 0x201C,
			prRESPONSE_InvalidParameter = 0x201D,
			prRESPONSE_SessionAlreadyOpen = 0x201E,
			prRESPONSE_TransactionCancelled = 0x201F,
			prRESPONSE_SpecificationOfDestinationUnsupported = 0x2020,
			/// <summary>
			/// The extended responses start at 0xA000 and, like the range above, are error ids with
			/// no component bits set.
			/// </summary>
			prRESPONSE_Ex_Undefined = 0xA000,
			prRESPONSE_Ex_UnknownCommandReceived = 0xA001,
			prRESPONSE_Ex_MemAllocFailed = 0xA002,
			prRESPONSE_Ex_InternalError = 0xA003,
			prRESPONSE_Ex_DirIOError = 0xA004,
			prRESPONSE_Ex_RefusedByOtherProcess = 0xA005,
			prRESPONSE_Ex_CoverClosed = 0xA006,
			prRESPONSE_Ex_NoRelease = 0xA007,
			prRESPONSE_Ex_DeviceIsHot = 0xA008,
			prRESPONSE_Ex_LowBattery = 0xA009,
			prRESPONSE_Ex_AlreadyExit = 0xA00A,
			/// <summary>
			/// Members that share a value, such as prERR_NONE and prOK, are aliases of one value,
			/// so Enum.ToString on that value may print either name.
			/// </summary>
			prUNIMPLEMENTED = 0x00000001,
			prINTERNAL_ERROR = 0x00000002,
			prMEM_ALLOC_FAILED = 0x00000003,
			prMEM_FREE_FAILED = 0x00000004,
			prOPERATION_CANCELLED = 0x00000005,
			prINCOMPATIBLE_VERSION = 0x00000006,
			prNOT_SUPPORTED = 0x00000007,
			prUNEXPECTED_EXCEPTION = 0x00000008,
			prPROTECTION_VIOLATION = 0x00000009,
			prMISSING_SUBCOMPONENT = 0x0000000A,
			prSELECTION_UNAVAILABLE = 0x0000000B,
			prINVALID_PARAMETER = 0x00000021,
			prINVALID_HANDLE = 0x00000022,
			prINVALID_FN_CALL = 0x00000061,
			prWAIT_TIMEOUT_ERROR = 0x00000062,
			prINSUFFICIENT_BUFFER = 0x00000063,
			prEVENT_CALLBACK_EXIST = 0x00000064
		}
		/// <summary>
		/// The same codes as plain uint constants, so a returned status can be compared without
		/// casting an enum member; each value here matches the enum member of the same name.
		/// </summary>
		public const uint prOK								= 0x00000000;
		public const uint prUNIMPLEMENTED					= 0x00000001;
		public const uint prINTERNAL_ERROR					= 0x00000002;
		public const uint prMEM_ALLOC_FAILED				= 0x00000003;
		public const uint prMEM_FREE_FAILED					= 0x00000004;
		public const uint prOPERATION_CANCELLED				= 0x00000005;
		public const uint prINCOMPATIBLE_VERSION			= 0x00000006;
		public const uint prNOT_SUPPORTED					= 0x00000007;
		public const uint prUNEXPECTED_EXCEPTION			= 0x00000008;
		public const uint prPROTECTION_VIOLATION			= 0x00000009;
		public const uint prMISSING_SUBCOMPONENT			= 0x0000000A;
		public const uint prSELECTION_UNAVAILABLE			= 0x0000000B;
		public const uint prINVALID_PARAMETER				= 0x00000021;
		public const uint prINVALID_HANDLE					= 0x00000022;
		public const uint prINVALID_FN_CALL					= 0x00000061;
		public const uint prWAIT_TIMEOUT_ERROR				= 0x00000062;
		public const uint prINSUFFICIENT_BUFFER				= 0x00000063;
		public const uint prEVENT_CALLBACK_EXIST			= 0x00000064;
		public const uint prRESPONSE_Undefined				= 0x00002000;
		public const uint prRESPONSE_GeneralError			= 0x00002002;
		public const uint prRESPONSE_SessionNotOpen			= 0x00002003;
		public const uint prRESPONSE_InvalidTransactionID	= 0x00002004;
		public const uint prRESPONSE_OperationNotSupported	= 0x00002005;
		public const uint prRESPONSE_ParameterNotSupported	= 0x00002006;
		public const uint prRESPONSE_IncompleteTransfer		= 0x00002007;
		public const uint prRESPONSE_InvalidStorageID		= 0x00002008;
		public const uint prRESPONSE_InvalidObjectHandle	= 0x00002009;
		public const uint prRESPONSE_DevicePropNotSupported	= 0x0000200A;
		public const uint prRESPONSE_InvalidObjectFormatCode	= 0x0000200B;
		public const uint prRESPONSE_StoreFull				= 0x0000200C;
		public const uint prRESPONSE_ObjectWriteProtected	= 0x0000200D;
		public const uint prRESPONSE_StoreRead_Only			= 0x0000200E;
		public const uint prRESPONSE_AccessDenied			= 0x0000200F;
		public const uint prRESPONSE_NoThumbnailPresent		= 0x00002010;
		public const uint prRESPONSE_SelfTestFailed			= 0x00002011;
		public const uint prRESPONSE_PartialDeletion		= 0x00002012;
		public const uint prRESPONSE_StoreNotAvailable		= 0x00002013;
		public const uint prRESPONSE_SpecificationByFormatUnsupported		= 0x00002014;
		public const uint prRESPONSE_NoValidObjectInfo		= 0x00002015;
		public const uint prRESPONSE_InvalidCodeFormat		= 0x00002016;
		public const uint prRESPONSE_UnknownVendorCode		= 0x00002017;
		public const uint prRESPONSE_CaptureAlreadyTerminated		= 0x00002018;
		public const uint prRESPONSE_DeviceBusy				= 0x00002019;
		public const uint prRESPONSE_InvalidParentObject	= 0x0000201A;
		public const uint prRESPONSE_InvalidDevicePropFormat	= 0x0000201B;
		public const uint prRESPONSE_InvalidDevicePropValue	= 0x0000201C;
		public const uint prRESPONSE_InvalidParameter		= 0x0000201D;
		public const uint prRESPONSE_SessionAlreadyOpen		= 0x0000201E;
		public const uint prRESPONSE_TransactionCancelled	= 0x0000201F;
		public const uint prRESPONSE_SpecificationOfDestinationUnsupported	= 0x00002020;
		public const uint prRESPONSE_Ex_Undefined				= 0x0000A000;
		public const uint prRESPONSE_Ex_UnknownCommandReceived	= 0x0000A001;
		public const uint prRESPONSE_Ex_MemAllocFailed		= 0x0000A002;
		public const uint prRESPONSE_Ex_InternalError		= 0x0000A003;
		public const uint prRESPONSE_Ex_DirIOError			= 0x0000A004;
		public const uint prRESPONSE_Ex_RefusedByOtherProcess	= 0x0000A005;
		public const uint prRESPONSE_Ex_CoverClosed			= 0x0000A006;
		public const uint prRESPONSE_Ex_NoRelease			= 0x0000A007;
		public const uint prRESPONSE_Ex_DeviceIsHot			= 0x0000A008;
		public const uint prRESPONSE_Ex_LowBattery			= 0x0000A009;
		public const uint prRESPONSE_Ex_AlreadyExit			= 0x0000A00A;
	}
	/************************************************************************/
	/* Canon Camera SDK API functions                                                                       */
	/************************************************************************/
	public class PSRecAPI
	{
		/// <summary>
		/// Each import binds by EntryPoint to the named export of PRSDK_DLL; the library is loaded
		/// on the first call, so a DllNotFoundException or EntryPointNotFoundException appears at
		/// that call rather than when the class loads.
		/// </summary>
		[DllImport(PRSDK_DLL, EntryPoint="PR_StartSDK" )]
		public static extern uint				PR_StartSDK();
		/// <summary>
		/// Counterpart of PR_StartSDK; the device manager reaches it only through its End method.
		/// </summary>
		[DllImport(PRSDK_DLL, EntryPoint="PR_FinishSDK" )]
		public static extern uint				PR_FinishSDK();
		/// <summary>
		/// The size is passed by ref, so any value the native call writes into pBufferSize is
		/// visible to the caller after return; the structure is passed by reference as well.
		/// </summary>
		[DllImport(PRSDK_DLL, EntryPoint="PR_GetDllsVersion" )]
		public static extern uint				PR_GetDllsVersion(ref uint pBufferSize, ref PSRecType.prDllsVerInfo pDllVersion);
		/// <summary>
		/// The manager sets the size to 20480, passes a prDeviceList it allocated itself, and after
		/// the call reads NumList and DeviceInfo from that same structure.
		/// </summary>
		[DllImport(PRSDK_DLL, EntryPoint="PR_GetDeviceList" )]
		public static extern uint				PR_GetDeviceList(ref uint pBufferSize, ref PSRecType.prDeviceList pSourceInfo);
		/// <summary>
		/// Takes one entry of the device list and writes the new camera handle into pCameraHandle;
		/// that handle is the first argument of the camera calls below, and PR_DestroyCameraObject
		/// takes it back.
		/// </summary>
		[DllImport(PRSDK_DLL, EntryPoint="PR_CreateCameraObject" )]
		public static extern uint				PR_CreateCameraObject(ref PSRecType.prDeviceInfoTable pDeviceInfo, ref uint pCameraHandle);
		[DllImport(PRSDK_DLL, EntryPoint="PR_DestroyCameraObject" )]
		public static extern uint				PR_DestroyCameraObject(uint CameraHandle);

		//Camera event notification
		[DllImport(PRSDK_DLL, EntryPoint="PR_SetEventCallBack" )]
		public static extern uint				PR_SetEventCallBack( uint CameraHandle, uint Context, PR_EventCallbackFunction pSetEventCB );
		/// <summary>
		/// Native code gets a function pointer made from this delegate, so the caller must keep the
		/// delegate instance referenced until PR_ClearEventCallBack; once the garbage collector
		/// frees it, the pointer is no longer valid.
		/// </summary>
		public delegate uint PR_EventCallbackFunction( uint CameraHandle, uint Context, ref PSRecType.EVENT_GENERIC_CONTAINER pEventData );
		[DllImport(PRSDK_DLL, EntryPoint="PR_ClearEventCallBack" )]
		public static extern uint				PR_ClearEventCallBack( uint CameraHandle );

		//Camera connect, information acquisition
		[DllImport(PRSDK_DLL, EntryPoint="PR_ConnectCamera" )]
		public static extern uint				PR_ConnectCamera( uint CameraHandle );
		[DllImport(PRSDK_DLL, EntryPoint="PR_DisconnectCamera" )]
		public static extern uint				PR_DisconnectCamera( uint CameraHandle );
		/// <summary>
		/// pData is marked Out only, so the caller allocates the array and the native call fills
		/// it; nothing in it is sent to the call.
		/// </summary>
		[DllImport(PRSDK_DLL, EntryPoint="PR_GetDeviceInfo" )]
		public static extern uint				PR_GetDeviceInfo( uint CameraHandle, ref uint pBufferSize, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=0)] byte[] pData );
		
		// Release control
		[DllImport(PRSDK_DLL, EntryPoint="PR_InitiateReleaseControl" )]
		public static extern uint				PR_InitiateReleaseControl( uint CameraHandle );
		[DllImport(PRSDK_DLL, EntryPoint="PR_TerminateReleaseControl" )]
		public static extern uint				PR_TerminateReleaseControl( uint CameraHandle );
		[DllImport(PRSDK_DLL, EntryPoint="PR_RC_Release" )]
		public static extern uint				PR_RC_Release( uint CameraHandle );
		/// <summary>
		/// The callback receives the camera handle, object handle, context and a prProgress by
		/// reference; as with the event callback, the delegate must stay referenced for as long as
		/// native code may call it.
		/// </summary>
		[DllImport(PRSDK_DLL, EntryPoint="PR_RC_GetReleasedData" )]
		public static extern uint				PR_RC_GetReleasedData( uint CameraHandle, 
			uint ObjectHandle, PSRecType.prptpEventCode EventCode, uint TransSize, uint Context, prGetFileDataCB pGetFileDataCB);
		public delegate uint prGetFileDataCB( uint CameraHandle, uint ObjectHandle, uint Context, ref PSRecType.prProgress pProgress );
		
		// Camera property settings, etc.
		[DllImport(PRSDK_DLL, EntryPoint="PR_GetDevicePropDesc" )]
		public static extern uint				PR_GetDevicePropDesc( uint CameraHandle, 
			PSRecType.prptpDevicePropCode DevicePropCode, ref uint pBufferSize,
			[In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=0, ArraySubType=UnmanagedType.U1)] byte[] pDevicePropDesc );
		/// <summary>
		/// In, Out on the byte array means its contents are sent to the native call and any changes
		/// are seen by the caller afterwards; the buffer size travels by ref beside it.
		/// </summary>
		[DllImport(PRSDK_DLL, EntryPoint="PR_GetDevicePropValue" )]
		public static extern uint				PR_GetDevicePropValue( uint CameraHandle, PSRecType.prptpDevicePropCode DevicePropCode,
			ref uint pBufferSize, [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=100)] byte[] pDeviceProperty );
		/// <summary>
		/// DataSize is a plain uint here, not ref, so unlike the getters nothing is written back to
		/// it.
		/// </summary>
		[DllImport(PRSDK_DLL, EntryPoint="PR_SetDevicePropValue" )]
		public static extern uint				PR_SetDevicePropValue( uint CameraHandle, PSRecType.prptpDevicePropCode DevicePropCode, uint DataSize,
			[In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeConst=100)] byte[] pDeviceProperty );
				
		/// <summary>
		/// A const, so it can appear in the DllImport attributes above; changing it changes the
		/// library that every import loads.
		/// </summary>
		public const string		PRSDK_DLL					= "PRSDK.dll";
	}
}
