namespace Basler.Pylon.Internals.Logging
{
    /// <summary>
    /// Writes the library's trace messages to the trace listeners.
    /// </summary>
    internal static class Logger
    {
        public enum Category
        {
            Info,
            Parameter
        }

        public enum LogLevel
        {
            Critical,
            Error
        }

        public static void Trace(Category category, LogLevel level, string message)
        {
            System.Diagnostics.Trace.WriteLine($"{level} {category}: {message}");
        }
    }
}
