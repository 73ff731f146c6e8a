/*
 * Sequential 24-byte layout matching a native C++ class, holding one long field.
 */
namespace std {
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 24)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct bad_cast {
	private long data;
}

}
