/*
 * Declares int-backed enumerations with fixed numeric values for internal use. Only AccessModeSet
 * is marked as a bit-flag set; several others end in an underscore-prefixed member placed after
 * their ordinary values.
 */
using System;

namespace Basler.Pylon.Internals.Enums {
    internal enum AccessMode : int {
        NI = 0,
        NA = 1,
        WO = 2,
        RO = 3,
        RW = 4,
        _UndefinedAccesMode = 5,
        _CycleDetectAccesMode = 6
    }

    /// <summary>
    /// Each member is a single distinct bit (0x02, 0x08, 0x10, 0x20), so members can be OR'd
    /// together. For example, Control | Stream is 0x0A. There is no zero member, so an empty set
    /// has no name.
    /// </summary>
    [Flags]
    internal enum AccessModeSet : int {
        Control = 0x02,
        Stream = 0x08,
        Event = 0x10,
        Exclusive = 0x20,
    }

    internal enum CacheUsage : int {
        Automatic = 0,
        ForceWrite = 1,
        ForceRead = 2,
        Ignore = 3,
    }

    internal enum CachingMode : int {
        NoCache = 0,
        WriteThrough = 1,
        WriteAround = 2,
        _UndefinedCachingMode = 3
    }

    /// <summary>
    /// The enum type for callback priority.
    /// </summary>
    internal enum CallbackType : int {
        PostInsideLock = 1,
        PostOutsideLock = 2,
    }

    internal enum CameraEventAvailability : int {
        Mandatory = 0,
        Optional = 1,
    }

    internal enum Cleanup : int {
        None = 0,
        Delete = 1,
    }

    internal enum ContentType : int {
        Xml = 0,
        ZippedXml = 1
    }

    /// <summary>
    /// These are plain numbers (1, 3, 4, 5), not bits, so unlike AccessModeSet they cannot be
    /// combined with OR.
    /// </summary>
    internal enum DeviceAccessMode : int {
        Control = 1,
        Stream = 3,
        Event = 4,
        Exclusive = 5,
        _NumModes = 6
    }

    internal enum DisplayNotation : int {
        Automatic = 0,
        Fixed = 1,
        Scientific = 2,
        _UndefinedEDisplayNotation = 3
    }

    internal enum EventErrorHandling : int {
        NoThrow = 0,
        Propagate = 1
    }

    internal enum IncMode : int {
        NoIncrement = 0,
        FixedIncrement = 1,
        ListIncrement = 2,
    }

    internal enum KeyFrameSelection : int {
        NoKeyFrame = 0,
        KeyFrame = 1,
        Auto = 2,
    }

    internal enum LinkType : int {
        ParentNodes = 0,
        ReadingChildren = 1,       
        WritingChildren = 2,       
        InvalidatingChildren = 3,  
        DependingNodes = 4,        
        TerminalNodes = 5,         
        ValueChangingChildren = 6

    }

    /// <summary>
    /// Custom is 0 although it is listed second, so default(Namespace) is Custom, not Standard.
    /// </summary>
    internal enum Namespace : int {
        Standard = 1,
        Custom = 0,
        _UndefinedNameSpace = 2
    }

    internal enum RegistrationMode : int {
        Append = 0,
        ReplaceAll = 1
    }

    internal enum Representation : int {
        Linear = 0,
        Logarithmic = 1,
        Boolean = 2,
        PureNumber = 3,
        HexNumber = 4,
        IPV4Address = 5,
        MACAddress = 6,
        _UndefinedRepresentation = 7
    }

    /// <summary>
    /// Disposed is 0, so an uninitialised State field reads as Disposed.
    /// </summary>
    internal enum State : int {
        Disposed = 0,
        Open = 1,
        Closed = 2,
        DeviceRemoved = 3
    }

    /// <summary>
    /// _UndefinedVisibility jumps to 99, leaving the values 4 to 98 unnamed.
    /// </summary>
    internal enum Visibility : int {
        Beginner = 0,
        Expert = 1,
        Guru = 2,
        Invisible = 3,
        _UndefinedVisibility = 99
    }

    /// <summary>
    /// No is 0, so default(YesNo) is No even though Yes is listed first.
    /// </summary>
    internal enum YesNo : int {
        Yes = 1,
        No = 0,
        _UndefinedYesNo = 2

    }
}
