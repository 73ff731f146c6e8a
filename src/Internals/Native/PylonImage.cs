/*
 * Provides a native image that is either created new or wrapped from an existing handle, and that
 * can take a caller-supplied pixel buffer through AttachUserBuffer. A native parent cast converts
 * its handle so the IReusableImage base wrapper sees the matching pointer. FreeNativeObject
 * releases the image and zeroes both pointers.
 */
#pragma warning disable CA1066
#pragma warning disable 1591
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Exceptions;
using Basler.Pylon.Internals.Metadata;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal class PylonImage : IReusableImage.Wrapper, IDisposable
{
    private IntPtr _nativeObject;

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonImage__New_1", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CPylonImage__New();

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonImage_AttachUserBuffer", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CPylonImage_AttachUserBuffer(IntPtr self, IntPtr buffer, ulong bufferSizeBytes, PixelType pixelType, uint width, uint height, ulong paddingX, ImageOrientation orientation, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonImage__Free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CPylonImage__Free(IntPtr self);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonImage__CastToParent", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CPylonImage__CastToParent(IntPtr self);

    internal IntPtr NativeObject
    {
        get => this._nativeObject;
        set
        {
            this._nativeObject = value;
            base.NativeObject = this.CastToParent();
        }
    }

    internal PylonImage(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    public PylonImage() : base(IntPtr.Zero, true)
    {
        this.NativeObject = CPylonImage__New();
    }

    /// <summary>
    /// The buffer is passed as a raw pointer with its size in bytes and its layout: pixel type,
    /// width, height, horizontal padding and orientation. Orientation defaults to TopDown, and
    /// nothing is copied in this wrapper.
    /// </summary>
    public void AttachUserBuffer(IntPtr buffer, ulong bufferSizeBytes, PixelType pixelType, uint width, uint height, ulong paddingX, ImageOrientation orientation = ImageOrientation.TopDown)
    {
        CPylonImage_AttachUserBuffer(this.NativeObject, buffer, bufferSizeBytes, pixelType, width, height, paddingX, orientation, out var exception);
        HandleExceptions(exception);
    }

    private protected override void FreeNativeObject()
    {
        CPylonImage__Free(this.NativeObject);
        this.NativeObject = IntPtr.Zero;
    }

    [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
    private protected new IntPtr CastToParent()
    {
        // A zero handle returns zero without the native cast, which matters when FreeNativeObject
        // clears the handle through the setter.
        return this.NativeObject == IntPtr.Zero ? IntPtr.Zero : CPylonImage__CastToParent(NativeObject);
    }

    ~PylonImage() { this.Dispose(false); }
}
