/*
 * Reports the native library's version by reading the pointer it returns as a constant string;
 * this static method hides a base member of the same name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal class LibraryVersion : PInvoker
{
    [DllImport("Basler.Pylon.ExternC", EntryPoint = "LibraryVersion_GetVersion", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr LibraryVersion_GetVersion();

    public static new string GetVersion()
    {
        return LibraryVersion_GetVersion().AsConstString();
    }
}
