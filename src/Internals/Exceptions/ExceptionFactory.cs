/*
 * Translates in both directions between the native layer's ExceptionDetails records and .NET
 * exceptions. CreateException picks a .NET exception class from the ExceptionType and stamps the
 * source file and line onto it through AddDetails. CreateExceptionDetails goes the other way by
 * matching the runtime type. The two mappings are not inverses: AccessException and
 * RuntimeException come back as LogicalErrorException, and PropertyException comes back as
 * GenericException.
 */
using System;

namespace Basler.Pylon.Internals.Exceptions
{
    internal static class ExceptionFactory
    {
        public static Exception CreateException(ExceptionDetails details)
        {
            // Several native types share one .NET class, so the exception's class alone does not
            // reveal its original ExceptionType.
            switch (details.Type)
            {
                case ExceptionType.GenericException:
                    return AddDetails(new Exception(details.Description), details);
                case ExceptionType.AccessException:
                    return AddDetails(new InvalidOperationException(details.Description), details);
                case ExceptionType.BadAllocException:
                    return AddDetails(new OutOfMemoryException(details.Description), details);
                case ExceptionType.DynamicCastException:
                    return AddDetails(new InvalidCastException(details.Description), details);
                case ExceptionType.InvalidArgumentException:
                    return AddDetails(new ArgumentException(details.Description), details);
                case ExceptionType.LogicalErrorException:
                    return AddDetails(new InvalidOperationException(details.Description), details);
                case ExceptionType.OutOfRangeException:
                    // The single-string constructor of ArgumentOutOfRangeException takes a
                    // parameter name, so the description is passed as the message.
                    return AddDetails(new ArgumentOutOfRangeException(null, details.Description), details);
                case ExceptionType.PropertyException:
                    return AddDetails(new Exception(details.Description), details);
                case ExceptionType.RuntimeException:
                    return AddDetails(new InvalidOperationException(details.Description), details);
                case ExceptionType.TimeoutException:
                    return AddDetails(new TimeoutException(details.Description), details);
                // Any ExceptionType without its own case, including undefined numeric values,
                // becomes a plain Exception.
                default:
                    return AddDetails(new Exception(details.Description), details);
            }
        }

        /// <summary>
        /// Helper method for converting a .net exception to internal <see cref="ExceptionDetails"/> representation.
        /// </summary>
        public static ExceptionDetails CreateExceptionDetails(Exception exception)
        {
            // Cases are tested in order, so ArgumentOutOfRangeException must come before its base
            // ArgumentException; if they were swapped it would map to InvalidArgumentException.
            // Subclasses fall to their nearest listed base: ArgumentNullException gives
            // InvalidArgumentException, and ObjectDisposedException gives LogicalErrorException.
            switch (exception)
            {
                case ArgumentOutOfRangeException _:
                    // Only the type and description are carried over; the source file and line
                    // stay at their defaults.
                    return new ExceptionDetails { Type = ExceptionType.OutOfRangeException, Description = exception.Message };
                case ArgumentException _:
                    return new ExceptionDetails { Type = ExceptionType.InvalidArgumentException, Description = exception.Message };
                case TimeoutException _:
                    return new ExceptionDetails { Type = ExceptionType.TimeoutException, Description = exception.Message };
                case InvalidOperationException _:
                    return new ExceptionDetails { Type = ExceptionType.LogicalErrorException, Description = exception.Message };
                case OutOfMemoryException _:
                    return new ExceptionDetails { Type = ExceptionType.BadAllocException, Description = exception.Message };
                default:
                    return new ExceptionDetails { Type = ExceptionType.GenericException, Description = exception.Message };
            }
        }

        #region Private Methods

        private static Exception AddDetails(this Exception exception, ExceptionDetails details)
        {
            exception.Source = $"{details.SourceFileName}, {details.SourceLine}";
            exception.Data.Add("SourceFileName", details.SourceFileName);
            exception.Data.Add("SourceLine", details.SourceLine);
            return exception;
        }

        #endregion
    }
}
