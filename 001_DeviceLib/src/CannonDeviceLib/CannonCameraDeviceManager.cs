using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using ElbeRen;
using System.Windows.Forms;

namespace CannonDeviceLib
{
	/// <summary>
	/// Lists the SDK's cameras as devices. It owns the SDK session and one source handle, plus its
	/// viewfinder and callback state, which EndSDK releases.
	/// </summary>
	public class CannonCameraDeviceManager : CameraDeviceManager
	{
		uint m_hSource = 0;
		private uint m_hCallbackFunction = 0;
		private uint g_ReleaseCompleteMessage = 0;
		private uint g_AbortPCEVF = 0;
		private uint g_ReleaseOnMessage = 0;
		private uint g_ChangeByUI = 0;
		bool m_fVFEnd = false;
		private ArrayList tempCameraList;

		/// <summary>
		/// The SDK is started as soon as the manager is built, so constructing one needs the SDK to
		/// be available.
		/// </summary>
		public CannonCameraDeviceManager(String aName) : base(aName)
		{
			this.Start();
		}

		/// <summary>
		/// Enumerates the cameras the SDK can see and wraps each one as a CannonCameraDevice. SDK
		/// failures are logged, not thrown, and the list built so far is returned.
		/// </summary>
		public override ArrayList GetDevices()
		{
			uint err;
			ArrayList docs = new ArrayList();
			this.devices.Clear();
			this.cameraList.Clear();

			// This starts the SDK on every call, in addition to the start done in the constructor.
			this.StartSDK();
			try
			{			
				uint iHandle = 0;			
				// The enumeration must be reset before the count and items can be read. iHandle
				// stays valid until CDEnumDeviceRelease.
				err = cdAPI.CDEnumDeviceReset(1, ref iHandle);
				if (cdError.cdOK != err)
				{
					this.HandleError("CDEnumDeviceReset", err);
					// These early returns skip CDEnumDeviceRelease, so the enumeration handle
					// stays open after a failure. Any devices already added are still returned.
					return cameraList;
				}
					
				uint uiData = 0;
				err = cdAPI.CDGetDeviceCount(iHandle, ref uiData);
				if (cdError.cdOK != err)
				{					
					this.HandleError("CDGetDeviceCount", err);
					return cameraList;
				}

				// uiData is the count reported after the reset. CDEnumDeviceNext is called exactly
				// that many times, and zero cameras gives an empty pass.
				for(int i = 0; i < uiData; i ++)
				{
					cdType.cdSourceInfo info = new cdType.cdSourceInfo();

					err = cdAPI.CDEnumDeviceNext(iHandle, ref info);
					if (cdError.cdOK != err)
					{						
						this.HandleError("CDEnumDeviceNext", err);
						return cameraList;
					}
					//Add device to list
					this.devices.Add(info);
					// docs is filled but never returned.
					docs.Add(info.Name);
					CannonCameraDevice tempDev = new CannonCameraDevice(info.Name);
					// The device keeps the source info copied out of the enumeration, so it stays
					// usable after the handle is released.
					tempDev.PSourceInfo = info;
					tempDev.DeviceManagerName = this.managerName;
					this.cameraList.Add(tempDev);
				}
					

				err= cdAPI.CDEnumDeviceRelease(iHandle);
				if (cdError.cdOK != err)
				{					
					this.HandleError("CDEnumDeviceRelease", err);
					return cameraList;
				}

			}
			catch (Exception e)
			{
				// Exceptions are only logged. The caller still gets whatever cameraList holds at
				// that point.
				Console.WriteLine("Error " + e.ToString());
			}

		
			return this.cameraList;
			
		}
		#region Local functions

		/// <summary>
		/// Starts the SDK, asking for version 7.1.0, then logs the version the SDK actually
		/// reports.
		/// </summary>
		internal void StartSDK()
		{
			uint err;

			cdType.cdVersionInfo init;
			init = new cdType.cdVersionInfo();
			// The SDK reads Size to check the struct layout, so Size must match the marshalled
			// size of cdVersionInfo.
			init.Size				= Marshal.SizeOf(init);
			init.MajorVersion		= 7;
			init.MinorVersion		= 1;
			init.ReleaseVersion		= 0;
			// The version here is the one the caller asks for. The actual version is read back
			// below and overwrites init.
			err = cdAPI.CDStartSDK(ref init, 0);
			if (cdError.cdOK != err)
			{
				// Failures are only logged and execution continues, so later SDK calls can still
				// run without a started SDK.
				this.HandleError("CDStartSDK", err);
			}

			//To be sure...
			err = cdAPI.CDGetSDKVersion(ref init);
			if (cdError.cdOK != err)
			{
				// The label repeats "CDStartSDK" even though this failure comes from
				// CDGetSDKVersion.
				this.HandleError("CDStartSDK", err);
			}

			Console.WriteLine("Canon SDK started, Version: " + init.MajorVersion + "." + init.MinorVersion + "." + init.ReleaseVersion + " : " + init.chVersion);
		}

		/// <summary>
		/// Tears things down in reverse order: first the viewfinder, then release control, then the
		/// event callback, then the source. Each step runs only if its handle or flag is set, so a
		/// repeated call does nothing.
		/// </summary>
		internal void EndSDK()
		{
			uint err = 0;
				
			if(m_fVFEnd)
			{
				// The viewfinder must end before release control is exited on the same source.
				err=cdAPI.CDTermViewfinder(m_hSource);
				if(err!=cdError.cdOK)
					goto Error;
				m_fVFEnd=false;
			}
			if(m_hSource>0)
			{
				err=cdAPI.CDExitReleaseControl(m_hSource);
				if(err!=cdError.cdOK) 
					goto Error;
				
				if(m_hCallbackFunction>0)
				{
					// The callback has to be unregistered while m_hSource is still open, before
					// CDCloseSource is called.
					err=cdAPI.CDUnregisterEventCallbackFunction(m_hSource,m_hCallbackFunction);
					if(err!=cdError.cdOK) 
						goto Error;
				
					m_hCallbackFunction=0;
				}

				err=cdAPI.CDCloseSource(m_hSource);
				if(err!=cdError.cdOK) 
					goto Error;
				
				// Zeroing the handle is what stops a second call from closing it again.
				m_hSource=0;
			}
			return;
// On the first failure this runs the remaining teardown steps without checking their results, so
// the handles are cleared even if the camera stops responding. Steps that already succeeded are
// attempted a second time.
Error:
			System.Console.WriteLine("EndSDK error: " + err.ToString());
				
			if(m_fVFEnd)
			{
				cdAPI.CDTermViewfinder(m_hSource);
				m_fVFEnd=false;
			} 
			if(m_hSource>0)
			{
				cdAPI.CDExitReleaseControl(m_hSource);
			
				if(m_hCallbackFunction>0)
				{
					cdAPI.CDUnregisterEventCallbackFunction(m_hSource,m_hCallbackFunction);
					m_hCallbackFunction=0;
				}
					
				cdAPI.CDCloseSource(m_hSource);	
				m_hSource=0;
			}
		}

		/// <summary>
		/// Logs the failing call's name with the code in hex, then the readable text from
		/// CannonCameraDevice.errorHandler.
		/// </summary>
		private void HandleError(string _s, uint _err)
		{
			Console.WriteLine("Error! "+_s+" "+_err.ToString("X"));
			Console.WriteLine(CannonCameraDevice.errorHandler(_err));
		}

		#endregion

		private void Start()
		{
			StartSDK();
		}


		/// <summary>
		/// Public wrapper for EndSDK. Call it once you are done with every device from this
		/// manager.
		/// </summary>
		public void End()
		{
			EndSDK();
		}



	}

	/// <summary>
	/// Holds the SDK's return codes. A code is made of a flag bit, a component ID and a 16-bit
	/// error number, and cdERROR_LIST maps these codes to readable text.
	/// </summary>
	public class cdError
	{

		/// <summary>
		/// Event representing a capture time out has occured at the shooting destination.
		/// </summary>
		public const uint cdCAPTURE_ALREADY_TERMINATED = 0x00002018;

		/// <summary>
		/// 通信バッファフル
		/// </summary>
		public const uint cdCOMM_BUFFER_FULL = 0x000000C3;

		/// <summary>
		/// Incompatible device.
		/// </summary>
		public const uint cdCOMM_DEVICE_INCOMPATIBLE = 0x000000C2;

		/// <summary>
		/// Communication error occured with a camera device.
		/// </summary>
		public const uint cdCOMM_DISCONNECTED = 0x000000C1;

		/// <summary>
		/// カメラとの通信ポートが使用中
		/// </summary>
		public const uint cdCOMM_PORT_IS_IN_USE = 0x000000C0;

		/// <summary>
		/// カメラとの通信でBUSERR
		/// </summary>
		public const uint cdCOMM_USB_BUS_ERR = 0x000000C4;

		/// <summary>
		/// 装置が使用中です
		/// </summary>
		public const uint cdDEVICE_BUSY = 0x00000081;

		/// <summary>
		/// Image file writing rate changed
		/// </summary>
		public const uint cdDEVICE_CF_GATE_CHANGED = 0x00000089;

		/// <summary>
		/// Mode dial changed to non-shootable position (Canon internal).
		/// </summary>
		public const uint cdDEVICE_DIAL_CHANGED = 0x0000008a;

		/// <summary>
		/// HDD故障
		/// </summary>
		public const uint cdDEVICE_DISK_ERROR = 0x00000088;

		/// <summary>
		/// 重大エラー(このエラーを返した装置は使用不可)
		/// </summary>
		public const uint cdDEVICE_EMERGENCY = 0x00000083;

		public const uint cdDEVICE_INTERNAL_ERROR = 0x00000085;

		/// <summary>
		/// 装置からの返事不正
		/// </summary>
		public const uint cdDEVICE_INVALID = 0x00000082;

		public const uint cdDEVICE_INVALID_PARAMETER = 0x00000086;

		/// <summary>
		/// 内部メモリーフル
		/// </summary>
		public const uint cdDEVICE_MEMORY_FULL = 0x00000084;

		/// <summary>
		/// CFがない
		/// </summary>
		public const uint cdDEVICE_NO_DISK = 0x00000087;

		/// <summary>
		/// 装置が存在しない
		/// </summary>
		public const uint cdDEVICE_NOT_FOUND = 0x00000080;

		/// <summary>
		/// Device not installed.
		/// </summary>
		public const uint cdDEVICE_NOT_INSTALLED = 0x0000008b;

		/// <summary>
		/// USB デバイスが正常に初期化されていなかった可能性があります。ケーブルの抜き差しをしてください。 
		/// </summary>
		public const uint cdDEVICE_NOT_LAUNCHED = 0x000000e4;

		/// <summary>
		/// Device not released.
		/// </summary>
		public const uint cdDEVICE_NOT_RELEASED = 0x0000008d;

		/// <summary>
		/// Device stay awake.
		/// </summary>
		public const uint cdDEVICE_STAY_AWAKE = 0x0000008c;

		/// <summary>
		/// The property unsupported by the device.
		/// </summary>
		public const uint cdDEVICEPROP_NOT_SUPPORTED = 0x0000200a;

		/// <summary>
		/// The directory entry already exists.
		/// </summary>
		public const uint cdDIR_ENTRY_EXISTS = 0x00000043;

		/// <summary>
		/// The entry not found in directory.
		/// </summary>
		public const uint cdDIR_ENTRY_NOT_FOUND = 0x00000042;

		/// <summary>
		/// IO error on directory open.
		/// </summary>
		public const uint cdDIR_IO_ERROR = 0x00000041;

		/// <summary>
		/// Target directory not empty.
		/// </summary>
		public const uint cdDIR_NOT_EMPTY = 0x00000044;

		/// <summary>
		/// Directory not found.
		/// </summary>
		public const uint cdDIR_NOT_FOUND = 0x00000040;

		/// <summary>
		/// 指定したプロパティは存在しない。(Dataの型の最大値と一致)
		/// </summary>
		public const uint cdENUM_NA = 0x000000f0;

		/// <summary>
		/// The component IDs are whole values, not flags. Compare them with the result of
		/// getErrorComponentID rather than testing bits.
		/// </summary>
		public const uint cdERROR_CDSDK_COMPONENTID = 0x0c000000;

		public const uint cdERROR_CLIENT_COMPONENTID = 0x01000000;

		public const uint cdERROR_COLOR_MAPPING_COMPONENTID = 0x07000000;

		/// <summary>
		/// Component IDs occupy bits 24 to 30. Every *_COMPONENTID constant must fall within this
		/// mask.
		/// </summary>
		public const uint cdERROR_COMPONENTID_MASK = 0x7F000000;

		/// <summary>
		/// The error number lives in the low 16 bits. Bits 16 to 23 are covered by
		/// cdERROR_RESERVED_MASK.
		/// </summary>
		public const uint cdERROR_ERRORID_MASK = 0x0000FFFF;

		public const uint cdERROR_HLSDK_COMPONENTID = 0x03000000;

		/// <summary>
		/// A set top bit means the code is specific to one operation; isErrorSpecific tests it.
		/// </summary>
		public const uint cdERROR_ISSPECIFIC_MASK = 0x80000000;

		public const uint cdERROR_IWRAP_COMPONENTID = 0x0a000000;

		public const uint cdERROR_LLSDK_COMPONENTID = 0x02000000;

		public const uint cdERROR_PICTURE_COLLECTION_COMPONENTID = 0x08000000;

		public const uint cdERROR_PROPERTY_PARSING_COMPONENTID = 0x04000000;

		public const uint cdERROR_PSUSD_COMPONENTID = 0x0B000000;

		public const uint cdERROR_RDSDK_COMPONENTID = 0x0D000000;

		/// <summary>
		/// 未定義(将来の発生に備える)
		/// </summary>
		public const uint cdERROR_RESERVED_MASK = 0x00FF0000;

		public const uint cdERROR_SETUP_COMPONENTID = 0x09000000;

		public const uint cdERROR_VIEW_DECODING_COMPONENTID = 0x06000000;

		public const uint cdERROR_VIEW_DEVELOPMENT_COMPONENTID = 0x05000000;

		/// <summary>
		/// Attempted creation of already-existent file disabled.
		/// </summary>
		public const uint cdFILE_ALREADY_EXISTS = 0x0000002b;

		/// <summary>
		/// Error encountered on file close.
		/// </summary>
		public const uint cdFILE_CLOSE_ERROR = 0x00000024;

		/// <summary>
		/// The data format is invalid.
		/// </summary>
		public const uint cdFILE_DATA_CORRUPT = 0x0000002d;

		/// <summary>
		/// Disk full error during write operation.
		/// </summary>
		public const uint cdFILE_DISK_FULL_ERROR = 0x0000002a;

		/// <summary>
		/// The file format unsupported.
		/// </summary>
		public const uint cdFILE_FORMAT_UNRECOGNIZED = 0x0000002c;

		/// <summary>
		/// I/O error.
		/// </summary>
		public const uint cdFILE_IO_ERROR = 0x00000020;

		public const uint cdFILE_NAMING_NA = 0x0000002e;

		/// <summary>
		/// File not found.
		/// </summary>
		public const uint cdFILE_NOT_FOUND = 0x00000022;

		/// <summary>
		/// Error on file open.
		/// </summary>
		public const uint cdFILE_OPEN_ERROR = 0x00000023;

		/// <summary>
		/// Permission denied.
		/// </summary>
		public const uint cdFILE_PERMISSION_ERROR = 0x00000029;

		/// <summary>
		/// Error on file read.
		/// </summary>
		public const uint cdFILE_READ_ERROR = 0x00000027;

		/// <summary>
		/// Error on file seek.
		/// </summary>
		public const uint cdFILE_SEEK_ERROR = 0x00000025;

		/// <summary>
		/// Error on file tell.
		/// </summary>
		public const uint cdFILE_TELL_ERROR = 0x00000026;

		/// <summary>
		/// Too many open files. No more files can be opened.
		/// </summary>
		public const uint cdFILE_TOO_MANY_OPEN = 0x00000021;

		/// <summary>
		/// Error on file write.
		/// </summary>
		public const uint cdFILE_WRITE_ERROR = 0x00000028;

		/// <summary>
		/// Specified object handle is not exist.
		/// </summary>
		public const uint cdHANDLE_NOT_FOUND = 0x000000f2;

		/// <summary>
		/// API incompatible with DLL version.
		/// </summary>
		public const uint cdINCOMPATIBLE_VERSION = 0x00000006;

		/// <summary>
		/// The transmitted data is inadequate.
		/// </summary>
		public const uint cdINCOMPLETE_TRANSFER = 0x00002007;

		/// <summary>
		/// 内部エラー発生
		/// </summary>
		public const uint cdINTERNAL_ERROR = 0x00000002;

		/// <summary>
		/// The object code format is invalid.
		/// </summary>
		public const uint cdINVALID_CODE_FORMAT = 0x00002016;

		/// <summary>
		/// The device property format unsupported.
		/// </summary>
		public const uint cdINVALID_DEVICEPROP_FORMAT = 0x0000201b;

		/// <summary>
		/// The device property value unsupported.
		/// </summary>
		public const uint cdINVALID_DEVICEPROP_VALUE = 0x0000201c;

		/// <summary>
		/// Invalid request for function call.
		/// </summary>
		public const uint cdINVALID_FN_CALL = 0x000000f1;

		/// <summary>
		/// 関数ポインタが不正です (pointer to function is invalid).
		/// </summary>
		public const uint cdINVALID_FN_POINTER = 0x00000065;

		/// <summary>
		/// Specified object handle is invalid.
		/// </summary>
		public const uint cdINVALID_HANDLE = 0x00000061;

		/// <summary>
		/// Invalid session id or task id.
		/// </summary>
		public const uint cdINVALID_ID = 0x000000f3;

		/// <summary>
		/// Specified index is out of range.
		/// </summary>
		public const uint cdINVALID_INDEX = 0x00000063;

		/// <summary>
		/// Invalid length for specified data.
		/// </summary>
		public const uint cdINVALID_LENGTH = 0x00000064;

		/// <summary>
		/// The objectformatcode unsupported.
		/// </summary>
		public const uint cdINVALID_OBJECTFORMATCODE = 0x0000200b;

		/// <summary>
		/// Parameter invalid for the operation.
		/// </summary>
		public const uint cdINVALID_PARAMETER = 0x00000060;

		/// <summary>
		/// The AssociationInfo passed in to the object specification is invalid.
		/// </summary>
		public const uint cdINVALID_PARENTOBJECT = 0x0000201a;

		/// <summary>
		/// 不正なポインタが指定された (argument is invalid).
		/// </summary>
		public const uint cdINVALID_POINTER = 0x00000062;

		/// <summary>
		/// 引数(sort_fn)が不正です。
		/// </summary>
		public const uint cdINVALID_SORT_FN = 0x00000066;

		/// <summary>
		/// The storage id supported by no device.
		/// </summary>
		public const uint cdINVALID_STRAGEID = 0x00002008;

		/// <summary>
		/// 不正なtransactionidが通知された
		/// </summary>
		public const uint cdINVALID_TRANSACTIONID = 0x00002004;

		/// <summary>
		/// この値未満がCDSDK内で利用済みの値
		/// </summary>
		public const uint cdLAST_GENERIC_ERROR_PLUS_ONE = 0x000000f5;

		/// <summary>
		/// Lens protect cap closed.
		/// </summary>
		public const uint cdLENS_COVER_CLOSE = 0x0000a006;

		/// <summary>
		/// 内部メモリアロケーションに失敗 (allocate memory failed).
		/// </summary>
		public const uint cdMEM_ALLOC_FAILED = 0x00000003;

		/// <summary>
		/// 内部メモリ解放に失敗 (free memory failed).
		/// </summary>
		public const uint cdMEM_FREE_FAILED = 0x00000004;

		/// <summary>
		/// サブコンポーネントのエラー (required sub component not be found)
		/// </summary>
		public const uint cdMISSING_SUBCOMPONENT = 0x0000000a;

		/// <summary>
		/// No valid objectinfo found.
		/// </summary>
		public const uint cdNO_VALID_OBJECTINFO = 0x00002015;

		/// <summary>
		/// リクエストされた機能はサポートしていない (requested feature unsupported).
		/// </summary>
		public const uint cdNOT_SUPPORTED = 0x00000007;

		/// <summary>
		/// 正常終了 (成功しました)
		/// </summary>
		public const uint cdOK = 0x00000000;
		/// <summary>
		/// Names the camera device compares results with: the same codes as cdOK, cdENUM_NA and
		/// cdDEVICE_NOT_FOUND.
		/// </summary>
		public const uint CD_OK = cdOK;
		public const uint CD_ERROR_NOMOREDATA = cdENUM_NA;
		public const uint CD_ERROR_NODEVICE = cdDEVICE_NOT_FOUND;

		/// <summary>
		/// 処理がキャンセルされた
		/// </summary>
		public const uint cdOPERATION_CANCELLED = 0x00000005;

		/// <summary>
		/// Specified operation refused by the device.
		/// </summary>
		public const uint cdOPERATION_REFUSED = 0x0000a005;

		public const uint cdPARTIAL_DELETION = 0x00002012;

		/// <summary>
		/// プロパティ不一致で失敗
		/// </summary>
		public const uint cdPROPERTIES_MISMATCH = 0x00000051;

		public const uint cdPROPERTIES_NOT_LOADED = 0x00000053;

		public const uint cdPROPERTIES_UNAVAILABLE = 0x00000050;

		/// <summary>
		/// The authentication key not approved.
		/// </summary>
		public const uint cdPROTECTION_VIOLATION = 0x00000009;

		/// <summary>
		/// 選択された機能は利用できない (selected feature unavailable).
		/// </summary>
		public const uint cdSELECTION_UNAVAILABLE = 0x0000000b;

		/// <summary>
		/// DeviceProperty 'SelfTest timer' is not set.
		/// </summary>
		public const uint cdSELF_TEST_FAILED = 0x00002011;

		/// <summary>
		/// 既にセッションが開かれている
		/// </summary>
		public const uint cdSESSION_ALREADY_OPEN = 0x0000201e;

		/// <summary>
		/// The session not opened.
		/// </summary>
		public const uint cdSESSION_NOT_OPEN = 0x00002003;

		/// <summary>
		/// The specification by format unsupported.
		/// </summary>
		public const uint cdSPECIFICATION_BY_FORMAT_UNSUPPORTED = 0x00002014;

		///<summary>
		///指定された送信先がサポートしていない
		///</summary>
		public const uint cdSPECIFICATION_OF_DESTINATION_UNSUPPORTED = 0x00002020;

		/// <summary>
		/// STI error creating PTP Device.
		///</summary>
		public const uint cdSTI_DEVICE_CREATE_ERROR = 0x000000e2;

		/// <summary>
		/// STI error releasing PTP Device.
		/// </summary>
		public const uint cdSTI_DEVICE_RELEASE_ERROR = 0x000000e3;

		/// <summary>
		/// STI internal error.
		/// </summary>
		public const uint cdSTI_INTERNAL_ERROR = 0x000000e1;

		/// <summary>
		/// A STI yet-to-be-interpreted error.
		/// </summary>
		public const uint cdSTI_UNKNOWN_ERROR = 0x000000e0;

		/// <summary>
		/// Stream already open error.
		/// </summary>
		public const uint cdSTREAM_ALREADY_OPEN = 0x000000a2;

		/// <summary>
		/// The stream option unsupported.
		/// </summary>
		public const uint cdSTREAM_BAD_OPTIONS = 0x000000ab;

		/// <summary>
		/// Error encountered on stream close.
		/// </summary>
		public const uint cdSTREAM_CLOSE_ERROR = 0x000000a4;

		/// <summary>
		/// The stream thread starting error occurred.
		/// </summary>
		public const uint cdSTREAM_COULDNT_BEGIN_THREAD = 0x000000aa;

		/// <summary>
		/// End of file reached.
		/// </summary>
		public const uint cdSTREAM_END_OF_STREAM = 0x000000ac;

		/// <summary>
		/// IO failed or timed out in some manner.
		/// </summary>
		public const uint cdSTREAM_IO_ERROR = 0x000000a0;

		/// <summary>
		/// Unable to perform function due to lack of open file.
		/// </summary>
		public const uint cdSTREAM_NOT_OPEN = 0x000000a1;

		/// <summary>
		/// Error on open attempt.
		/// </summary>
		public const uint cdSTREAM_OPEN_ERROR = 0x000000a3;

		/// <summary>
		/// Stream permission error.
		/// </summary>
		public const uint cdSTREAM_PERMISSION_ERROR = 0x000000a9;

		/// <summary>
		/// Error on read from stream.
		/// </summary>
		public const uint cdSTREAM_READ_ERROR = 0x000000a7;

		/// <summary>
		/// Error on seek within stream.
		/// </summary>
		public const uint cdSTREAM_SEEK_ERROR = 0x000000a5;

		/// <summary>
		/// Error querying stream pointer.
		/// </summary>
		public const uint cdSTREAM_TELL_ERROR = 0x000000a6;

		/// <summary>
		/// Error on write to file.
		/// </summary>
		public const uint cdSTREAM_WRITE_ERROR = 0x000000a8;

		/// <summary>
		/// Transaction aborted due to STI Busy timeout.
		/// </summary>
		public const uint cdTRANSACTION_CANCELLED = 0x0000201f;

		/// <summary>
		/// 想定していない例外が内部で発生
		/// </summary>
		public const uint cdUNEXPECTED_EXCEPTION = 0x00000008;

		/// <summary>
		/// 未実装エラー　下位のSDK等でサポートされてない (function is not implemented).
		/// </summary>
		public const uint cdUNIMPLEMENTED = 0x00000001;

		/// <summary>
		/// Unknown command.
		/// </summary>
		public const uint cdUNKNOWN_COMMAND = 0x0000a001;

		/// <summary>
		/// The vender operation unsupported.
		/// </summary>
		public const uint cdUNKNOWN_VENDER_CODE = 0x00002017;

		/// <summary>
		/// cdUSB_DEVICE_LOCKのエリーエラー時に格納される。通常のアプリケーションにおいてで当該エラーが格納される事は無い。
		/// </summary>
		public const uint cdUSB_DEVICE_LOCK_ERROR = 0x000000d0;

		/// <summary>
		/// 通常のアプリケーションにおいてで当該エラーが格納される事は無い。
		/// </summary>
		public const uint cdUSB_DEVICE_UNLOCK_ERROR = 0x000000d1;

		/// <summary>
		/// This code has no summary, but the table still gives it a readable name.
		/// </summary>
		public const uint cdWAIT_TIMEOUT_ERROR = 0x000000F4;

		/// <summary>
		/// エラーコード一覧(上記の定義と対になるもの)
		/// </summary>
		Hashtable cdERROR_LIST_TEMP = new Hashtable();

		/// <summary>
		/// Hashtable.Add throws on a duplicate key, so every code added here must be distinct.
		/// Adding a constant that shares a value with an existing one makes this constructor throw,
		/// and that aborts the static initialiser of cdERROR_LIST.
		/// </summary>
		public cdError()
		{
			this.cdERROR_LIST_TEMP.Add(cdOK, "ok (no error)");
			this.cdERROR_LIST_TEMP.Add(cdERROR_CLIENT_COMPONENTID, "client componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_LLSDK_COMPONENTID, "llsdk componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_HLSDK_COMPONENTID, "hlsdk componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_PROPERTY_PARSING_COMPONENTID, "property parsing componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_VIEW_DEVELOPMENT_COMPONENTID, "view development componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_VIEW_DECODING_COMPONENTID, "view decoding componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_COLOR_MAPPING_COMPONENTID, "color mapping componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_PICTURE_COLLECTION_COMPONENTID, "picture collection componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_SETUP_COMPONENTID, "setup componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_IWRAP_COMPONENTID, "iwrap componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_PSUSD_COMPONENTID, "psusd componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_CDSDK_COMPONENTID, "cdsdk componentid");
			this.cdERROR_LIST_TEMP.Add(cdERROR_RDSDK_COMPONENTID, "rdsdk componentid");
			this.cdERROR_LIST_TEMP.Add(cdUNIMPLEMENTED, "unimplemented");
			this.cdERROR_LIST_TEMP.Add(cdINTERNAL_ERROR, "internal error");
			this.cdERROR_LIST_TEMP.Add(cdMEM_ALLOC_FAILED, "mem alloc failed");
			this.cdERROR_LIST_TEMP.Add(cdMEM_FREE_FAILED, "mem free failed");
			this.cdERROR_LIST_TEMP.Add(cdOPERATION_CANCELLED, "operation cancelled");
			this.cdERROR_LIST_TEMP.Add(cdINCOMPATIBLE_VERSION, "incompatible version");
			this.cdERROR_LIST_TEMP.Add(cdNOT_SUPPORTED, "not supported");
			this.cdERROR_LIST_TEMP.Add(cdUNEXPECTED_EXCEPTION, "unexpected exception");
			this.cdERROR_LIST_TEMP.Add(cdPROTECTION_VIOLATION, "protection violation");
			this.cdERROR_LIST_TEMP.Add(cdMISSING_SUBCOMPONENT, "missing subcomponent");
			this.cdERROR_LIST_TEMP.Add(cdSELECTION_UNAVAILABLE, "selection unavailable");
			this.cdERROR_LIST_TEMP.Add(cdFILE_IO_ERROR, "file io error");
			this.cdERROR_LIST_TEMP.Add(cdFILE_TOO_MANY_OPEN, "file too many open");
			this.cdERROR_LIST_TEMP.Add(cdFILE_NOT_FOUND, "file not found");
			this.cdERROR_LIST_TEMP.Add(cdFILE_OPEN_ERROR, "file open error");
			this.cdERROR_LIST_TEMP.Add(cdFILE_CLOSE_ERROR, "file close error");
			this.cdERROR_LIST_TEMP.Add(cdFILE_SEEK_ERROR, "file seek error");
			this.cdERROR_LIST_TEMP.Add(cdFILE_TELL_ERROR, "file tell error");
			this.cdERROR_LIST_TEMP.Add(cdFILE_READ_ERROR, "file read error");
			this.cdERROR_LIST_TEMP.Add(cdFILE_WRITE_ERROR, "file write error");
			this.cdERROR_LIST_TEMP.Add(cdFILE_PERMISSION_ERROR, "file permission error");
			this.cdERROR_LIST_TEMP.Add(cdFILE_DISK_FULL_ERROR, "file disk full error");
			this.cdERROR_LIST_TEMP.Add(cdFILE_ALREADY_EXISTS, "file already exists");
			this.cdERROR_LIST_TEMP.Add(cdFILE_FORMAT_UNRECOGNIZED, "file format unrecognized");
			this.cdERROR_LIST_TEMP.Add(cdFILE_DATA_CORRUPT, "file data corrupt");
			this.cdERROR_LIST_TEMP.Add(cdFILE_NAMING_NA, "file naming na");
			this.cdERROR_LIST_TEMP.Add(cdDIR_NOT_FOUND, "dir not found");
			this.cdERROR_LIST_TEMP.Add(cdDIR_IO_ERROR, "dir io error");
			this.cdERROR_LIST_TEMP.Add(cdDIR_ENTRY_NOT_FOUND, "dir entry not found");
			this.cdERROR_LIST_TEMP.Add(cdDIR_ENTRY_EXISTS, "dir entry exists");
			this.cdERROR_LIST_TEMP.Add(cdDIR_NOT_EMPTY, "dir not empty");
			this.cdERROR_LIST_TEMP.Add(cdPROPERTIES_UNAVAILABLE, "properties unavailable");
			this.cdERROR_LIST_TEMP.Add(cdPROPERTIES_MISMATCH, "properties mismatch");
			this.cdERROR_LIST_TEMP.Add(cdPROPERTIES_NOT_LOADED, "properties not loaded");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_PARAMETER, "invalid parameter");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_HANDLE, "invalid handle");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_POINTER, "invalid pointer");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_INDEX, "invalid index");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_LENGTH, "invalid length");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_FN_POINTER, "invalid fn pointer");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_SORT_FN, "invalid sort fn");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_NOT_FOUND, "device not found");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_BUSY, "device busy");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_INVALID, "device invalid");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_EMERGENCY, "device emergency");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_MEMORY_FULL, "device memory full");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_INTERNAL_ERROR, "device internal error");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_INVALID_PARAMETER, "device invalid parameter");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_NO_DISK, "device no disk");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_DISK_ERROR, "device disk error");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_CF_GATE_CHANGED, "device cf gate changed");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_DIAL_CHANGED, "device dial changed");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_NOT_INSTALLED, "device not installed");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_STAY_AWAKE, "device stay awake");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_NOT_RELEASED, "device not released");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_IO_ERROR, "stream io error");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_NOT_OPEN, "stream not open");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_ALREADY_OPEN, "stream already open");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_OPEN_ERROR, "stream open error");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_CLOSE_ERROR, "stream close error");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_SEEK_ERROR, "stream seek error");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_TELL_ERROR, "stream tell error");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_READ_ERROR, "stream read error");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_WRITE_ERROR, "stream write error");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_PERMISSION_ERROR, "stream permission error");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_COULDNT_BEGIN_THREAD, "stream couldnt begin thread");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_BAD_OPTIONS, "stream bad options");
			this.cdERROR_LIST_TEMP.Add(cdSTREAM_END_OF_STREAM, "stream end of stream");
			this.cdERROR_LIST_TEMP.Add(cdCOMM_PORT_IS_IN_USE, "comm port is in use");
			this.cdERROR_LIST_TEMP.Add(cdCOMM_DISCONNECTED, "comm disconnected");
			this.cdERROR_LIST_TEMP.Add(cdCOMM_DEVICE_INCOMPATIBLE, "comm device incompatible");
			this.cdERROR_LIST_TEMP.Add(cdCOMM_BUFFER_FULL, "comm buffer full");
			this.cdERROR_LIST_TEMP.Add(cdCOMM_USB_BUS_ERR, "comm usb bus err");
			this.cdERROR_LIST_TEMP.Add(cdUSB_DEVICE_LOCK_ERROR, "usb device lock error");
			this.cdERROR_LIST_TEMP.Add(cdUSB_DEVICE_UNLOCK_ERROR, "usb device unlock error");
			this.cdERROR_LIST_TEMP.Add(cdSTI_UNKNOWN_ERROR, "sti unknown error");
			this.cdERROR_LIST_TEMP.Add(cdSTI_INTERNAL_ERROR, "sti internal error");
			this.cdERROR_LIST_TEMP.Add(cdSTI_DEVICE_CREATE_ERROR, "sti device create error");
			this.cdERROR_LIST_TEMP.Add(cdSTI_DEVICE_RELEASE_ERROR, "sti device release error");
			this.cdERROR_LIST_TEMP.Add(cdDEVICE_NOT_LAUNCHED, "device not launched");
			this.cdERROR_LIST_TEMP.Add(cdENUM_NA, "enum na");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_FN_CALL, "invalid fn call");
			this.cdERROR_LIST_TEMP.Add(cdHANDLE_NOT_FOUND, "handle not found");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_ID, "invalid id");
			this.cdERROR_LIST_TEMP.Add(cdWAIT_TIMEOUT_ERROR, "wait timeout error");
			this.cdERROR_LIST_TEMP.Add(cdSESSION_NOT_OPEN, "session not open");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_TRANSACTIONID, "invalid transactionid");
			this.cdERROR_LIST_TEMP.Add(cdINCOMPLETE_TRANSFER, "incomplete transfer");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_STRAGEID, "invalid strageid");
			this.cdERROR_LIST_TEMP.Add(cdDEVICEPROP_NOT_SUPPORTED, "deviceprop not supported");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_OBJECTFORMATCODE, "invalid objectformatcode");
			this.cdERROR_LIST_TEMP.Add(cdSELF_TEST_FAILED, "self test failed");
			this.cdERROR_LIST_TEMP.Add(cdPARTIAL_DELETION, "partial deletion");
			this.cdERROR_LIST_TEMP.Add(cdSPECIFICATION_BY_FORMAT_UNSUPPORTED, "specification by format unsupported");
			this.cdERROR_LIST_TEMP.Add(cdNO_VALID_OBJECTINFO, "no valid objectinfo");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_CODE_FORMAT, "invalid code format");
			this.cdERROR_LIST_TEMP.Add(cdUNKNOWN_VENDER_CODE, "unknown vender code");
			this.cdERROR_LIST_TEMP.Add(cdCAPTURE_ALREADY_TERMINATED, "capture already terminated");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_PARENTOBJECT, "invalid parentobject");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_DEVICEPROP_FORMAT, "invalid deviceprop format");
			this.cdERROR_LIST_TEMP.Add(cdINVALID_DEVICEPROP_VALUE, "invalid deviceprop value");
			this.cdERROR_LIST_TEMP.Add(cdSESSION_ALREADY_OPEN, "session already open");
			this.cdERROR_LIST_TEMP.Add(cdTRANSACTION_CANCELLED, "transaction cancelled");
			this.cdERROR_LIST_TEMP.Add(cdSPECIFICATION_OF_DESTINATION_UNSUPPORTED, "specification of destination unsupported");
			this.cdERROR_LIST_TEMP.Add(cdUNKNOWN_COMMAND, "unknown command");
			this.cdERROR_LIST_TEMP.Add(cdOPERATION_REFUSED, "operation refused");
			this.cdERROR_LIST_TEMP.Add(cdLENS_COVER_CLOSE, "lens cover close");
			// This is a range marker rather than a failure. Generic codes below this value are
			// already taken, so a new generic code must not reuse any value under it.
			this.cdERROR_LIST_TEMP.Add(cdLAST_GENERIC_ERROR_PLUS_ONE, "last generic error plus one");
		}

		/// <summary>
		/// 特定の処理で発生したエラーかの判定
		/// </summary>
		public static bool isErrorSpecific(uint errorID)
		{
			// The top bit flags a code as specific to one operation. Example: 0x80000061 is
			// specific; 0x00000061 is not.
			return (0 != (errorID & cdError.cdERROR_ISSPECIFIC_MASK));
		}

		/// <summary>
		/// ErrorIDの取得
		/// </summary>
		public static uint getSpecificErrorID(uint errorID)
		{
			// Keeps only the low 16 bits, dropping the flag, component and reserved bits. Example:
			// 0x0C000061 gives 0x61, which is cdINVALID_HANDLE.
			return (errorID & cdError.cdERROR_ERRORID_MASK);
		}

		/// <summary>
		/// ComponentIDの取得
		/// </summary>
		public static uint getErrorComponentID(uint errorID)
		{
			// Keeps bits 24 to 30, so the specific flag is excluded. Example: 0x8C000061 gives
			// 0x0C000000, cdERROR_CDSDK_COMPONENTID.
			return (errorID & cdError.cdERROR_COMPONENTID_MASK);
		}

		/// <summary>
		/// Built once from a throwaway instance, because the table is filled in the instance
		/// constructor. Lookups by raw code only match codes entered there. A code that still
		/// carries component or flag bits needs getSpecificErrorID first.
		/// </summary>
		public static BidirHashtable cdERROR_LIST = new BidirHashtable(new cdError().cdERROR_LIST_TEMP);
	}

	/// <summary>
	/// Constants for cdDeviceProperty.
	/// </summary>
	public class cdDevicePropertyID
	{
		/// <summary>
		/// Current battery status.
		/// </summary>
		public const uint cdDEVICE_PROP_BATTERY_STATUS = 0x0000000f;

		/// <summary>
		/// Direct transfer (THM/RAW) status.
		/// </summary>
		public const uint cdDEVICE_PROP_DIRECT_TRANSFER_STATUS = 0x00000010;

		/// <summary>
		/// Object format code supported in printing, composition and etc.
		/// </summary>
		public const uint cdDEVICE_PROP_DPOF_CAP = 0x00000006;

		/// <summary>
		/// Firmware version.
		/// </summary>
		public const uint cdDEVICE_PROP_FIRMWARE_VERSION = 0x0000000e;

		/// <summary>
		/// For error return from cdGetDeviceProperty().
		/// </summary>
		public const uint cdDEVICE_PROP_INVALID = 0xffffffff;

		/// <summary>
		/// Model ID.
		/// </summary>
		public const uint cdDEVICE_PROP_MODEL_ID = 0x00000001;

		/// <summary>
		/// Model Name.
		/// </summary>
		public const uint cdDEVICE_PROP_MODEL_NAME = 0x00000002;

		/// <summary>
		/// Owner name.
		/// </summary>
		public const uint cdDEVICE_PROP_OWNER_NAME = 0x0800000c;

		/// <summary>
		/// Specifies whether metadata can be extracted or not.
		/// </summary>
		public const uint cdDEVICE_PROP_PARSE_FACULTIES = 0x0000000a;

		/// <summary>
		/// Specifies whether raw data developing by the extension SDK is supported or not.
		/// </summary>
		public const uint cdDEVICE_PROP_RAW_DEVELOP_FACULTIES = 0x00000009;

		/// <summary>
		/// Specifies whether the camera control is supported or not.
		/// </summary>
		public const uint cdDEVICE_PROP_RELEASE_CONTROL_CAP = 0x00000008;

		/// <summary>
		/// Indicates rotation capability of device
		/// </summary>
		public const uint cdDEVICE_PROP_ROTATION_CAP = 0x00000005;

		/// <summary>
		/// Indicates slideshow capability for imager property.
		/// </summary>
		public const uint cdDEVICE_PROP_SLIDE_SHOW_CAP = 0x00000003;

		/// <summary>
		/// Specifies whether the obtaining different size thumbnails are supported or not
		/// </summary>
		public const uint cdDEVICE_PROP_THUMB_VALID_AREA = 0x00000007;

		/// <summary>
		/// Indicates date and time.
		/// </summary>
		public const uint cdDEVICE_PROP_TIME = 0x0800000d;

		/// <summary>
		/// Indicates uploading ability of files - for I-FRAME.
		/// </summary>
		public const uint cdDEVICE_PROP_UPLOAD_FILE_CAP = 0x00000004;
		/// <summary>
		/// Constructor.
		/// </summary>
		public cdDevicePropertyID() 
		{
		}
	}

	/// <summary>
	/// Constants for seeking position.
	/// </summary>
	public class cdWhence
	{
		/// <summary>
		/// Current position.
		/// </summary>
		public const System.UInt16 cdCURRENT = 2;

		/// <summary>
		/// The end of file(stream).
		/// </summary>
		public const System.UInt16 cdEND = 3;

		/// <summary>
		/// The top of file(stream).
		/// </summary>
		public const System.UInt16 cdSTART = 1;
		/// <summary>
		/// Constructor.
		/// </summary>
		public cdWhence() 
		{
		}
	}

	/// <summary>
	/// Constants for permission kind.
	/// </summary>
	public class cdPermission
	{
		/// <summary>
		/// This is read only.
		/// </summary>
		public const System.UInt16 cdREAD = 1;

		/// <summary>
		/// Read only, but wait until file closing.
		/// </summary>
		public const System.UInt16 cdUPDATE = 4;

		/// <summary>
		/// This is write only.
		/// </summary>
		public const System.UInt16 cdWRITE = 2;
		/// <summary>
		/// Constructor.
		/// </summary>
		public cdPermission() 
		{
		}
	}

	/// <summary>
	/// Constants and structures for file and stream function.
	/// </summary>
	public class cdMemType
	{
		/// <summary>
		/// Used when calling the cdCreateItem() and the cdDownloadPicture() when creating FileStream.
		/// </summary>
		public const System.UInt32 cdMEMTYPE_FILE = 0;

		/// <summary>
		/// Used when calling the cdDownloadPicture() when creating IStream.
		/// </summary>
		public const System.UInt32 cdMEMTYPE_STREAM = 1;
		/// <summary>
		/// Constructor.
		/// </summary>
		public cdMemType() 
		{
		}
	}

	/// <summary>
	/// Constants for progress notification.
	/// </summary>
	public class cdProgressOption
	{
		/// <summary>
		/// No notification.
		/// </summary>
		public const System.UInt32 cdPROG_NO_REPORT = 1;

		/// <summary>
		///  Reports only at completion.
		/// </summary>
		public const System.UInt32 cdPROG_REPORT_DONE = 2;

		/// <summary>
		/// Regular notification.
		/// </summary>
		public const System.UInt32 cdPROG_REPORT_PERIODICALLY = 3;
		/// <summary>
		/// Constructor.
		/// </summary>
		public cdProgressOption() 
		{
		}
	}

	/// <summary>
	/// constants of released data type
	/// </summary>
	public class cdRelDataKind 
	{
		/// <summary>
		/// The function that contains the cdWait() sends the picture to the camera.
		/// </summary>
		public const System.UInt16 cdREL_KIND_PICT_TO_CAM = 8;

		/// <summary>
		/// The function that contains the cdWait() sends the picture to PC.
		/// </summary>
		public const System.UInt16 cdREL_KIND_PICT_TO_PC = 2;

		/// <summary>
		/// The function that contains the cdWait() sends the thumbnail to the camera.
		/// </summary>
		public const System.UInt16 cdREL_KIND_THUMB_TO_CAM = 4;

		/// <summary>
		/// The function that contains the cdWait() sends the thumbnail to PC.
		/// </summary>
		public const System.UInt16 cdREL_KIND_THUMB_TO_PC = 1;
		/// <summary>
		/// Constructor.
		/// </summary>
		public cdRelDataKind() 
		{
		}
	}
}
