using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Enums;

namespace Basler.Pylon
{
    /// <summary>
    /// Kind of a camera description file.
    /// </summary>
    public enum ContentType
    {
        Xml = 0,
        ZippedXml = 1
    }

    /// <summary>
    /// Makes parameters from a camera description, given as text or as a file.
    /// </summary>
    public class NodeMapFactory : IDisposable
    {
        private readonly Internals.Native.NodeMapFactory _wrapped;

        public NodeMapFactory(string xmlData)
        {
            _wrapped = new Internals.Native.NodeMapFactory(xmlData);
        }

        public NodeMapFactory(ContentType contentType, string fileName)
        {
            _wrapped = new Internals.Native.NodeMapFactory(contentType, fileName);
        }

        /// <summary>
        /// The parameters the description defines, as one group named deviceName. A description
        /// that cannot be read fails here.
        /// </summary>
        public IParameterCollection CreateNodeMap(string deviceName = "Device")
        {
            var state = new ObjectStateTracker(this) { ObjectState = State.Open, Name = deviceName };
            var parameters = new GenApiParameterCollection(state);
            parameters.AnnounceWrapper(deviceName, false);
            parameters.Attach(deviceName, _wrapped.CreateNodeMap(deviceName));
            return parameters;
        }

        public List<string> GetSupportedSchemaVersions()
        {
            var versions = new List<string>();
            _wrapped.GetSupportedSchemaVersions(versions);
            return versions;
        }

        public void Dispose()
        {
            _wrapped.Dispose();
        }
    }
}
