using System.Diagnostics;
using Basler.Pylon.Internals.Logging;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// <see cref="CameraInfoImpl"/> objects implement the <see cref="ICameraInfo"/> interface.
    /// </summary>
    /// 
    /// <remarks>
    /// 	CameraInfo objects are deep copies, that is, after a CameraInfo object is 
    /// 	created and a camera is opened, any properties of the camera can be changed.
    /// 	The properties stored in the CameraInfo object won't be changed by subsequent 
    /// 	changes of the device properties. So, camera info is gathered when the camera 
    /// 	is enumerated and won't be updated, even if the device info properties are 
    /// 	changed from within any application.
    /// 	
    /// </remarks>
    internal class CameraInfoImpl : InfoImpl, ICameraInfo
    {
        private Native.DeviceInfo _deviceInfo;
        private bool _disposed;

        public CameraInfoImpl(Native.DeviceInfo deviceInfo)
            : base(deviceInfo)
        {
            // Keeps a separate DeviceInfo instance that this class disposes.
            _deviceInfo = new Native.DeviceInfo(deviceInfo);
        }

        public Native.DeviceInfo GetDeviceInfo()
        {
            Debug.Assert(_infoBase == null || _infoBase is Native.DeviceInfo, "must have Pylon.CDeviceInfo derived object");
            // Returns null when the base holds no info, even though _deviceInfo is set.
            if (_infoBase == null)
            {
                Logger.Trace(Logger.Category.Info, Logger.LogLevel.Critical,
                    "Required device info object not available.");
                return null;
            }

            // The returned object is owned by this instance. Callers must not dispose it or use it
            // after this instance is disposed.
            return _deviceInfo;
        }

        /// <summary>
        /// This flag is separate from the base's, so base.Dispose is reached at most once through
        /// this override.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _deviceInfo?.Dispose();
                    _deviceInfo = null;
                }
                // The base is disposed after the owned DeviceInfo is released.
                base.Dispose(disposing);

                _disposed = true;
            }
        }
    }
}
