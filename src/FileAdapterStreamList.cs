using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Basler.Pylon
{
    /// <summary>
    /// Allows at most one open file per camera across the process. All access goes through
    /// _listLock.
    /// </summary>
    internal class FileAdapterStreamList
    {
        private static readonly object _listLock = new object();
        /// <summary>
        /// No comparer is given, so the SortedList orders Camera keys through their own IComparable
        /// implementation.
        /// </summary>
        private static readonly SortedList _sortedList = new SortedList();
        private static readonly Dictionary<string, FileAdapterStreamList> _listDictionary = new Dictionary<string, FileAdapterStreamList>();
        private const string _exceptionSource = "FileAdapterStream";

        /// <summary>
        /// An internal method used by <see cref="FileAdapterStream"/> for adding to the file list.
        /// </summary>
        internal static void Add(Camera camera, string filename)
        {
            Monitor.Enter(_listLock);
            try
            {
                // A second Add for the same camera throws until Remove is called.
                if (_sortedList.Contains(camera))
                {
                    throw new InvalidOperationException("Already openend a file on camera.").SetExceptionSource(_exceptionSource);
                }
                _sortedList.Add(camera, filename);
            }
            finally
            {
                Monitor.Exit(_listLock);
            }
        }

        /// <summary>
        /// An internal method used by <see cref="FileAdapterStream"/> for removing from the file list.
        /// </summary>
        internal static void Remove(Camera camera)
        {
            Monitor.Enter(_listLock);
            try
            {
                // A null camera is skipped, because SortedList.Contains throws
                // ArgumentNullException on a null key.
                if (camera != null && _sortedList.Contains(camera))
                {
                    _sortedList.Remove(camera);
                }
            }
            catch (Exception)
            {
                // don't throw in a .dtor or finalizers/Dispose()/dtors might be invoked in .dtor context
            }
            finally
            {
                Monitor.Exit(_listLock);
            }
        }

        internal static bool IsInUse(Camera camera)
        {
            Monitor.Enter(_listLock);
            try
            {
                // Unlike Remove, a null camera here throws ArgumentNullException.
                return _sortedList.Contains(camera);
            }
            finally
            {
                Monitor.Exit(_listLock);
            }
        }
    }
}
