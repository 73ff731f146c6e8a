/*
 * Gathers small shared types: bit-field enums for pixel depth and pixel kind, a wait result code,
 * a value-correction mode, a lock-state callback delegate, and AVI compression flags with a
 * matching options structure.
 */
using System;
using System.Collections.Concurrent;
using Basler.Pylon.Cuda;
using Basler.Pylon.Internals.Native.Helpers;
using static Basler.Pylon.PInvokeErrorMessages;

namespace Basler.Pylon {
    /// <summary>
    /// PixelBits values lie within bits 16 to 22, and PixelKind values use bits 24, 25 and 31, so
    /// OR-ing one of each leaves both recoverable. For example, _10 is 0x80000 | 0x20000 = 0xA0000.
    /// </summary>
    internal enum PixelBits : long {
        _1 = (1L << 16),
        _2 = (1L << 17),
        _4 = (1L << 18),
        _8 = (1L << 19),
        _10 = (1L << 19) | (1L << 17),
        _12 = (1L << 19) | (1L << 18),
        _16 = (1L << 20),
        _24 = (1L << 20) | (1L << 19),
        _32 = (1L << 21),
        _36 = (1L << 21) | (1L << 18),
        _48 = (1L << 21) | (1L << 20),
        _64 = (1L << 22),
        _96 = (1L << 22) | (1L << 21),
        _2x8 = 1048576,
        _2x10 = 1310720,
        _2x12 = 1572864,
        _2x16 = 2097152
    }

    internal enum PixelKind : long {
        Mono = (1L << 24),
        Color = (1L << 25),
        /// <summary>
        /// The unsigned shift gives 2147483648 as a positive long. An int shift of 1 &lt;&lt; 31
        /// would be negative and sign-extend into the high bits.
        /// </summary>
        Custom = (1U << 31),
    }

    public enum WaitResult : int {
        Timeout=0,
        Signaled=1,
        Abandoned=2,
        /// <summary>
        /// Alerted is the only negative member, and Timeout = 0 is the default value.
        /// </summary>
        Alerted=-1,
    }

    internal enum ValueCorrection : int {
        None = 0,
        RoundUp = 1,
        RoundDown = 2,
        ToNearestValue = 3
    }
}

namespace Basler.Pylon.Internals {
    internal delegate void ChangeLockStateFP(bool acquire);
}

namespace Basler.Pylon.Internals.Native.Helpers {
    /// <summary>
    /// Each member is a single bit, so flags combine with OR. Storing them in the int dwFlags field
    /// requires an explicit cast from uint.
    /// </summary>
    [Flags]
    public enum AVICOMPRESSF : uint {
        VALID = 0x00000001,          // fccType and fccHandler are valid
        INTERLEAVE = 0x00000002,     // Adjust interleaving
        KEYFRAMES = 0x00000004,      // set keyframe rate
        DATARATE = 0x00000008,       // compressor uses dwBytesPerSecond
        NOCOMPRESSION = 0x00000010
    
    }
    /// <summary>
    /// C# gives structs sequential layout by default. The IntPtr fields change size between 32-bit
    /// and 64-bit processes, so the struct size does too.
    /// </summary>
    public struct AVICOMPRESSOPTIONS {
        public int fccType;           // stream type, for consistency  
        public int fccHandler;        // compressor
        public int dwKeyFrameEvery;   // keyframe rate
        public int dwQuality;         // compress quality 0-10,000
        public int dwBytesPerSecond;  // bytes per second
        public int dwFlags;           // flags
        public IntPtr lpFormat;       // save format
        public int cbFormat;  
        public IntPtr lpParms;        // compressor-specific data
        public int cbParms;
        public int dwInterleaveEvery; // for non-video streams only
    }
}
