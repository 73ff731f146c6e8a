using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon
{
    /// <summary>
    /// Lists the transport layers, their interfaces and the cameras that can be reached.
    /// </summary>
    public class TlFactory
    {
        private readonly Internals.Native.TlFactory _wrapped = new Internals.Native.TlFactory();

        /// <summary>
        /// Returns one info per transport layer.
        /// </summary>
        public List<ITransportLayerInfo> EnumerateTls()
        {
            var infos = new List<TlInfo>();
            _wrapped.EnumerateTls(infos);
            return infos.Select(i => (ITransportLayerInfo)new TransportLayerInfoImpl(i)).ToList();
        }

        /// <summary>
        /// Returns the interfaces of every transport layer; each layer is created for the call and released after it.
        /// </summary>
        public List<IInterfaceInfo> EnumerateInterfaces()
        {
            var result = new List<IInterfaceInfo>();
            var tlInfos = new List<TlInfo>();
            _wrapped.EnumerateTls(tlInfos);
            foreach (var tlInfo in tlInfos)
            {
                var transportLayer = _wrapped.CreateTl(tlInfo);
                using (new AutoTlReleaser(transportLayer))
                {
                    var infos = new List<InterfaceInfo>();
                    transportLayer.EnumerateInterfaces(infos);
                    result.AddRange(infos.Select(i => new InterfaceInfoImpl(i)));
                }
                tlInfo.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Returns one info per camera of all transport layers.
        /// </summary>
        public List<ICameraInfo> EnumerateDevices()
        {
            var infos = new List<DeviceInfo>();
            _wrapped.EnumerateDevices(infos);
            return infos.Select(i => (ICameraInfo)new CameraInfoImpl(i)).ToList();
        }
    }
}
