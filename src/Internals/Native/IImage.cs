/*
 * Wraps a native image object and exposes its pixel type, size, padding, orientation, stride and
 * pixel data through P/Invoke calls. Each call is followed by PInvoker.HandleExceptions. GetBuffer
 * builds on GetBufferPointer and GetImageSize to copy the pixels into a managed array, while
 * GetBufferPointer hands out the raw native address with no copy. This wrapper can free its native
 * object through IImage__Free, and whether that happens is governed by the
 * shouldManageNativeMemory flag given to the base. CastToParent returns the pointer unchanged, so
 * the base and this wrapper hold the same address.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
	internal interface IImage : IDisposable
	{
		bool IsValid();
		PixelType GetPixelType();
		uint GetWidth();
		uint GetHeight();
		long GetPaddingX();
		ImageOrientation GetOrientation();
		byte[] GetBuffer();
		IntPtr GetBufferPointer();
		long GetImageSize();
		bool IsUnique();
		/// <summary>
		/// The boolean result comes from the native call, and the stride is returned only through
		/// the out parameter.
		/// </summary>
		bool GetStride(out long strideBytes);

		internal class Wrapper : NativeObjectWrapper, IImage
		{
			private IntPtr _nativeObject;

			#region DllImports

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern bool IImage_IsValid(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern PixelType IImage_GetPixelType(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern uint IImage_GetWidth(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern uint IImage_GetHeight(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern long IImage_GetPaddingX(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern ImageOrientation IImage_GetOrientation(IntPtr self, out IntPtr exception);

			/// <summary>
			/// The managed name is bound to the exported symbol IImage_GetBuffer_2.
			/// </summary>
			[DllImport(PInvoker.DllName, EntryPoint = "IImage_GetBuffer_2", CallingConvention = CallingConvention.Cdecl)]
			private static extern IntPtr IImage_GetBuffer(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern long IImage_GetImageSize(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern bool IImage_IsUnique(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern bool IImage_GetStride(IntPtr self, out long strideBytes, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IImage__Free(IntPtr self);

			#endregion DllImports

			internal IntPtr NativeObject
			{
				get => _nativeObject;
				set
				{
					_nativeObject = value;
					base.NativeObject = CastToParent();
				}
			}

			/// <summary>
			/// shouldManageNativeMemory defaults to true and is forwarded to the base, which uses
			/// it to decide whether the native image is freed on dispose.
			/// </summary>
			internal Wrapper(IntPtr nativeObject, bool shouldManageNativeMemory = true)
				: base(IntPtr.Zero, shouldManageNativeMemory)
			{
				this.NativeObject = nativeObject;
			}

			public bool IsValid()
			{
				bool ret = IImage_IsValid(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public PixelType GetPixelType()
			{
				PixelType ret = IImage_GetPixelType(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public uint GetWidth()
			{
				uint ret = IImage_GetWidth(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public uint GetHeight()
			{
				uint ret = IImage_GetHeight(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public long GetPaddingX()
			{
				long ret = IImage_GetPaddingX(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public ImageOrientation GetOrientation()
			{
				ImageOrientation ret = IImage_GetOrientation(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			/// <summary>
			/// Example: if GetImageSize returns 307200, a 307200-byte array is allocated and that
			/// many bytes are copied from the native buffer. The result is a snapshot, so later
			/// native changes are not reflected in it.
			/// </summary>
			public byte[] GetBuffer()
			{
				// The pointer is checked before the size is queried, so an image without a buffer
				// returns null without a second native call.
				IntPtr bufferPtr = GetBufferPointer();
				if (bufferPtr == IntPtr.Zero) // No buffer for in-place image
					return null;
				long size = GetImageSize();
				byte[] array = new byte[size];
				Marshal.Copy(bufferPtr, array, 0, (int)size);
				return array;
			}

			/// <summary>
			/// Returns the native address itself, so it must not be used after FreeNativeObject has
			/// released the image.
			/// </summary>
			public IntPtr GetBufferPointer()
			{
				IntPtr ret = IImage_GetBuffer(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public long GetImageSize()
			{
				long ret = IImage_GetImageSize(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public bool IsUnique()
			{
				bool ret = IImage_IsUnique(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public bool GetStride(out long strideBytes)
			{
				bool ret = IImage_GetStride(this.NativeObject, out strideBytes, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			/// <summary>
			/// The setter also pushes zero to the base through CastToParent, so both stored
			/// pointers are cleared after the free.
			/// </summary>
			private protected override void FreeNativeObject()
			{
				IImage__Free(this.NativeObject);
				this.NativeObject = IntPtr.Zero;
			}

			/// <summary>
			/// No native cast is needed here, so the parent pointer equals this pointer.
			/// </summary>
			private protected IntPtr CastToParent() => this.NativeObject;

			~Wrapper()
			{
				Dispose(false);
			}
		}
	}
}
