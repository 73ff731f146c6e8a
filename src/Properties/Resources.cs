/*
 * Supplies the library's fixed exception messages as static read-only properties, each returning
 * one constant English sentence with no formatting placeholders, so callers pass it as the message
 * text unchanged.
 */
namespace Basler.Pylon.Properties
{
    /// <summary>
    /// Exception messages of the library.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each property is expression-bodied over a string literal, so every read yields the same
        /// interned instance and nothing is built or stored per call.
        /// </summary>
        public static string Exception_ArgumentMustNotBeNegative => "The argument must not be negative.";
        public static string Exception_InvalidBufferPassed => "The buffer passed is invalid.";
        public static string Exception_InvalidBufferTypePassed => "The type of the buffer passed is not supported.";
        public static string Exception_InvalidImagePassed => "The image passed is invalid.";
        public static string Exception_InvalidStartIndexPassed => "The start index passed is out of range.";
        public static string Exception_OperationNotSupported => "The operation is not supported.";
        public static string Exception_PinningBufferFailed => "The buffer could not be pinned.";
        public static string Exception_PortNotInitialized => "The port is not initialized.";
        public static string Exception_TypeMustNotBeNull => "The type must not be null.";
    }
}
