namespace Basler.Pylon.Internals.Constants
{
    /// <summary>
    /// Property keys that are read from device info objects. These strings must match the native
    /// key names exactly.
    /// </summary>
    internal class Key
    {
        // Items used for the deviceinfo objects
        public const string FriendlyNameKey = "FriendlyName";
        public const string FullNameKey = "FullName";
        public const string VendorNameKey = "VendorName";
        public const string DeviceClassKey = "DeviceClass";

        // Items used for the deviceaccesinfo objects
        public const string TLTypeKey = "TLType";
        public const string InterfaceIDKey = "InterfaceID";
    }
}
