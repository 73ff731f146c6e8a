/*
 * Exposes a read-only Name for parameter list enums, hidden from editor browsing.
 */
using System;
using System.ComponentModel;

namespace Basler.Pylon {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IParameterListEnum {
        String Name { get; }
    }
}
