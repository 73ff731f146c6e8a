using Basler.Pylon.Internals.Native;

namespace Basler.Pylon
{
    /// <summary>
    /// Properties of a camera, interface or transport layer, by key.
    /// </summary>
    public interface IInfo
    {
        bool ContainsKey(string key);

        /// <summary>
        /// Throws KeyNotFoundException for a key the info does not hold.
        /// </summary>
        string this[string key] { get; }
    }

    /// <summary>
    /// Properties of a camera, from camera enumeration.
    /// </summary>
    public interface ICameraInfo : IInfo
    {
    }

    /// <summary>
    /// Properties of an interface of a transport layer.
    /// </summary>
    public interface IInterfaceInfo : IInfo
    {
    }

    /// <summary>
    /// Properties of a transport layer.
    /// </summary>
    public interface ITransportLayerInfo : IInfo
    {
    }

    /// <summary>
    /// Keys of transport-layer properties.
    /// </summary>
    public static class TransportLayerInfoKey
    {
        public const string DeviceType = "DeviceClass";
    }

    /// <summary>
    /// Values of the <see cref="TransportLayerInfoKey.DeviceType"/> property.
    /// </summary>
    public static class DeviceType
    {
        public const string GigE = "BaslerGigE";
        public const string Usb = "BaslerUsb";
        public const string CameraLink = "BaslerCameraLink";
        public const string BaslerGenTlCxpDeviceClass = "BaslerGTC/Basler/CXP";
    }

    /// <summary>
    /// Base of the info classes: answers <see cref="IInfo"/> from the native properties it holds.
    /// </summary>
    internal class InfoImpl : IInfo, IDisposable
    {
        protected InfoBase _infoBase;

        public InfoImpl()
        {
        }

        public InfoImpl(InfoBase infoBase)
        {
            _infoBase = infoBase;
        }

        public bool ContainsKey(string key)
        {
            return _infoBase != null && _infoBase.GetPropertyAvailable(key);
        }

        public string this[string key]
        {
            get
            {
                if (_infoBase == null || !_infoBase.GetPropertyValue(key, out var value))
                    throw new KeyNotFoundException(key);
                return value;
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
