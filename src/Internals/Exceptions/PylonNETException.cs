/*
 * An exception type with the standard constructors plus internal overloads that also set Source.
 * It is marked Obsolete, which steers callers away from it.
 */
using System;

namespace Basler.Pylon.Internals.Exceptions
{
    [Serializable]
    [Obsolete("Do not use, is too generic")]
    internal class PylonNETException : Exception
    {
        public PylonNETException()
        {
        }

        public PylonNETException(string message) : base(message)
        {
        }

        public PylonNETException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The given text replaces Source's default origin name.
        /// </summary>
        internal PylonNETException(string message, string source) : base(message)
        {
            Source = source;
        }

        internal PylonNETException(string message, Exception inner, string source) : base(message, inner)
        {
            Source = source;
        }
    }
}
