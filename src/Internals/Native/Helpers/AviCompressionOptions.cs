using System;

namespace Basler.Pylon.Internals.Native.Helpers
{
    /// <summary>
    /// Defines a structure which is used to pass compressor options while opening the video file writer.
    /// </summary>
    public struct AviCompressionOptions
    {
        /// <summary>The parent window required by ICCompressorChoose.</summary>
        public IntPtr _parentWindow;
        /// <summary>Set to true to show a dialog where compression options can be selected.</summary>
        public bool _showDialog;
        /// <summary>Will be set to true if the compression options dialog was shown and closed by the user with OK.</summary>
        public bool _userDialogReturnOk;
        /// <summary>The key frame insertion rate: on each x frame start compressing with a new initial frame.</summary>
        public int _autoKeyFrameInsertionRate;
        /// <summary>Options which are passed to the video writer.</summary>
        public AVICOMPRESSOPTIONS _compressionOptions;

        /// <summary>Constructs AviCompressionOptions object with the defaults; without it, new AviCompressionOptions() would leave every field zero.</summary>
        public AviCompressionOptions() : this(false) { }

        /// <summary>Constructs AviCompressionOptions object.</summary>
        public AviCompressionOptions(bool optionalShowDialog = false, IntPtr optionalHParentWindow = default(IntPtr))
        {
            // Defaults: no dialog, no parent window, a new key frame every 20 frames, and
            // default-initialized compression options.
            _parentWindow = optionalHParentWindow;
            _showDialog = optionalShowDialog;
            _userDialogReturnOk = false;
            _autoKeyFrameInsertionRate = 20;
            _compressionOptions = new AVICOMPRESSOPTIONS();
        }

        /// <summary>Constructs AviCompressionOptions object with the specified FourCC.</summary>
        public AviCompressionOptions(
            string fourCharacterCode,
            bool optionalShowDialog = false,
            IntPtr optionalHParentWindow = default(IntPtr))
        {
            _parentWindow = optionalHParentWindow;
            _showDialog = optionalShowDialog;
            _userDialogReturnOk = false;
            _autoKeyFrameInsertionRate = 20;
            _compressionOptions = new AVICOMPRESSOPTIONS();
            // Only this constructor sets dwFlags. The plain constructor leaves it at its default.
            _compressionOptions.dwFlags = (int)AVICOMPRESSF.VALID;
            // Normalizes the code to exactly four chars: "AB" becomes "AB  " and "MJPGX" becomes
            // "MJPG". An empty string becomes four spaces, and null throws NullReferenceException.
            if (fourCharacterCode.Length < 4)
            {
                fourCharacterCode = fourCharacterCode.PadRight(4, ' ');
            }
            else
            {
                fourCharacterCode = fourCharacterCode.Substring(0, 4);
            }
            // In an unchecked context the cast keeps the bits, so a code whose fourth byte is 0x80
            // or above comes out negative.
            _compressionOptions.fccHandler =
                (int)
                MakeFourCC(fourCharacterCode[0], fourCharacterCode[1], fourCharacterCode[2], fourCharacterCode[3]);
        }

        /// <summary>Converts four chars into FourCC.</summary>
        public static UInt32 MakeFourCC(Char ch0, Char ch1, Char ch2, Char ch3)
        {
            // The first char lands in the lowest byte. For 'A','B',' ',' ': 0x41 | 0x42<<8 |
            // 0x20<<16 | 0x20<<24 = 0x20204241. Each char keeps only its low 8 bits.
            return (Byte)ch0 | (UInt32)((Byte)ch1) << 8 | (UInt32)((Byte)ch2) << 16 | (UInt32)((Byte)ch3) << 24;
        }
    }
}
