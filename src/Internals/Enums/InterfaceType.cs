/*
 * Enumerates interface kinds as consecutive ints, from IValue = 0 to IPort = 11.
 */
namespace Basler.Pylon.Internals.Enums {
    internal enum InterfaceType : int {
        IValue = 0,
        IBase,
        IInteger,
        IBoolean,
        ICommand,
        IFloat,
        IString,
        IRegister,
        ICategory,
        IEnumeration,
        IEnumEntry,
        IPort,
    }
}
