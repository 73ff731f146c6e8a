/*
 * Declares a fixed 72-byte sequential native string value type whose copy construction and
 * destruction, given raw pointers, are passed to Module1 functions.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace GenICam_3_0_Basler_pylon_v5_0 {
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size = 72)]
    [NativeCppClass]
    internal struct gcstring {
        [SpecialName]
        public unsafe static void CopyConstruct(gcstring* destination, gcstring* source) { Module1.afk(destination, source); }

        [SpecialName]
        public unsafe static void Destruct(gcstring* target) { Module1.afn(target); }
    }
}
