/*
 * Lists exception categories as consecutive ints from GenericException = 0 to TimeoutException =
 * 9. Each value equals its position, so reordering the members changes the numbers.
 */
using System;
using Basler.Pylon.Internals.Native;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Exceptions {
    internal enum ExceptionType : int {
        GenericException = 0,
        AccessException,
        BadAllocException,
        DynamicCastException,
        InvalidArgumentException,
        LogicalErrorException,
        OutOfRangeException,
        PropertyException,
        RuntimeException,
        TimeoutException
    }
}
