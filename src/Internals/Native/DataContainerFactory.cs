using System;
using System.IO;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    /// <summary>
    /// Basler.Pylon.ExternC DataContainerFactory_* methods.
    /// </summary>
    internal class DataContainerFactory : PInvoker
    {
        /// <summary>
        /// Wraps the pylon DataContainerFactory_CreateFromFile() method (in this case, it creates a PylonDataContainer).
        /// </summary>
        /// <returns>A new instance.</returns>
        /// <exception cref="DllNotFoundException">Missing pylon installation or unsupported processor platform.</exception>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        static extern void DataContainerFactory_CreateFromFile([MarshalAs(UnmanagedType.LPUTF8Str)] string fileName,
            IntPtr context, out System.IntPtr container, out IntPtr grabResultPtr, out IntPtr bufferAddress,
            out IntPtr exception);

        /// <summary>
        /// Wraps the pylon DataContainerFactory_CreateFromFile() method.
        /// </summary>
        /// <returns>A new instance.</returns>
        /// <exception cref="DllNotFoundException">Missing pylon installation or unsupported processor platform.</exception>
        public static IDataContainer CreateFromFile(string fileName)
        {
            // Null, empty and whitespace-only names are rejected before the file check, which
            // would otherwise fail with a less specific message.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("The fileName must be specified.");
            }

            if (!File.Exists(fileName))
            {
                throw new InvalidOperationException("The file does not exist.");
            }

            // The context is passed to native code as a GCHandle so the callee can reach this
            // managed object; the handle must be freed exactly once, either on a native error or
            // when the grab result is released.
            var bufferContext = new NativeBufferContext();
            var contextHandle = (IntPtr)GCHandle.Alloc(bufferContext);
            DataContainerFactory_CreateFromFile(fileName, contextHandle, out var container,
                out var grabResultPtr, out var bufferAddress, out var exception);
            // On a native exception the handle is freed here before the throw, since no GrabResult
            // exists yet to take over that duty.
            HandleExceptions(exception,
                () => GCHandle.FromIntPtr(contextHandle).Free());

            // The buffer address is only known after the native call, so it is stored on the
            // context afterwards.
            bufferContext.CreatedPinnedBuffer = bufferAddress;

            var pylonDataContainer = new PylonDataContainer(container, true);
            // The grab result owns the handle release. This copy is disposed when this method
            // returns; the DataContainer keeps its own copy, which holds the handle until released.
            using var grabResult = new GrabResult(grabResultPtr, () => GCHandle.FromIntPtr(contextHandle).Free());
            return new DataContainer(pylonDataContainer, grabResult);
        }
    }
}
