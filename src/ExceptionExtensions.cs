/*
 * Sets the Source of any exception and returns the same instance, so a throw statement can build,
 * tag and throw it in one expression.
 */
using System;

namespace Basler.Pylon
{
    internal static class ExceptionExtensions
    {
        public static T SetExceptionSource<T>(this T exception, string source) where T : Exception
        {
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            exception.Source = source;
            // Returning the same instance as T keeps its concrete type for the caller.
            return exception;
        }
    }
}
