/*
 * Manages the camera SDK's lifetime and turns the attached cameras into ZenriLixCameraDevice
 * objects for the ElbeRen camera framework. The constructor starts the SDK, GetDevices starts it
 * again before each device-list query, and End finishes it. Each SDK status other than prOK is
 * reported through ZenriLixCameraDevice.HandleError.
 */
using System;
namespace DeviceLib.ZenriLix
{
	public class ZenriLixCameraDeviceManager : ElbeRen.CameraDeviceManager
	{
		/// <summary>
		/// Constructs a CameraDeviceManager
		/// </summary>
		/// <param name="managerName">Manager's name</param>
        public ZenriLixCameraDeviceManager(string managerName)
            : base(managerName)
        {
            Start();
        }
		internal void StartSDK()
		{
			uint _status = PSRecAPI.PR_StartSDK();
			if(_status != (uint)ZenriLix.PSRecConstants.prError.prOK)
			{
				ZenriLixCameraDevice.HandleError("PR_StartSDK", _status);
			}
		}

		internal void EndSDK()
		{
			uint _status = PSRecAPI.PR_FinishSDK();
			if(_status != (uint)ZenriLix.PSRecConstants.prError.prOK)
			{
				ZenriLixCameraDevice.HandleError("PR_FinishSDK", _status);
			}
		}

		/// <summary>
		/// Prints the status in hex with no leading zeros, so 0x00002019 appears as 2019, and
		/// raises the same text as an ERROR message.
		/// </summary>
		private void HandleError(string _s, uint _err)
		{
			Console.WriteLine("Error! " + _s + " " + _err.ToString("X") );
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.ERROR, _s +" Error Nr.:" + _err.ToString("X")  );
		}

		/// <summary>
		/// Returns all the IDs of all of the devices
		/// </summary>
		/// <returns>An array of IDs</returns>
		public override System.Collections.ArrayList GetDevices()
		{
	
			// The SDK is started again on every call, and the method then waits 200 ms before
			// asking for the device list.
			StartSDK();
			System.Threading.Thread.Sleep(200);
			uint _status;
            UInt32 _uBufferSize = 1;
            // The buffer size handed to PR_GetDeviceList; the structure passed with it holds a
            // DeviceInfo array with one entry.
            _uBufferSize = 20480;
			PSRecType.prDeviceList _pDeviceInfo;
			_pDeviceInfo = new PSRecType.prDeviceList();
			_pDeviceInfo.DeviceInfo = new PSRecType.prDeviceInfoTable[1];
			_pDeviceInfo.DeviceInfo[0] = new PSRecType.prDeviceInfoTable();
			_pDeviceInfo.DeviceInfo[0].DeviceInternalName = "test";
			_pDeviceInfo.DeviceInfo[0].ModelName = "test";
			_status = PSRecAPI.PR_GetDeviceList(ref _uBufferSize, ref _pDeviceInfo);
			if(_status != (uint)ZenriLix.PSRecConstants.prError.prOK)
			{
				ZenriLixCameraDevice.HandleError("CDEnumDeviceReset", _status );
				// On failure cameraList is returned as the previous call left it, because it is
				// cleared only after a query succeeds.
				return cameraList;
			}
			ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.CONFIG, "Found: " + _pDeviceInfo.NumList + " canonPSR devices.");
			// Clearing here replaces earlier results. Each device counted in NumList becomes a new
			// ZenriLixCameraDevice named after its model, holding its device table entry and this
			// manager's name.
			cameraList.Clear();
			for(int a=0; a< _pDeviceInfo.NumList; a++)
			{
				ZenriLixCameraDevice _device = new ZenriLixCameraDevice(_pDeviceInfo.DeviceInfo[a].ModelName);
				_device.DeviceInfo = _pDeviceInfo.DeviceInfo[a];
				_device.DeviceManagerName = this.managerName;
				cameraList.Add(_device);
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.DEVICE, "Found: " + _pDeviceInfo.DeviceInfo[a].ModelName);
			}
			// The warning is raised only when no device was found by this call.
			if(cameraList.Count == 0)
			{
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.WARNING, "Found: no canonPSR device.");
			}
			return cameraList;

		}

        private void Start()
        {
			StartSDK();
        }

        /// <summary>
        /// Finishes the SDK through EndSDK; nothing in this class calls End, so its owner has to.
        /// </summary>
        public void End()
        {
			EndSDK();
        }
	}
}
