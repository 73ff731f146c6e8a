/*
 * Two eight-byte structs share one name in separate namespaces, and each holds a single 64-bit
 * field in sequential layout that matches a native value of the same size.
 */
namespace CameraInfoNative
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct AutoTlReleaser
    {
        private long handle;
    }
}

namespace InterfaceInfoNative
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct AutoTlReleaser
    {
        private long handle;
    }
}
