/*
 * Holds the device-class strings as public static fields rather than constants, so each one can be
 * reassigned at run time. Every GenTL entry begins with the BaslerGenTlPrefix value and adds
 * further slash-separated segments. BaslerIpCam's string is spelled with different letter case
 * than its field name.
 */
namespace Basler.Pylon.Internals.Constants
{
    internal class DeviceClass
    {
        // Device Classes
        public static string BaslerGigE = "BaslerGigE";
        public static string BaslerCamEmu = "BaslerCamEmu";
        public static string BaslerIpCam = "BaslerIPCam";
        public static string BaslerCameraLink = "BaslerCameraLink";

        // Consumer related device classes
        public static string BaslerGenTlPrefix = "BaslerGTC";
        public static string BaslerGenTlGev = "BaslerGTC/Basler/GEV";
        public static string BaslerGenTlU3v = "BaslerGTC/Basler/U3V";
        public static string BaslerGenTlCxp = "BaslerGTC/Basler/CXP";
        public static string BaslerGenTlBlaze = "BaslerGTC/Basler/GenTL_Producer_for_Basler_blaze_101_cameras";
        public static string BaslerGenTlSta = "BaslerGTC/Basler/basler_xw";
        public static string BaslerGenTlStm = "BaslerGTC/Basler/Stereo_mini";
        public static string BaslerUsb = "BaslerUsb";
    }
}
