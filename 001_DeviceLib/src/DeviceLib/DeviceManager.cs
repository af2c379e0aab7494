/*
 * Collects cameras from several device back ends into one list. The constructor reads per-back-end
 * enable flags from the shared settings store, and a flag keeps its field default where no setting
 * is stored. Each GetDevices call builds a fresh manager for every enabled back end, asks each one
 * for its devices and concatenates the results in a fixed order. A change made through UEyeEnable
 * between calls takes effect on the next GetDevices call.
 */
using System.Collections;
using System.Windows.Forms;
using CannonDeviceLib;
using DeviceLib.ZenriLix;
using DirectShowDeviceLib;
using DeviceLib.SoftwareFileCamera;
using DeviceLib.uEye;
using FireWireDeviceLib;
using ElbeRen.Interfaces;
using LumeneraEtherNetDeviceLib;
using ElbeRen;

namespace DeviceLib
{
	public class DeviceManager
	{
		/// <summary>
		/// Names passed to each back-end manager's constructor in GetDevices.
		/// </summary>
		public const string DEVICE_MANAGER_CANNON = "CannonCameraDeviceManager";
		public const string DEVICE_MANAGER_CANNON_PSRec = "CannonPSRecCameraDeviceManager";
		public const string DEVICE_MANAGER_DIRECT_SHOW = "DirectShowCameraDeviceManager";
		public const string DEVICE_MANAGER_FIRE_WIRE = "FireWireCameraDeviceManager";
		public const string DEVICE_MANAGER_LUMENERA_ETHERNET = "LumeneraEtherNetDeviceManager";
		public const string DEVICE_MANAGER_UEYE = "uEyeDeviceManager";
		public const string DEVICE_MANAGER_SOFTWARE_FILE = "FileDeviceManager";

		private CannonCameraDeviceManager cannonCameraDeviceManager;
		private ZenriLixCameraDeviceManager zenriLixManager;
		private bool canonEnable = true;
		private bool zenriLixEnable = true;
		/// <summary>
		/// Replaced by a new list on each GetDevices call, so it holds only the managers created by
		/// the most recent call.
		/// </summary>
		private ArrayList DeviceManagerList;
		private DirectShowDeviceManager directShowDeviceManager;
		private UEyeCameraDeviceManager uEyeDeviceManager;
		private SoftwareFileCameraDeviceManager fileCameraDeviceManager;
		private FireWireCameraDeviceManager fireWireCameraDeviceManager;
		/// <summary>
		/// Defaults to false, unlike the other back-end flags, so FireWire is queried only when the
		/// settings enable it.
		/// </summary>
		private bool fireWireEnable;
		private bool uEyeEnable = true;
		private bool directShowEnable = true;
		/// <summary>
		/// Never assigned after initialisation here and not read from settings, so the file camera
		/// back end is always queried.
		/// </summary>
		private bool fileCameraEnable = true;
		private LumeneraDeviceManager lumeneraDeviceManager;
		private bool lumeneraEnable = true;

		public DeviceManager()
		{
			Initialise();
		}

		public bool UEyeEnable { get => uEyeEnable; set => uEyeEnable = value; }

		/// <summary>
		/// Each lookup that returns null leaves that field's default in place. A stored value that
		/// is not a bool makes the cast throw InvalidCastException, which the constructor does not
		/// catch.
		/// </summary>
		private void Initialise()
		{
			var setting = Settings.GetSettings().GetSetting(Settings.GROUP_DEVICEMANAGER,Settings.DEVICEMANAGER_FIREWIRE_ENABLE);
			if (setting != null)
			{
				fireWireEnable = (bool)setting;
			}

			setting = Settings.GetSettings().GetSetting(Settings.GROUP_DEVICEMANAGER, Settings.DEVICEMANAGER_DIRECTSHOW_ENABLE);
			if (setting != null)
			{
				directShowEnable = (bool)setting;
			}

			setting = Settings.GetSettings().GetSetting(Settings.GROUP_DEVICEMANAGER, Settings.DEVICEMANAGER_UEYE_ENABLE);
			if (setting != null)
			{
				uEyeEnable = (bool)setting;
			}

			setting = Settings.GetSettings().GetSetting(Settings.GROUP_DEVICEMANAGER, Settings.DEVICEMANAGER_LUMENERA_ENABLE);
			if (setting != null)
			{
				lumeneraEnable = (bool)setting;
			}

			setting = Settings.GetSettings().GetSetting(Settings.GROUP_DEVICEMANAGER, Settings.DEVICEMANAGER_CANON_ENABLE);
			if (setting != null)
			{
				canonEnable = (bool)setting;
			}

			setting = Settings.GetSettings().GetSetting(Settings.GROUP_DEVICEMANAGER, Settings.DEVICEMANAGER_ZenriLix_ENABLE);
			if (setting != null)
			{
				zenriLixEnable = (bool)setting;
			}

		}
		/// <summary>
		/// Managers are created anew on every call rather than reused, and each one is queried for
		/// its devices. Example: with only the file and DirectShow back ends enabled, returning two
		/// and three devices, the result holds five entries, with the two file devices first.
		/// </summary>
		public ArrayList GetDevices()
		{
			DeviceManagerList = new ArrayList();
			var deviceAggregationList = new ArrayList();
			var thisDeviceList = new ArrayList();

			// create base classes
			if (fileCameraEnable)
			{
				fileCameraDeviceManager = new SoftwareFileCameraDeviceManager(DEVICE_MANAGER_SOFTWARE_FILE);
				DeviceManagerList.Add(fileCameraDeviceManager);
			}


			if (directShowEnable)
			{
				directShowDeviceManager = new DirectShowDeviceManager(DEVICE_MANAGER_DIRECT_SHOW);
				DeviceManagerList.Add(directShowDeviceManager);
			}

			if (uEyeEnable)
			{
				uEyeDeviceManager = new UEyeCameraDeviceManager(DEVICE_MANAGER_UEYE);
				DeviceManagerList.Add(uEyeDeviceManager);
			}

			if (fireWireEnable)
			{
				fireWireCameraDeviceManager = new FireWireCameraDeviceManager(DEVICE_MANAGER_FIRE_WIRE);
				DeviceManagerList.Add(fireWireCameraDeviceManager);
			}

			if (lumeneraEnable)
			{
				lumeneraDeviceManager = new LumeneraDeviceManager(DEVICE_MANAGER_LUMENERA_ETHERNET);
				DeviceManagerList.Add(lumeneraDeviceManager);
			}

			if (canonEnable )
			{
				cannonCameraDeviceManager = new CannonCameraDeviceManager(DEVICE_MANAGER_CANNON);
				DeviceManagerList.Add(cannonCameraDeviceManager);
			}
			if (zenriLixEnable )
			{
				zenriLixManager = new ZenriLixCameraDeviceManager(DEVICE_MANAGER_CANNON_PSRec);
				DeviceManagerList.Add(zenriLixManager);
			}

			// Each list entry is cast to ICameraDeviceManager. The order of the additions above
			// fixes the order of devices in the result.
			foreach (ICameraDeviceManager cm in DeviceManagerList)
			{
				thisDeviceList = cm.GetDevices();
				deviceAggregationList.AddRange(thisDeviceList);
			}
			return deviceAggregationList;
		}
	}
}
