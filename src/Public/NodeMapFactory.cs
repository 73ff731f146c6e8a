using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Enums;

namespace Basler.Pylon
{
    /// <summary>
    /// Kind of a camera description file.
    /// </summary>
    public enum ContentType
    {
        Xml = 0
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
        /// The parameters the description defines, as one group named Device. A description
        /// that cannot be read fails here.
        /// </summary>
        public IParameterCollection CreateNodeMap()
        {
            const string group = "Device";
            var state = new ObjectStateTracker(this) { ObjectState = State.Open, Name = group };
            var parameters = new GenApiParameterCollection(state);
            parameters.AnnounceWrapper(group, false);
            parameters.Attach(group, _wrapped.CreateNodeMap(group));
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
