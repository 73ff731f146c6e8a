namespace Basler.Pylon.Internals.Native
{
    using System;
    using System.Runtime.InteropServices;
    using Basler.Pylon.Internals.Native.Helpers;

    internal class GrabResult : SharedNativeObjectWrapper, IDisposable
    {
        /// <summary>
        /// Every native entry point here reports failure through the out exception pointer rather
        /// than the return value. Each wrapper method hands that pointer to
        /// PInvoker.HandleExceptions before the return value is used.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CGrabResultPtr_IsUnique(IntPtr self, out IntPtr exception);

        /// <summary>
        /// bool returns use the default P/Invoke marshaling: a 4-byte BOOL where any nonzero value
        /// is true. Changing the native return width requires a MarshalAs attribute on these
        /// declarations.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CGrabResultData_GrabSucceeded(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CGrabResultData_GetErrorDescription(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint CGrabResultData_GetErrorCode(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern PayloadType CGrabResultData_GetPayloadType(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern PixelType CGrabResultData_GetPixelType(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint CGrabResultData_GetWidth(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint CGrabResultData_GetHeight(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint CGrabResultData_GetOffsetX(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint CGrabResultData_GetOffsetY(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint CGrabResultData_GetPaddingX(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint CGrabResultData_GetPaddingY(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CGrabResultData_GetBuffer(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long CGrabResultData_GetPayloadSize(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong CGrabResultData_GetBlockID(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong CGrabResultData_GetTimeStamp(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CGrabResultData_GetStride(IntPtr self, ref Int64 strideBytes, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long CGrabResultData_GetImageSize(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long CGrabResultData_GetID(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long CGrabResultData_GetImageNumber(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long CGrabResultData_GetNumberOfSkippedImages(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CGrabResultData_IsChunkDataAvailable(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CGrabResultData_GetChunkDataNodeMap(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CGrabResultData_HasCRC(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CGrabResultData_CheckCRC(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CGrabResultData_GetBufferContext(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CGrabResultData_GetDataContainer(IntPtr self, out IntPtr exception);

        /// <summary>
        /// The free function takes no exception out parameter, so failures while freeing are not
        /// reported to managed code.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CGrabResultPtr__Free(IntPtr self);

        /// <summary>
        /// NativeObject stays unset until Initialize is called.
        /// </summary>
        public GrabResult()
        { }

        /// <summary>
        /// The base is built with IntPtr.Zero, and the pointer is assigned afterwards through
        /// NativeObject. No dispose callback is set, so freeing this instance runs no OnDispose.
        /// </summary>
        internal GrabResult(IntPtr nativePtrObject)
            : base(IntPtr.Zero)
        {
            NativeObject = nativePtrObject;
        }

        /// <summary>
        /// This works like the constructor above, but onDispose runs after the native free in
        /// FreeSharedNativeObject. It may be null.
        /// </summary>
        internal GrabResult(IntPtr nativePtrObject, Action onDispose)
            : base(IntPtr.Zero)
        {
            NativeObject = nativePtrObject;
            OnDispose = onDispose;
        }

        /// <summary>
        /// The base copy constructor receives other, and the dispose callback is copied too. Every
        /// copy carries the same OnDispose, and any copy that reaches FreeSharedNativeObject
        /// invokes it.
        /// </summary>
        internal GrabResult(GrabResult other)
            : base(other)
        {
            OnDispose = other.OnDispose;
        }

        /// <summary>
        /// This forwards to the base, so the pointer can be supplied after parameterless
        /// construction.
        /// </summary>
        internal void Initialize(IntPtr nativePtrObject)
        {
            base.Initialize(nativePtrObject);
        }

        /// <summary>
        /// new hides the base property to make it reachable as internal. Both accessors forward to
        /// the base with no extra logic.
        /// </summary>
        internal new IntPtr NativeObject
        {
            get { return base.NativeObject; }
            set { base.NativeObject = value; }
        }

        /// <summary>
        /// This is null unless a constructor set it. It is invoked with ?., so a missing callback
        /// is skipped.
        /// </summary>
        private Action OnDispose { get; set; }
        /// <summary>
        /// Releases the grab result.
        /// </summary>
        public void Release()
        {
            // This frees through the base. IsValid then reports the base's IsReleased state
            // inverted.
            FreeNativeObject();
        }

        /// <summary>
        /// Determines if the grab result is valid.
        /// </summary>
        /// <returns>true if the grab result is valid, false otherwise</returns>
        public bool IsValid()
        {
            return !IsReleased;
        }

        /// <summary>
        /// Indicates if the grab result is the only owner of its underlying data.
        /// </summary>
        /// <returns>true if the object is the only owner of its grab result data, otherwise false. </returns>
        /// <remarks> If this method returns true it is safe to modify the underlying grab result binary data, e.g.
        /// when performing memory the image.  
        /// The result is unspecified if the function returns false, since it does not provide 
        /// thread-safety. Hence, the result may become outdated immediately after the function 
        /// call, if another thread simultaneously decides to leave the ownership. </remarks>
        public bool IsUnique()
        {
            // When IsSingle is false, false is returned without asking native code. So a false
            // result also covers the case where uniqueness was not checked at all.
            if (IsSingle) // Avoid blowing up in native code.
            {
                IntPtr exception;
                bool retVal = CGrabResultPtr_IsUnique(NativeObject, out exception);
                PInvoker.HandleExceptions(exception);
                return retVal;
            }
            return false;
        }

        /// <summary>
        /// This method applies to images that are grabbed with a camera object.
        /// It indicates if the grab succeeded and the image buffer can be accessed.
        /// </summary>
        /// <returns>true if the grab succeeded, otherwise false</returns>
        public bool GrabSucceeded()
        {
            IntPtr exception;
            bool retVal = CGrabResultData_GrabSucceeded(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets an error description.
        /// This method returns a valid error description only if GrabSucceeded returned false.
        /// </summary>
        /// <returns>string containing an error description</returns>
        public string GetErrorDescription()
        {
            IntPtr exception;
            IntPtr retVal = CGrabResultData_GetErrorDescription(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal.AsString();
        }

        /// <summary>
        /// Gets an error code.
        /// This method returns a valid error code only if GrabSucceeded returned false.
        /// </summary>
        /// <returns>uint containing an error code</returns>
        public uint GetErrorCode()
        {
            IntPtr exception;
            uint retVal = CGrabResultData_GetErrorCode(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Get the image data payload type.
        /// </summary>
        /// <returns>an instance of the PayloadType enum which indicates the type of data in the payload</returns>
        public PayloadType GetPayloadType()
        {
            IntPtr exception;
            PayloadType retVal = CGrabResultData_GetPayloadType(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Get the image pixel type.
        /// </summary>
        /// <returns>an instance of the PixelType enum which tells how individual pixels are encoded</returns>
        public PixelType GetPixelType()
        {
            IntPtr exception;
            var retVal = CGrabResultData_GetPixelType(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Get the image width.
        /// </summary>
        /// <returns>the image width in pixels</returns>
        public uint GetWidth()
        {
            IntPtr exception;
            uint retVal = CGrabResultData_GetWidth(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Get the image height.
        /// </summary>
        /// <returns>the image height in pixels</returns>
        public uint GetHeight()
        {
            IntPtr exception;
            uint retVal = CGrabResultData_GetHeight(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the horizontal offset (ROI x position) of the image in pixels.
        /// </summary>
        /// <returns>the horizontal offset in pixels</returns>
        public uint GetOffsetX()
        {
            IntPtr exception;
            uint retVal = CGrabResultData_GetOffsetX(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the vertical offset (ROI y position) of the image in pixels.
        /// </summary>
        /// <returns>the vertical offset in pixels.</returns>
        public uint GetOffsetY()
        {
            IntPtr exception;
            uint retVal = CGrabResultData_GetOffsetY(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the horizontal size of the padding area preceding an image row.
        /// </summary>
        /// <returns>the number of bytes</returns>
        public uint GetPaddingX()
        {
            IntPtr exception;
            uint retVal = CGrabResultData_GetPaddingX(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the vertical size of the padding area following an image.
        /// </summary>
        /// <returns>the size in number of rows (i.e. the stride expressed as number of rows)</returns>
        public uint GetPaddingY()
        {
            IntPtr exception;
            uint retVal = CGrabResultData_GetPaddingY(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Get the image data buffer.
        /// </summary>
        /// <returns>IntPtr to the data buffer</returns>
        public IntPtr GetBuffer()
        {
            IntPtr exception;
            // The address is returned without copying, and nothing here ties it to this wrapper's
            // lifetime. Read the buffer while the grab result is still held.
            IntPtr retVal = CGrabResultData_GetBuffer(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the size of the grab result buffer payload in bytes.
        /// This usually is what grab buffers get allocated with, but with padding and header skip usage,
        /// transport layers can truly only ensure payload data at the end of buffers and can't know what resides at the beginning of buffers.
        /// For reading from grab result buffers, this function determines the total payload data size.
        /// </summary>
        /// <returns>The size of the grab result buffer payload in bytes.</returns>
        public long GetPayloadSize()
        {
            IntPtr exception;
            long retVal = CGrabResultData_GetPayloadSize(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// The block ID is a 64 bit number that uniquely identifies each grab result.
        /// The number is set by the camera and cycles between 0 and 2^64-1.
        /// </summary>
        /// <returns>Returns the image grab result's block ID</returns>
        public UInt64 GetBlockID()
        {
            IntPtr exception;
            ulong retVal = CGrabResultData_GetBlockID(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the time stamp of the image if available. Otherwise the function returns the time when receiving the image ended.
        /// The time stamp is given in ticks, a counter that counts the number of clock ticks that have been executed.
        /// The clock speed may vary. A change by 1 can represent a change in time between one nanosecond and
        /// approximately 4.29 seconds depending on the performance of your system.
        /// </summary>
        /// <returns>The time stamp of the image.</returns>
        public UInt64 GetTimeStamp()
        {
            IntPtr exception;
            ulong retVal = CGrabResultData_GetTimeStamp(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the memory size in bytes between one row of pixel data and the following row of pixel data. Depending
        /// on the return value, you can determine whether the image data is padded.
        /// </summary>
        /// <param name="strideBytes"> The memory size in bytes between 1 row of pixel data and the following row of pixel 
        /// data.</param>
        /// <returns>true if the function succeeded. false if the function is not supported / available on the transport 
        /// layer. </returns>
        public bool GetStride(ref Int64 strideBytes)
        {
            IntPtr exception;
            // strideBytes is passed by reference and filled by native code. Use it only after a
            // true return; on false its content is not a stride.
            bool retVal = CGrabResultData_GetStride(NativeObject, ref strideBytes, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the size of the image buffer in bytes.
        /// </summary>
        /// <returns>the size of the image buffer in bytes.</returns>
        public Int64 GetImageSize()
        {
            IntPtr exception;
            long retVal = CGrabResultData_GetImageSize(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// The ID identifies every image that is grabbed. The number is incremented by 1 for every grabbed image and is an attribute
        /// of the grab result data. This is particular interesting for event grabbing, since the event context data is included in the grab result data.
        /// For continuous frame grabs, the number of the image is often also available in the image payload.
        /// see <see cref="IGrabResult.GetImageNumber()"/>
        /// </summary>
        /// <returns>the image ID</returns>
        public Int64 GetID()
        {
            IntPtr exception;
            long retVal = CGrabResultData_GetID(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// The ImageNumber identifies every image that is grabbed. The number is incremented by 1 for every grabbed image.
        /// The field is only valid if the camera uses the frame grabber image number.
        /// This gives you the possibility to confirm that multiple images are delivered in sequential order without any gaps.
        /// </summary>
        /// <returns>the image number</returns>
        public Int64 GetImageNumber()
        {
            IntPtr exception;
            long retVal = CGrabResultData_GetImageNumber(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the number of images that have been skipped by the camera since the last grab result.
        /// For example, the camera might send you every 5th image only.  In this case, GetNumberOfSkippedImages()
        /// will return 4.
        /// Available only if the camera and transport layer support this information. Cameras must also use the frame 
        /// grabber image number.
        /// Always returns 0 when grabbing a multi-part images.
        /// </summary>
        /// <returns>The number of skipped images between the last image and the image represented by the
        /// CGrabResultData object.
        /// Returns 0 if the camera or transport layer cannot provide this information (missing support) or if the last 
        /// image
        /// was grabbed when starting to grab. Even if a grab result signals a missing network packet, GetNumberOfSkippedI
        /// mages
        /// will report the number of images that have been skipped by the camera.
        /// Returns 0 if the GrabResultData object represents a multi-part image.</returns>
        public Int64 GetNumberOfSkippedImages()
        {
            IntPtr exception;
            long retVal = CGrabResultData_GetNumberOfSkippedImages(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets a value indicating whether the grab result is from a multi-part image and contains a chunk data node map.
        /// If true, the chunk data node map can be used to retrieve the chunks of the multi-part image.
        /// </summary>
        /// <returns>True if the grab result is from a multi-part image, false otherwise.</returns>
        public bool IsChunkDataAvailable()
        {
            IntPtr exception;
            bool retVal = CGrabResultData_IsChunkDataAvailable(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Gets the chunk data node for a multi-part image.
        /// The chunk data node map provides access to the chunks of a multi-part image.
        /// The chunk data node map will point to an internal chunk data node map object or a lock object on error.
        /// The chunk data node map will be replaced by a lock object when the CGrabResultData instance is reused or its
        /// destructor is called.
        /// If the map is needed beyond the lifetime of the CGrabResultData instance, it can be detached.
        /// Note: Chunk data are only available for multi-part images. Use IsChunkDataAvailable to test whether the grab result is from
        /// a multi-part image.
        /// </summary>
        /// <returns>Returns the INodeMap.</returns>
        public INodeMap GetChunkDataNodeMap()
        {
            IntPtr exception;
            IntPtr retVal = CGrabResultData_GetChunkDataNodeMap(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            // A new wrapper around the native map pointer is created on every call; it is not
            // cached on this object.
            return new INodeMap.Wrapper(retVal, false);
        }

        /// <summary>
        /// Check whether the grabbed buffer has a CRC checksum provided by the camera.
        /// </summary>
        /// <returns>true, if a CRC checksum was grabbed with the buffer, false if not.</returns>
        /// <remarks>Not all cameras transmit CRC checksums and not all grab result MUST provide
        /// the same checksum information. </remarks>
        public bool HasCRC()
        {
            IntPtr exception;
            bool retVal = CGrabResultData_HasCRC(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Check the CRC checksum provided by the camera.
        /// </summary>
        /// <returns>true, if the result buffer has a CRC checksum that was checked sucessfully. false if no CRC checksum
        /// is available or of the checking of the checksum failed.</returns>
        /// <remarks>Not all cameras transmit CRC checksums and not all grab result MUST provide
        /// the same checksum information. </remarks>
        public bool CheckCRC()
        {
            IntPtr exception;
            bool retVal = CGrabResultData_CheckCRC(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return retVal;
        }

        /// <summary>
        /// Get the context attached to the grab buffer.
        /// </summary>
        /// <returns>an opaque context object</returns>
        public object GetBufferContext()
        {
            // The value is read back as a GCHandle, so whatever attached the context must have
            // stored GCHandle.ToIntPtr of an allocated handle. A zero value means no context was
            // attached and yields null.
            var retVal = CGrabResultData_GetBufferContext(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            // Any exception from GCHandle.FromIntPtr, such as one for a handle value it rejects,
            // is swallowed and null is returned. So null means either no context or an unusable
            // handle. Native exceptions are checked before this try block and still propagate.
            try
            {
                if (retVal != IntPtr.Zero)
                {
                    return GCHandle.FromIntPtr(retVal).Target;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// The data container attached to the grab buffer.
        /// In image file saver mode, a PylonDataContainer containing the formatted image is saved in the image buffer.
        /// The container contains one data item. The size parameter specifies the entire size of the container.
        /// Use PylonDataContainer.GetDataType and check for the value ImageFile to ensure that the image buffer contains a data container.
        /// </summary>
        /// <returns>the container stored in the grabbed image buffer</returns>
        public PylonDataContainer GetDataContainer()
        {
            IntPtr exception;
            IntPtr retVal = CGrabResultData_GetDataContainer(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            // Each call wraps the returned pointer in a new PylonDataContainer, passing true,
            // unlike the false given to the node map wrapper above.
            return new PylonDataContainer(retVal, true);
        }

        /// <summary>
        /// Frees the unmanaged memory referenced by the shared pointer.
        /// </summary>
        protected override void FreeSharedNativeObject()
        {
            // The order is free first, then clear the pointer, then run OnDispose. The callback
            // therefore runs only after the native shared pointer is gone, and NativeObject no
            // longer holds the old address when it does.
            CGrabResultPtr__Free(NativeObject);
            // Clearing the pointer keeps later calls on this wrapper from passing the freed
            // address back into native code.
            NativeObject = IntPtr.Zero;

            // Invoke callback making sure the system knows how to free the native object.
            OnDispose?.Invoke();
        }

        private protected IntPtr CastToParent()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Dispose(false) marks the call as coming from the finalizer thread, where other managed
        /// objects must not be touched.
        /// </summary>
        ~GrabResult()
        {
            Dispose(false);
        }
    }
}
