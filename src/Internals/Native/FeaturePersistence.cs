/*
 * Loads and saves the feature settings of a node map, either to a file or to a string, by calling
 * native exported functions. Each public method passes or receives a native node-map handle, then
 * calls HandleExceptions on the native exception pointer before using any result.
 */
#pragma warning disable 649
using System;
using System.Runtime.InteropServices;

using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    internal class FeaturePersistence : PInvoker
    {
        /// <summary>
        /// Every native entry point here reports failure through the out exception pointer rather
        /// than a return value, and takes its strings as UTF-8.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CFeaturePersistence_Load (
            [MarshalAs(UnmanagedType.LPUTF8Str)] string filename,
            IntPtr nodeMap,
            bool validate,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CFeaturePersistence_Save (
            [MarshalAs(UnmanagedType.LPUTF8Str)] string filename,
            IntPtr nodeMap,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CFeaturePersistence_LoadFromString (
            [MarshalAs(UnmanagedType.LPUTF8Str)] string features,
            out IntPtr pNodeMap,
            bool validate,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CFeaturePersistence_SaveToString (
            out IntPtr features,
            IntPtr nodeMap,
            out IntPtr exception);

        public static void Load (
            string filename,
            INodeMap nodeMap,
            bool validate = true)
        {
            // The node map must be an INodeMap.Wrapper, since only its NativeObject handle is
            // passed to native code.
            CFeaturePersistence_Load(filename, (nodeMap as INodeMap.Wrapper).NativeObject, validate, out IntPtr exception);

            HandleExceptions(exception);
        }

        public static void Save (
            string filename,
            INodeMap nodeMap)
        {
            CFeaturePersistence_Save(filename, (nodeMap as INodeMap.Wrapper).NativeObject, out IntPtr exception);

            HandleExceptions(exception);
        }

        public static void LoadFromString (
            string features,
            out INodeMap nodeMap,
            bool validate = true)
        {
            // Here the native side supplies the node map, returning its handle through
            // nativeNodeMap.
            CFeaturePersistence_LoadFromString(features, out IntPtr nativeNodeMap, validate, out IntPtr exception);

            HandleExceptions(exception);

            // Wrapping happens after HandleExceptions, so a failed load throws before nodeMap is
            // assigned.
            nodeMap = new INodeMap.Wrapper(nativeNodeMap, true);
        }

        public static void SaveToString (
            out string features,
            INodeMap nodeMap)
        {
            CFeaturePersistence_SaveToString(out IntPtr nativeFeatures, (nodeMap as INodeMap.Wrapper).NativeObject, out IntPtr exception);

            HandleExceptions(exception);

            // The native string pointer is converted only after the exception check, so a failed
            // save never reads it.
            features = nativeFeatures.AsString();
        }
    }
}
