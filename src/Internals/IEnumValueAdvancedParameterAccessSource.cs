/*
 * Declares one lookup that takes an enumeration name and a value name and returns that value's
 * advanced access properties.
 */
using Basler.Pylon.Internals.Enums;

using System.Collections.Concurrent;

using Basler.Pylon.Internals.Native.Helpers;
using Basler.Pylon.Internals.Exceptions;

namespace Basler.Pylon.Internals {
    internal interface IEnumValueAdvancedParameterAccessSource {
        IAdvancedParameterAccess GetAdvancedValueProperties(string enumName, string valueName);
    }
}
