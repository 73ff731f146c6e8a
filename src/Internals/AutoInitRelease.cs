using System;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// Ensures that <see cref="PylonLibrary.Init()"/> and <see cref="PylonLibrary.Release()"/> are called accordingly.
    /// </summary>
    internal sealed class AutoInitRelease : IDisposable
    {
        /// <summary>
        /// There is no finalizer, so Release runs only if Dispose is called.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Each instance pairs one Init with at most one Release.
        /// </summary>
        public AutoInitRelease() {
            PylonLibrary.Instance.Init();
        }

        #region IDisposable Members

        private void Dispose(bool disposing)
        {
            // The guard keeps a second Dispose from calling Release again.
            if (!_disposed)
            {
                PylonLibrary.Instance.Release();

                _disposed = true;
            }
        }

        /// <summary>
        /// Disposes instance by calling Release().
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
