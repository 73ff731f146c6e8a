#pragma warning disable 649
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native.Helpers;

using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Basler.Pylon.Internals.Native
{
    /// <summary>
    /// Static entry points into the native runtime for node callbacks, value correction, lifecycle,
    /// versions and pixel-format arithmetic. Each call forwards an exception pointer to
    /// HandleExceptions.
    /// </summary>
    internal class Global : PInvoker
    {
        internal delegate void CallbackDelegate (INode node);

        /// <summary>
        /// Native code calls this signature. The callback reports a managed failure through the ref
        /// pointer instead of letting a managed exception unwind across the native boundary.
        /// </summary>
        private delegate void CallbackFPtr (IntPtr node, ref IntPtr exception);
      
        /// <summary>
        /// This dictionary keeps each marshalled callback delegate alive for as long as it is
        /// registered. Without a managed reference, the garbage collector could collect the
        /// delegate while native code still holds its function pointer. The entries are keyed by
        /// the handle that native registration returns.
        /// </summary>
        private static ConcurrentDictionary<IntPtr, CallbackFPtr> _callbacks = new ConcurrentDictionary<IntPtr, CallbackFPtr>();

        /// <summary>
        /// Native code receives the destroy function, so it can free exception details that the
        /// managed callback allocated.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "Global_Register_1", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Global_Register (
            IntPtr pNode,
            CallbackFPtr fptr,
            ExceptionDetailsPointerBuilder.DestroyExceptionDetailsDelegate destroyExceptionDetails,
            CallbackType callbackType,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Global_Deregister (
            IntPtr pCallbackInfo,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long Global_CorrectIntValue (
            long min,
            long max,
            long inc,
            long value,
            ValueCorrection valueCorrection,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern double Global_CorrectDoubleValue (
            double min,
            double max,
            double value,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Global_PylonInitialize (out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Global_PylonTerminate (
            bool shutDownLogging,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Global_GetPylonVersion (
            ref uint major,
            ref uint minor,
            ref uint subminor,
            ref uint build,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Global_DisplayImage (
            long winIndex,
            IntPtr image,
            out IntPtr exception);

        /// <summary>
        /// The return value is marshalled straight to a string, unlike Global_GetVersionString,
        /// which returns a pointer that is converted with AsString.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern string Global_GetPylonVersionString (out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Global_GetVersionString (
            uint major,
            uint minor,
            uint subminor,
            uint build,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Global_SetProperty (
            int propertyId,
            IntPtr pData,
            long size,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint Global_BitPerPixel (
            PixelType pixelType,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint Global_SamplesPerPixel (
            PixelType pixelType,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint Global_BitDepth (
            PixelType pixelType,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Global_ComputeStride (
            ref long strideBytes,
            PixelType pixelType,
            uint width,
            long paddingX,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong Global_ComputeBufferSize (
            PixelType pixelType,
            uint width,
            uint height,
            long paddingX,
            out IntPtr exception);

        /// <summary>Returns if the item is readable.</summary>
        /// <param name="accessMode">The access mode of the item.</param>
        /// <returns>True if readable. False otherwise.</returns>
        public static bool IsReadable (AccessMode accessMode)
        {
            // Only RO and RW count as readable, and WO does not. NA and NI are likewise excluded.
            return (AccessMode.RO == accessMode || AccessMode.RW == accessMode);
        }

        /// <summary>Returns if the item is readable.</summary>
        /// <param name="item">The item to check.</param>
        /// <returns>True if readable. False otherwise</returns>
        public static bool IsReadable (IBase item)
        {
            // A null item counts as not readable rather than throwing. The other IBase overloads
            // follow the same rule.
            if (item != null)
            {
                return IsReadable(item.GetAccessMode());
            }

            return false;
        }

        /// <summary>Returns if the item is writable.</summary>
        /// <param name="accessMode">The access mode of the item.</param>
        /// <returns>True if writable. False otherwise.</returns>
        public static bool IsWritable (AccessMode accessMode)
        {
            return (AccessMode.WO == accessMode || AccessMode.RW == accessMode);
        }

        /// <summary>Returns if the item is writable.</summary>
        /// <param name="item">The item to check.</param>
        /// <returns>True if writable. False otherwise</returns>
        public static bool IsWritable (IBase item)
        {
            if (item != null)
            {
                return IsWritable(item.GetAccessMode());
            }

            return false;
        }

        /// <summary>Returns if the item is implemented.</summary>
        /// <param name="accessMode">The access mode of the item.</param>
        /// <returns>True if implemented. False otherwise.</returns>
        public static bool IsImplemented (AccessMode accessMode)
        {
            // Only NI counts as not implemented. An item whose mode is NA is still implemented.
            return (AccessMode.NI != accessMode);
        }

        /// <summary>Returns if the item is implemented.</summary>
        /// <param name="item">The item to check.</param>
        /// <returns>True if implemented. False otherwise</returns>
        public static bool IsImplemented (IBase item)
        {
            if (item != null)
            {
                return IsImplemented(item.GetAccessMode());
            }

            return false;
        }

        /// <summary>Returns if the item is available.</summary>
        /// <param name="accessMode">The access mode of the item.</param>
        /// <returns>True if availble. False otherwise.</returns>
        public static bool IsAvailable (AccessMode accessMode)
        {
            // Available means implemented and not NA. Any readable or writable mode therefore also
            // counts as available.
            return (AccessMode.NA != accessMode && AccessMode.NI != accessMode);
        }

        /// <summary>Returns is the item is available.</summary>
        /// <param name="item">The item to check.</param>
        /// <returns>True if available. False otherwise</returns>
        public static bool IsAvailable (IBase item)
        {
            if (item != null)
            {
                return IsAvailable(item.GetAccessMode());
            }

            return false;
        }

        /// <summary> Registers a callback for the node: the callback will be fired if value of the node has been changed. </summary>
        /// <param name="node"> The specified node. </param>
        /// <param name="delegate"> The registered callback. </param>
        /// <param name="callbackType"> The callbackType for this registration. </param>
        /// <returns> An IntPtr-object for this registration. Needed to deregister the delegate again. </returns>
        public static IntPtr Register (
            INode node,
            CallbackDelegate @delegate,
            CallbackType callbackType = CallbackType.PostInsideLock)
        {
            // The delegate is created first so that the same instance is passed to native code and
            // then stored in the dictionary. If two separate conversions were made, the stored
            // reference would not protect the instance native code holds.
            var callback = ConvertToCallbackFPtr(@delegate);

            IntPtr callbackHandle = Global_Register(
                (node as INode.Wrapper).NativeObject,
                callback,
                ExceptionDetailsPointerBuilder.DestroyExceptionDetails,
                callbackType,
                out IntPtr exception);

            // The handle is stored only after the exception check, so a failed registration leaves
            // no entry behind. If native code hands back a handle that is already present, TryAdd
            // keeps the older delegate and ignores the new one.
            HandleExceptions(exception);
            _callbacks.TryAdd(callbackHandle, callback);
            // Callers must keep this handle and pass it to Deregister. The handle is also the only
            // key by which the delegate can be released.
            return callbackHandle;
        }

        /// <summary>Deregisters a callback.</summary>
        /// <param name="callbackHandle">The callback handle corresponding to a callback.</param>
        public static void Deregister (IntPtr callbackHandle)
        {
            Global_Deregister(callbackHandle, out IntPtr exception);

            HandleExceptions(exception);
            // The delegate is released only after native deregistration has succeeded. If
            // Deregister throws, the entry and the delegate stay in place. An unknown handle is
            // ignored by the removal.
            _callbacks.Remove(callbackHandle, out _);
        }
    
        private static CallbackFPtr ConvertToCallbackFPtr (CallbackDelegate @delegate)
        {
            return (IntPtr node, ref IntPtr exception) =>
            {
                // The exception pointer is cleared on every call, so a value left over from
                // earlier is never reported as a failure of this one.
                exception = IntPtr.Zero;
                try
                {
                    // Each invocation wraps the native node in a new wrapper. Callers cannot rely
                    // on receiving the same INode instance twice.
                    @delegate(new INode.Wrapper(node));
                }
                catch (Exception e)
                {
                    // The exception is caught and turned into a native details pointer, because an
                    // exception must not propagate into native code. Native code later frees the
                    // pointer with DestroyExceptionDetails.
                    exception = ExceptionDetailsPointerBuilder.Build(e);
                }
            };
        }


        /// <summary>Corrects a value to be in-line with increments.</summary>
        /// <param name="min">The min value.</param>
        /// <param name="max">The max value.</param>
        /// <param name="inc">The increment.</param>
        /// <param name="value">The value to correct.</param>
        /// <param name="valueCorrection">The type of correction.</param>
        /// <returns>Corrected value.</returns>
        public static long CorrectIntValue (long min, long max, long inc, long value, ValueCorrection valueCorrection)
        {
            // All of the rounding and clamping happens natively, and valueCorrection selects the
            // mode. Invalid bounds or increments surface as an exception through HandleExceptions,
            // not through the return value.
            long result = Global_CorrectIntValue(min, max, inc, value, valueCorrection, out IntPtr exception);

            HandleExceptions(exception);
            return result;
        }

        /// <summary>Corrects a float value to be in-line with increments.</summary>
        /// <param name="min">The min value.</param>
        /// <param name="max">The max value.</param>
        /// <param name="value">The value to correct.</param>
        /// <returns>Corrected value.</returns>
        public static double CorrectDoubleValue (double min, double max, double value)
        {
            // Unlike the integer version, this takes no increment or correction mode. Only min and
            // max constrain the result.
            double result = Global_CorrectDoubleValue(min, max, value, out IntPtr exception);

            HandleExceptions(exception);
            return result;
        }

        /// <summary>Needs to be called once before pylon can be used.</summary>
        public static void PylonInitialize ()
        {
            Global_PylonInitialize(out IntPtr exception);

            HandleExceptions(exception);
        }

        /// <summary>Needs to be called once before existing the application to cleanup pylon resources.</summary>
        /// <param name="shutDownLogging">Determines if the logging is to be shut down.</param>
        public static void PylonTerminate (bool shutDownLogging = true)
        {
            Global_PylonTerminate(shutDownLogging, out IntPtr exception);

            HandleExceptions(exception);
        }

        /// <summary>Returns the current version numbers of the Pylon software.</summary>
        /// <param name="major">Returns the major version number.</param> 
        /// <param name="minor">Returns the minor version number.</param>
        /// <param name="subminor">Returns the subminor version number.</param>
        /// <param name="build">Returns the build version number.</param>
        public static void GetPylonVersion (ref uint major, ref uint minor, ref uint subminor, ref uint build)
        {
            // The version numbers are returned through the ref parameters. Their values are only
            // meaningful if HandleExceptions does not throw.
            Global_GetPylonVersion(ref major, ref minor, ref subminor, ref build, out IntPtr exception);

            HandleExceptions(exception);
        }

        /// <summary>
        /// The attribute restricts this method to Windows.
        /// </summary>
        [SupportedOSPlatform("windows")]
        /// <summary>Displays an image in a window. Not supported on Linux.</summary>
        /// <param name="winIndex">The index of the Pylon Image window to activate for display.</param> 
        /// <param name="image">The image to display.</param>
        public static void DisplayImage (long winIndex, IImage image)
        {
            // The image must be an IImage.Wrapper so that its native object can be passed. Any
            // other implementation fails at the dereference.
            Global_DisplayImage(winIndex, (image as IImage.Wrapper).NativeObject, out IntPtr exception);

            HandleExceptions(exception);
        }

        /// <summary>Returns the current version of the Pylon software as a string.</summary>
        /// <returns>Current version of the Pylon software.</returns>
        public static string GetPylonVersionString ()
        {
            string retVal = Global_GetPylonVersionString(out IntPtr exception);

            HandleExceptions(exception);

            return retVal;
        }

        /// <summary>Returns a version string.</summary>
        /// <param name="major">Major version number.</param> 
        /// <param name="minor">Minor version number.</param>
        /// <param name="subminor">Subminor version number.</param>
        /// <param name="build">Build number.</param>
        /// <returns>A version string.</returns>
        public static string GetVersionString (uint major, uint minor, uint subminor, uint build)
        {
            IntPtr pStr = Global_GetVersionString(major, minor, subminor, build, out IntPtr exception);

            HandleExceptions(exception);

            return pStr.AsString();
        }

        /// <summary>Registers a per-property GenTL SetProperty() function.</summary>
        /// <param name="propertyId">The element's identifier for which the function shall be set.</param> 
        /// <param name="pData">Pointer to a data structure to be sent from the consumer to the element.</param>
        /// <param name="size">The size of the data in the buffer.</param>
        public static void SetProperty (int propertyId, IntPtr pData, long size)
        {
            Global_SetProperty(propertyId, pData, size, out IntPtr exception);

            HandleExceptions(exception);
        }

        /// <summary>Computes the number of data bits required to transmit one uncompressed pixel in the specified pixel type.</summary>
        /// <param name="pixelType">The pixel type to compute for.</param> 
        /// <returns>The nr of bits for the given pixel type</returns>
        public static uint BitPerPixel (PixelType pixelType)
        {
            uint retVal = Global_BitPerPixel(pixelType, out IntPtr exception);

            HandleExceptions(exception);

            return retVal;
        }

        /// <summary>Computes the number of components in a pixel of the specified pixel type.</summary>
        /// <param name="pixelType">The pixel type to compute for.</param> 
        /// <returns>The nr of samples per pixel.</returns>
        public static uint SamplesPerPixel (PixelType pixelType)
        {
            uint retVal = Global_SamplesPerPixel(pixelType, out IntPtr exception);

            HandleExceptions(exception);

            return retVal;
        }

        /// <summary>Computes the nominal bit depth required to store one pixel of the specified pixel type without padding.</summary>
        /// <param name="pixelType">The pixel type to compute for.</param> 
        /// <returns>The sum of all bits of a pixel of the specified pixel type.</returns>
        public static uint BitDepth (PixelType pixelType)
        {
            uint retVal = Global_BitDepth(pixelType, out IntPtr exception);

            HandleExceptions(exception);

            return retVal;
        }

        /// <summary>Computes a stride based on the pixel type, the image width and the padding of each row.</summary>
        /// <param name="strideBytes">Returns the stride in bytes.</param>
        /// <param name="pixelType">The pixel type of the image.</param> 
        /// <param name="width">The width of the image.</param>
        /// <param name="paddingX">The number of bytes used as padding after each row.</param>
        /// <returns>True if a stride has been computed, false otherwise.</returns>
        public static bool ComputeStride (ref long strideBytes, PixelType pixelType, uint width, long paddingX = 0)
        {
            // The return value tells whether a stride could be computed for this pixel type. If it
            // is false, strideBytes should not be treated as a valid result.
            bool retVal = Global_ComputeStride(ref strideBytes, pixelType, width, paddingX, out IntPtr exception);

            HandleExceptions(exception);

            return retVal;
        }

        /// <summary>Computes the required buffer size based on the pixel type, image width, image height and padding.</summary>
        /// <param name="pixelType">The pixel type of the image.</param> 
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        /// <param name="paddingX">The number of bytes used as padding after each row.</param>
        /// <returns>The size of the data buffer.</returns>
        public static ulong ComputeBufferSize (PixelType pixelType, uint width, uint height, long paddingX = 0)
        {
            // The size comes back as ulong, so large width, height and padding combinations are
            // carried without the sign limits of long.
            var retVal = Global_ComputeBufferSize(pixelType, width, height, paddingX, out IntPtr exception);

            HandleExceptions(exception);

            return retVal;
        }
    }
}
