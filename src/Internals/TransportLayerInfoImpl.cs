/*
 * Wraps an InfoBase as transport layer info and keeps its own reference to it. Explicit disposal
 * disposes that InfoBase before the base class cleans up, and the _disposed flag makes repeated
 * Dispose calls do nothing.
 */
#pragma warning disable 1591

using System.Diagnostics.CodeAnalysis;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    internal class TransportLayerInfoImpl : InfoImpl, ITransportLayerInfo
    {
        public TransportLayerInfoImpl(InfoBase infoBase)
            : base(infoBase)
        {
            _tlInfo = infoBase;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed) {
                if (disposing) {
                    _tlInfo?.Dispose();
                    _tlInfo = null;
                }
                base.Dispose(disposing);
                _disposed = true;
            }
        }
        private bool _disposed;
        private InfoBase? _tlInfo;
    }
}
