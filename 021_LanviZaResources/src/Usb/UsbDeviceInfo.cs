namespace LanviZa.Resources.Usb
{
    /// <summary>
    ///     One USB device as listed by the host (device id, PnP id and description).
    /// </summary>
    public class UsbDeviceInfo
    {
        public string DeviceId { get; private set; }

        public string PnpDeviceId { get; private set; }

        public string Description { get; private set; }

        public UsbDeviceInfo(string deviceId, string pnpDeviceId, string description)
        {
            DeviceId = deviceId;
            PnpDeviceId = pnpDeviceId;
            Description = description;
        }

        public override string ToString()
        {
            return string.Format("Device ID: {0}, PNP Device ID: {1}, Description: {2}", DeviceId, PnpDeviceId, Description);
        }
    }
}
