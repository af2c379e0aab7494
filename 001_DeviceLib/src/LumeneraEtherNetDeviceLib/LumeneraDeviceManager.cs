/*
 * Device manager that exposes one Ethernet camera at a fixed address, created in the constructor
 * and returned by GetDevices.
 */
using ElbeRen;
using System.Collections;
using System.Net.Sockets;

namespace LumeneraEtherNetDeviceLib
{
	public class LumeneraDeviceManager : CameraDeviceManager
	{
		TcpClient client;
		public LumeneraDeviceManager(string aName) : base(aName)
		{

			
			// STATIC_CAMEERA_IP is already set here, because instance field initializers run
			// before the base constructor and this body.
			LumeneraEtherNetCameraDevice device = new LumeneraEtherNetCameraDevice(STATIC_CAMEERA_IP);
			device.DeviceManagerName = managerName;
			cameraList.Add(device);
		}

		private string CONTROL_PATH = @"/cgi-bin/";
		private string CONTROL_PREFIX = @"http://";

		private string STATIC_CAMEERA_IP = "192.168.1.222";
		string command = "";
		public override ArrayList GetDevices()
		{
			return this.cameraList;
		}
	}
}
