/*
 * Opaque value type, sequential and fixed at 8 bytes, holding one long.
 */
namespace c
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct AutoTlReleaser
    {
        private long nativeData;
    }
}
