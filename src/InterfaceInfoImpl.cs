using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Logging;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon
{
    /// <summary>
    /// <see cref="InterfaceInfoImpl"/> is derived from <see cref="Basler.Pylon.Internals.InfoImpl"/> and implements
    /// the <see cref="Basler.Pylon.IInterfaceInfo"/> interface.
    /// </summary>
    /// <seealso cref="Basler.Pylon.IInterfaceInfo"/>
    /// <seealso cref="Basler.Pylon.Internals.InfoImpl"/>
    /// <seealso cref="Basler.Pylon.IInfo"/>
    internal class InterfaceInfoImpl : InfoImpl, IInterfaceInfo
    {
        public InterfaceInfoImpl(InterfaceInfo interfaceInfo)
            : base(interfaceInfo)
        { }

        /// <summary>
        /// Returns null when no info is stored, and also when the stored info is not an
        /// InterfaceInfo.
        /// </summary>
        public InterfaceInfo GetInterfaceInfo()
        {
            if (_infoBase == null)
            {
                Logger.Trace(Logger.Category.Info, Logger.LogLevel.Critical,
                    "Required interface info object not available.");
                return null;
            }

            // The as cast yields null instead of throwing when the stored info has another type.
            return _infoBase as InterfaceInfo;
        }
    }
}
