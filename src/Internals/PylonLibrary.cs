using System;
using System.Diagnostics;
using System.Threading;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// A process-wide reference counter around the native library. The first successful Init
    /// initializes it, and the Release that brings the count to zero terminates it. Every state
    /// change happens under the write lock.
    /// </summary>
    internal sealed class PylonLibrary
    {
        // Singleton instance
        private static readonly PylonLibrary _instance = new PylonLibrary();
        public static PylonLibrary Instance => _instance;

        private int _refCount = 0;
        private bool _isInitialized = false; // Track if we've actually initialized the library
        private bool _allowAutoRelease = false; // Flag to allow automatic release

        // Reader-Writer lock for thread-safe access to the reference count and initialization state
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        private PylonLibrary() { }

        // Initializes the library if this is the first reference, or just increments the ref count
        public bool Init()
        {
            bool ret = false;

            _lock.EnterWriteLock();  // Acquire a write lock

            try {
                // Only the first caller initializes. Later callers just increment and get false,
                // so true means this call did the initialization.
                if (_refCount == 0 && !_isInitialized) // First time initializing
                {
                    try {
                        Global.PylonInitialize();
                        _isInitialized = true; // Mark as initialized
                        ret = true;
                    }
                    catch (Exception e) {
                        // On failure the count is left unchanged, so a later Init retries
                        // initialization.
                        Debug.Assert(false, $"PylonInitialized failed!!! {e.Message}");
                        throw;
                    }
                }

                _refCount++; // Increment reference count
            }
            finally {
                _lock.ExitWriteLock();  // Release the write lock
            }

            return ret;
        }

        // Releases the library if the last reference is released
        public bool Release()
        {
            bool ret = false;

            _lock.EnterWriteLock();  // Acquire a write lock

            try {
                // Unmatched releases are ignored and return false, so the count never goes
                // negative.
                if (_refCount <= 0) {
                    Debug.WriteLine("Library.Release() called too often! This usually means you have more calls to Release() than Initialize().");
                    return ret;
                }

                _refCount--;

                // Terminate only if the reference count is 0 and the library has been initialized
                if (_refCount == 0 && _isInitialized) {
                    try {
                        Global.PylonTerminate(true);
                        _isInitialized = false; // Mark as terminated
                        ret = true;
                    }
                    catch (Exception e) {
                        Debug.Assert(false, $"PylonTerminate failed!!! {e.Message}");
                        // Restoring the count leaves the library initialized with one live
                        // reference, so a later Release can retry termination.
                        _refCount++; // Rollback if termination fails
                    }
                }
            }
            finally {
                _lock.ExitWriteLock();  // Release the write lock
            }

            return ret;
        }

        public bool Shutdown()
        {
            bool ret = false;

            _lock.EnterWriteLock();  // Acquire a write lock

            try {
                // Shutdown terminates only when no references remain. It never forces outstanding
                // references to zero.
                if (_refCount > 0) {
                    Debug.WriteLine("Library.Release() called too often! This usually means you have more calls to Release() than Initialize().");
                    return ret;
                }

                // Terminate only if the reference count is 0 and the library has been initialized
                if (_refCount == 0 && _isInitialized) {
                    try {
                        Global.PylonTerminate(true);
                        _isInitialized = false; // Mark as terminated
                        ret = true;
                    }
                    catch {
                        Debug.Assert(false, "PylonTerminate failed!!!");
                    }
                }
            }
            finally {
                _lock.ExitWriteLock();  // Release the write lock
            }

            return ret;
        }

        /// <summary>
        ///  Allows or disallows automatic release of the library when the ref count hits zero.
        /// </summary>
        /// <param name="allow">True to allow automatic termination, false to disable it.</param>
        public void SetAllowAutoRelease(bool allow)
        {
            _lock.EnterWriteLock();  // Acquire a write lock

            try {
                _allowAutoRelease = allow;
                // Enabling the flag terminates at once when an initialized library has no
                // references. Disabling it never terminates.
                if (_refCount == 0 && _isInitialized && _allowAutoRelease) {
                    try {
                        Global.PylonTerminate(true);
                        _isInitialized = false; // Mark as terminated
                    }
                    catch {
                        Debug.Assert(false, "PylonTerminate failed!!!");
                    }
                }
            }
            finally {
                _lock.ExitWriteLock();  // Release the write lock
            }
        }

        public bool GetAllowAutoRelease()
        {
            _lock.EnterReadLock();  // Acquire a read lock
            try {
                return _allowAutoRelease;
            }
            finally {
                _lock.ExitReadLock();  // Release the read lock
            }
        }

        public int GetRefCount()
        {
            _lock.EnterReadLock();  // Acquire a read lock
            try {
                return _refCount;
            }
            finally {
                _lock.ExitReadLock();  // Release the read lock
            }
        }

        // Singleton access method
        public static PylonLibrary GetInstance() => _instance;
    }
}
