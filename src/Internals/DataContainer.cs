using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// The components of a grab result or of a loaded file. It keeps its own copy of the grab
    /// result, so the data stay valid until this container is disposed.
    /// </summary>
    internal class DataContainer : IDataContainer
    {
        private readonly PylonDataContainer _container;
        private readonly GrabResult _grabResult;

        internal DataContainer(PylonDataContainer container, GrabResult grabResult)
        {
            _container = container;
            _grabResult = new GrabResult(grabResult);
        }

        public int DataComponentCount => (int)_container.GetDataComponentCount();

        /// <summary>
        /// A new component each time; the caller disposes it.
        /// </summary>
        public IDataComponent this[int index] => new DataComponent(_container.GetDataComponent(index));

        public void Save(string fileName)
        {
            _container.Save(fileName);
        }

        public void Dispose()
        {
            _container.Dispose();
            _grabResult.Dispose();
        }
    }

    /// <summary>
    /// One component of a data container.
    /// </summary>
    internal class DataComponent : IDataComponent
    {
        private readonly PylonDataComponent _component;

        internal DataComponent(PylonDataComponent component)
        {
            _component = component;
        }

        public bool IsValid => _component.IsValid();
        public ComponentType ComponentType => _component.GetComponentType();
        public PixelType PixelType => _component.GetPixelType();
        public long Width => _component.GetWidth();
        public long Height => _component.GetHeight();
        public long OffsetX => _component.GetOffsetX();
        public long OffsetY => _component.GetOffsetY();
        public long PaddingX => (long)_component.GetPaddingX();
        public long DataSize => _component.GetDataSize();
        public IntPtr PixelDataPointer => _component.GetData();
        public ulong Timestamp => _component.GetTimeStamp();
        public ulong SourceId => _component.GetSourceId();

        public void Dispose()
        {
            _component.Dispose();
        }
    }
}
