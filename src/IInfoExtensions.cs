namespace Basler.Pylon
{
    /// <summary>
    /// IInfoExtensions allow for convenient checking whether a device
    /// such as a camera is connected via GigE, USB, CameraLink or CXP.
    /// </summary>
    public static class IInfoExtensions
    {
        /// <summary>
        /// Checks if a gige device is being used. == TransportLayerInfoKey.DeviceType.GigE
        /// </summary>
        public static bool IsGigE(this IInfo info)
        {
            // Checking ContainsKey first makes a missing device type yield false. A null info
            // throws NullReferenceException.
            string key = TransportLayerInfoKey.DeviceType;
            // The string == operator compares values ordinally and case-sensitively.
            return info.ContainsKey(key) && info[key] == DeviceType.GigE;
        }

        /// <summary>
        /// Checks if a USB device is being used. == TransportLayerInfoKey.DeviceType.Usb
        /// </summary>
        public static bool IsUsb(this IInfo info)
        {
            string key = TransportLayerInfoKey.DeviceType;
            return info.ContainsKey(key) && info[key] == DeviceType.Usb;
        }

        /// <summary>
        /// Checks if a CameraLink device is being used. == TransportLayerInfoKey.DeviceType.CameraLink
        /// </summary>
        public static bool IsCameraLink(this IInfo info)
        {
            string key = TransportLayerInfoKey.DeviceType;
            return info.ContainsKey(key) && info[key] == DeviceType.CameraLink;
        }

        /// <summary>
        /// Checks if a CXP device is being used. == TransportLayerInfoKey.DeviceType.BaslerGenTlCxpDeviceClass
        /// </summary>
        public static bool IsCXP(this IInfo info)
        {
            string key = TransportLayerInfoKey.DeviceType;
            // For CXP, the device type must equal BaslerGenTlCxpDeviceClass.
            return info.ContainsKey(key) && info[key] == DeviceType.BaslerGenTlCxpDeviceClass;
        }
    }
}
