namespace Basler.Pylon.Internals.Native
{
    using System;
    using System.Runtime.InteropServices;
    using Basler.Pylon.Internals.Native.Helpers;

    /// <summary>
    /// This class can be used to determine a compression descriptor for cameras that support
    /// image decompression. An instance can also be used to decompress images if a compression
    /// descriptor is available.
    /// </summary>
    internal class ImageDecompressor : NativeObjectWrapper, IDisposable
    {
        /// <summary>
        /// The class keeps its own copy of the pointer and mirrors it into base.NativeObject on
        /// every set, so the two stay equal. Setting zero clears both.
        /// </summary>
        internal nint NativeObject
        {
            get
            {
                return _nativeObject;
            }
            set
            {
                _nativeObject = value;
                // CastToParent reads the NativeObject getter, so _nativeObject must be assigned
                // first. Swapping these two lines would push the previous pointer into the base.
                base.NativeObject = CastToParent();
            }
        }

        /// <summary>
        /// The base receives IntPtr.Zero and the flag. The pointer is assigned afterwards through
        /// NativeObject so that the base copy is set too.
        /// </summary>
        internal ImageDecompressor(nint nativeObject, bool shouldManageNativeMemory = true)
            : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
        }

        /// <summary>
        /// Without an explicit base call, this uses the base's parameterless constructor, so the
        /// wrapper owns its native object, as with the internal constructor. The same holds for
        /// the three constructors below.
        /// </summary>
        public ImageDecompressor()
            {
                NativeObject = CImageDecompressor__New();
            }

        /// <summary>
        /// This stores whatever CImageDecompressor__New_2 returns for the source's pointer and
        /// frees it in its own FreeNativeObject, separately from the source instance.
        /// </summary>
        public ImageDecompressor(ImageDecompressor imageDecompressor)
            {
                NativeObject = CImageDecompressor2__New(imageDecompressor.NativeObject);
            }

        public ImageDecompressor(nint compressionDescriptor, ulong sizeCompressionDescriptor)
            {
                NativeObject = CImageDecompressor__New(compressionDescriptor, sizeCompressionDescriptor);
            }

        public ImageDecompressor(INodeMap nodeMap)
            {
                // nodeMap must be a non-null INodeMap.Wrapper. Any other value makes the as cast
                // yield null, and the property access then throws NullReferenceException. The same
                // rule holds wherever nodeMap is cast below.
                NativeObject = CImageDecompressor__New((nodeMap as INodeMap.Wrapper).NativeObject);
            }

        /// <summary>
        /// Checks if the current image decompressor has compression descriptor.
        /// </summary>
        /// <returns>
        /// true if the current image decompressor has compression descriptor; otherwise, false.
        /// </returns>
        public bool HasCompressionDescriptor()
            {
                // IntPtr and nint are the same type, so these locals match the out nint parameters
                // of the extern declarations.
                IntPtr exception;
                var retVal = CImageDecompressor_HasCompressionDescriptor(NativeObject, out exception);
                PInvoker.HandleExceptions(exception);
                return retVal;
            }

        /// <summary>
        /// Resets the compression descriptor.
        /// </summary>
        /// <remarks>
        /// This method is used to reset the compression descriptor of the current instance.
        /// </remarks>
        public void ResetCompressionDescriptor()
            {
                IntPtr exception;
                CImageDecompressor_ResetCompressionDescriptor(NativeObject, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// Sets the compression descriptor for the image decompressor.
        /// </summary>
        /// <param name="compressionDescriptor">The compression descriptor.</param>
        /// <param name="sizeCompressionDescriptor">The size of the compression descriptor.</param>
        /// <remarks>
        /// This method is not thread-safe.
        /// </remarks>
        public void SetCompressionDescriptor(nint compressionDescriptor, ulong sizeCompressionDescriptor)
            {
                IntPtr exception;
                CImageDecompressor_SetCompressionDescriptor(NativeObject, compressionDescriptor, sizeCompressionDescriptor, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// Sets the compression descriptor for the image decompressor.
        /// </summary>
        /// <param name="nodeMap">The node map.</param>
        /// <exception cref="GenericException">Thrown when an exception occurs during the execution of the method.</exception>
        /// <remarks>
        /// This method is thread-safe.
        /// </remarks>
        public void SetCompressionDescriptor(INodeMap nodeMap)
            {
                IntPtr exception;
                CImageDecompressor_SetCompressionDescriptor(NativeObject, (nodeMap as INodeMap.Wrapper).NativeObject, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// Retrieves the compression mode of an image decompressor.
        /// </summary>
        /// <param name="nodeMap">The image decompressor's node map.</param>
        /// <returns>The compression mode of the image decompressor.</returns>
        public CompressionMode GetCompressionMode(INodeMap nodeMap)
        {
            IntPtr exception;
            // This passes both this decompressor's pointer and the node map's native pointer.
            var retVal = CImageDecompressor_GetCompressionMode(NativeObject, (nodeMap as INodeMap.Wrapper).NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Retrieves the compression descriptor for an image decompressor.
        /// </summary>
        /// <param name="compressionDescriptor">The compression descriptor.</param>
        /// <param name="sizeCompressionDescriptor">The size of the compression descriptor.</param>
        /// <exception cref="GenericException">Thrown if an exception occurs during execution.</exception>
        /// <remarks>This method is not thread safe.</remarks>
        public void GetCompressionDescriptor(IntPtr compressionDescriptor, ref ulong sizeCompressionDescriptor)
            {
                IntPtr exception;
                // sizeCompressionDescriptor is passed by reference, so native code can read the
                // buffer size and write a size back. Check its value after the call.
                CImageDecompressor_GetCompressionDescriptor(NativeObject, compressionDescriptor, ref sizeCompressionDescriptor, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// Retrieves the compression descriptor from the image decompressor.
        /// </summary>
        /// <param name="compressionDescriptor">The compression descriptor.</param>
        /// <param name="sizeCompressionDescriptor">The size of the compression descriptor.</param>
        /// <param name="nodeMap">The image decompressor's node map.</param>
        /// <exception cref="GenericException">Thrown if an error occurs while retrieving the compression descriptor.</exception>
        /// <remarks>This method is thread-safe.</remarks>
        public static void GetCompressionDescriptor(IntPtr compressionDescriptor, ref ulong sizeCompressionDescriptor, INodeMap nodeMap)
            {
                IntPtr exception;
                CImageDecompressor_GetCompressionDescriptor(compressionDescriptor, ref sizeCompressionDescriptor, (nodeMap as INodeMap.Wrapper).NativeObject, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// Retrieves the compression information for an image decompressor from a data stream.
        /// </summary>
        /// <param name="compressionInfo">The compression information.</param>
        /// <param name="grabBuffer">The buffer containing the data stream.</param>
        /// <param name="payloadSize">The size of the data stream.</param>
        /// <param name="endianness">The byte order of the stream.</param>
        /// <returns>
        /// <see langword="true"/> if compression information was successfully retrieved, otherwise <see langword="false"/>.
        /// </returns>
        public static bool GetCompressionInfo(ref CompressionInfo compressionInfo, IntPtr grabBuffer, ulong payloadSize, Endianness endianness = Endianness.Auto)
            {
                IntPtr exception;
                // A false return and a native exception are separate outcomes. The exception goes
                // through HandleExceptions, while false is returned as it is.
                var retVal = CImageDecompressor_GetCompressionInfo(ref compressionInfo, grabBuffer, payloadSize, endianness, out exception);
                PInvoker.HandleExceptions(exception);
                return retVal;
            }

        /// <summary>
        /// Computes the hash value of a compression descriptor for image decompression.
        /// </summary>
        /// <param name="hash">The hash value of the compression descriptor.</param>
        /// <param name="sizeHash">The size of the hash value.</param>
        /// <param name="compressionDescriptor">The compression descriptor.</param>
        /// <param name="sizeCompressionDescriptor">The size of the compression descriptor.</param>
        /// <exception cref="GenericException">GenericException is thrown when an exception occurs during the execution of the method.</exception>
        /// <remarks>This method is thread-safe and does not require any special setup.</remarks>
        public static void ComputeCompressionDescriptorHash(IntPtr hash, ref ulong sizeHash, IntPtr compressionDescriptor, ulong sizeCompressionDescriptor)
            {
                IntPtr exception;
                // This is static and touches no decompressor instance; it works only on the
                // caller's buffers, with sizeHash passed by reference.
                CImageDecompressor_ComputeCompressionDescriptorHash(hash, ref sizeHash, compressionDescriptor, sizeCompressionDescriptor, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// Retrieves the compression descriptor hash from the image decompressor.
        /// </summary>
        /// <param name="hash">The hash value to retrieve.</param>
        /// <param name="sizeHash">The size of the hash value to retrieve.</param>
        /// <exception cref="GenericException">Thrown if an exception occurs while retrieving the compression descriptor hash.</exception>
        public void GetCompressionDescriptorHash(IntPtr hash, ref ulong sizeHash)
            {
                IntPtr exception;
                CImageDecompressor_GetCompressionDescriptorHash(NativeObject, hash, ref sizeHash, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// Retrieves the hash of the compression descriptor used by the image decompressor.
        /// </summary>
        /// <param name="hash">The hash of the compression descriptor.</param>
        /// <param name="sizeHash">The size of the hash.</param>
        /// <param name="nodeMap">The node map of the image decompressor.</param>
        /// <exception cref="GenericException">Thrown when an exception occurs while retrieving the compression descriptor hash.</exception>
        /// <remarks> This method is thread-safe. </remarks>
        public static void GetCompressionDescriptorHash(IntPtr hash, ref ulong sizeHash, INodeMap nodeMap)
            {
                IntPtr exception;
                CImageDecompressor_GetCompressionDescriptorHash(hash, ref sizeHash, (nodeMap as INodeMap.Wrapper).NativeObject, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// <para>Determines the hash of the compression descriptor of a data stream.</para>
        /// <para>A hash of a data stream decompressed with a compression descriptor matching for data stream
        /// can be retrieved via CGrabBufferInfo::GetCompressionDescriptorHash.</para>
        /// </summary>
        /// <param name="hash">The hash value of the compression descriptor.</param>
        /// <param name="sizeHash">The size of the hash value.</param>
        /// <param name="grabBuffer">The grab buffer containing the JPEG image data to be decompressed.</param>
        /// <param name="payloadSize">The size of the JPEG image data in the grab buffer.</param>
        /// <param name="endianness">The byte order of the JPEG image data.</param>
        /// <exception cref="GenericException">An error occurred while computing the compression descriptor hash.</exception>
        /// <remarks>This method is thread-safe.</remarks>
        public static void GetCompressionDescriptorHash(IntPtr hash, ref ulong sizeHash, IntPtr grabBuffer, ulong payloadSize, Endianness endianness = Endianness.Auto)
            {
                IntPtr exception;
                CImageDecompressor_GetCompressionDescriptorHash(hash, ref sizeHash, grabBuffer, payloadSize, endianness, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// Retrieves the image size for decompression using the provided node map.
        /// </summary>
        /// <param name="nodeMap">The image decompressor's node map.</param>
        /// <returns>The image size for decompression.</returns>
        /// <exception cref="GenericException">Thrown when an exception occurs during the execution of the method.</exception>
        /// <remarks>This method is thread-safe.</remarks>
        public static ulong GetImageSizeForDecompression(INodeMap nodeMap)
            {
                IntPtr exception;
                var retVal = CImageDecompressor_GetImageSizeForDecompression((nodeMap as INodeMap.Wrapper).NativeObject, out exception);
                PInvoker.HandleExceptions(exception);
                return retVal;
            }

        /// <summary>
        /// Decompresses an image using the specified output buffer, compression information, and grab buffer.
        /// </summary>
        /// <param name="outputBuffer">The output buffer to store the decompressed image.</param>
        /// <param name="outCompressionInfo">The compression information of the image.</param>
        /// <param name="sizeOutputBuffer">The size of the output buffer.</param>
        /// <param name="grabBuffer">The buffer containing the compressed image data.</param>
        /// <param name="payloadSize">The size of the compressed image data.</param>
        /// <exception cref="GenericException">Thrown when an exception occurs during the decompression process.</exception>
        public void DecompressImage(IntPtr outputBuffer, ref CompressionInfo outCompressionInfo, ref ulong sizeOutputBuffer, IntPtr grabBuffer, ulong payloadSize)
            {
                IntPtr exception;
                // sizeOutputBuffer carries the output buffer's size in. It and outCompressionInfo
                // are both passed by reference and may be updated by native code.
                CImageDecompressor_DecompressImage(NativeObject, outputBuffer, ref outCompressionInfo, ref sizeOutputBuffer, grabBuffer, payloadSize, out exception);
                PInvoker.HandleExceptions(exception);
            }

        /// <summary>
        /// Frees the resources associated with the native object.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            // Zeroing goes through the NativeObject setter, so it also clears the base pointer,
            // and later calls do not reuse the freed address.
            CImageDecompressor__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        /// <summary>
        /// Returns the native pointer to be used as the base class pointer.
        /// </summary>
        private protected IntPtr CastToParent()
        {
            // The same pointer serves as both the base and the derived view, with no offset
            // applied.
            return NativeObject;
        }

        /// <summary>
        /// Dispose(false) marks the finalizer path, where other managed objects must not be
        /// touched.
        /// </summary>
        ~ImageDecompressor()
        {
            Dispose(false);
        }

        /// <summary>
        /// This is the backing field for NativeObject. Write it only through the property so the
        /// base pointer stays in sync.
        /// </summary>
        nint _nativeObject;
        /// <summary>
        /// C exports cannot be overloaded, so the EntryPoint suffix selects the native function.
        /// The managed overloads share a name, but each suffix must match exactly one export.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor__New_1", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint CImageDecompressor__New();

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor__New_2", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint CImageDecompressor2__New(nint imageDecompressor);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor__New_3", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint CImageDecompressor__New(nint compressionDescriptor, ulong sizeCompressionDescriptor);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor__New_4", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint CImageDecompressor__New(nint nodeMap);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CImageDecompressor_HasCompressionDescriptor(nint self, out nint exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_ResetCompressionDescriptor(nint self, out nint exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor_SetCompressionDescriptor_1", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_SetCompressionDescriptor(nint self, nint compressionDescriptor, ulong sizeCompressionDescriptor, out nint exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor_SetCompressionDescriptor_2", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_SetCompressionDescriptor(nint self, nint nodeMap, out nint exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern CompressionMode CImageDecompressor_GetCompressionMode(nint self, nint nodeMap, out nint exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor_GetCompressionDescriptor_1", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_GetCompressionDescriptor(nint self, nint compressionDescriptor, ref ulong sizeCompressionDescriptor, out nint exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor_GetCompressionDescriptor_2", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_GetCompressionDescriptor(nint compressionDescriptor, ref ulong sizeCompressionDescriptor, nint nodeMap, out nint exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor_GetCompressionInfo_1", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CImageDecompressor_GetCompressionInfo(ref CompressionInfo compressionInfo, nint grabBuffer, ulong payloadSize, Endianness endianness, out nint exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_ComputeCompressionDescriptorHash(nint hash, ref ulong sizeHash, nint compressionDescriptor, ulong sizeCompressionDescriptor, out nint exception);

        /// <summary>
        /// The three hash overloads differ only in EntryPoint suffix and parameter list. Keep each
        /// suffix paired with its own parameter layout.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor_GetCompressionDescriptorHash_1", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_GetCompressionDescriptorHash(nint self, nint hash, ref ulong sizeHash, out nint exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor_GetCompressionDescriptorHash_2", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_GetCompressionDescriptorHash(nint hash, ref ulong sizeHash, nint nodeMap, out nint exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor_GetCompressionDescriptorHash_3", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_GetCompressionDescriptorHash(nint hash, ref ulong sizeHash, nint grabBuffer, ulong payloadSize, Endianness endianness, out nint exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong CImageDecompressor_GetImageSizeForDecompression(nint nodeMap, out nint exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageDecompressor_DecompressImage_1", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor_DecompressImage(nint self, nint outputBuffer, ref CompressionInfo outCompressionInfo, ref ulong sizeOutputBuffer, nint grabBuffer, ulong payloadSize, out nint exception);

        /// <summary>
        /// The free function has no exception parameter, so failures while freeing are not reported
        /// to managed code.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageDecompressor__Free(nint self);
    }
}
