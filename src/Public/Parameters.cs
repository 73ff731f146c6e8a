namespace Basler.Pylon
{
    /// <summary>
    /// A camera or device parameter.
    /// </summary>
    public interface IParameter
    {
        string Name { get; }

        void ParseAndSetValue(string value);
    }

    /// <summary>An integer parameter.</summary>
    public interface IIntegerParameter : IParameter
    {
        void SetValue(long value);
        long GetValue();
        long GetMinimum();
        long GetMaximum();
        long GetIncrement();
    }

    /// <summary>A floating-point parameter.</summary>
    public interface IFloatParameter : IParameter
    {
        void SetValue(double value);
        double GetValue();
        double GetMinimum();
        double GetMaximum();
        double? GetIncrement();
    }

    /// <summary>An enumeration parameter, whose value is one of a set of names.</summary>
    public interface IEnumParameter : IParameter, IEnumerable<string>
    {
        bool CanSetValue(string value);
        void SetValue(string value);
        string GetValue();
        IEnumerable<string> GetAllValues();
        IAdvancedParameterAccess GetAdvancedValueProperties(string value);
    }

    /// <summary>A boolean parameter.</summary>
    public interface IBooleanParameter : IParameter
    {
        void SetValue(bool value);
        bool GetValue();
    }

    /// <summary>A command parameter.</summary>
    public interface ICommandParameter : IParameter
    {
        void Execute();
        bool IsExecuting();
    }

    /// <summary>A string parameter.</summary>
    public interface IStringParameter : IParameter
    {
        void SetValue(string value);
        string GetValue();
        int GetMaxLength();
    }

    /// <summary>A register parameter: a block of bytes.</summary>
    public interface IArrayParameter : IParameter
    {
        void ReadRaw(IntPtr buffer, long bufferSize);
        void Read<T>(ref T[] buffer);
        void WriteRaw(IntPtr buffer, long bufferSize);
        void Write<T>(ref T[] buffer);
        long GetLength();
    }

    /// <summary>A port parameter: raw access by address.</summary>
    public interface IRawParameter : IParameter
    {
        void ReadRaw(long address, IntPtr buffer, long size);
        void ReadRaw<T>(long address, ref T[] buffer, int startIndex, int length);
        void WriteRaw(long address, IntPtr buffer, long size);
        void WriteRaw<T>(long address, T[] buffer, int startIndex, int length);
    }

    /// <summary>
    /// Properties of one value of an enumeration parameter.
    /// </summary>
    public interface IAdvancedParameterAccess
    {
    }

    /// <summary>
    /// The parameters of a camera or another parameter source, by typed name or by plain name.
    /// </summary>
    public interface IParameterCollection : IEnumerable<IParameter>, IDisposable
    {
        IIntegerParameter this[IntegerName name] { get; }
        IFloatParameter this[FloatName name] { get; }
        IEnumParameter this[EnumName name] { get; }
        IEnumParameter this[ParameterListEnum name] { get; }
        ICommandParameter this[CommandName name] { get; }
        IStringParameter this[StringName name] { get; }
        IBooleanParameter this[BooleanName name] { get; }
        IArrayParameter this[ArrayName name] { get; }
        IParameter this[string name] { get; }
        bool Contains(IntegerName name);
        bool Contains(FloatName name);
        bool Contains(EnumName name);
        bool Contains(CommandName name);
        bool Contains(StringName name);
        bool Contains(BooleanName name);
        bool Contains(ArrayName name);
        bool Contains(string name);
        void Load(string filename, string parameterPath);
        void Save(string filename, string parameterPath);
        void Refresh();
        void Poll(long elapsedTime);
        IEnumerable<string> GetParameterRelation(string parameterName, ParameterRelation relation, bool filterInternalParameters);
    }

    /// <summary>Name of an integer parameter.</summary>
    public sealed class IntegerName
    {
        public IntegerName(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Name of a float parameter.</summary>
    public sealed class FloatName
    {
        public FloatName(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Name of an enumeration parameter.</summary>
    public sealed class EnumName
    {
        public EnumName(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Name of an enumeration parameter that is a list entry.</summary>
    public sealed class ParameterListEnum : IParameterListEnum
    {
        public ParameterListEnum(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Name of a command parameter.</summary>
    public sealed class CommandName
    {
        public CommandName(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Name of a string parameter.</summary>
    public sealed class StringName
    {
        public StringName(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Name of a boolean parameter.</summary>
    public sealed class BooleanName
    {
        public BooleanName(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Name of an array (register) parameter.</summary>
    public sealed class ArrayName
    {
        public ArrayName(string name) { Name = name; }
        public string Name { get; }
    }
}
