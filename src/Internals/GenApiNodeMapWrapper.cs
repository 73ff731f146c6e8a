/*
 * Keeps one cache of parameter objects per node-map group, keyed by name, and rebinds them all
 * whenever Attach supplies a new node map or null. Lookups create a parameter by reflection from
 * the interface-type table, attach it at once, and return the cached one on later calls as long as
 * its class matches. Every node-map access goes through the NodeMap property, so a group that
 * needs its parent open acts as detached while the parent is not open, even though _nodeMap still
 * holds the map. Load and Save throw when no map is available, while polling, invalidation and
 * path queries quietly do nothing.
 */
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// One group of a parameter collection over one node map. It keeps the parameters made for its
    /// names and re-attaches them when the node map is attached, replaced or detached (null).
    /// The collection holds the parent's lock around every call.
    /// </summary>
    internal class GenApiNodeMapWrapper
    {
        // The parameter class for each principal node interface; other nodes get a plain parameter.
        private static readonly Dictionary<InterfaceType, Type> _parameterTypes = new Dictionary<InterfaceType, Type>
        {
            [InterfaceType.IInteger] = typeof(GenApiIntegerParameter),
            [InterfaceType.IFloat] = typeof(GenApiFloatParameter),
            [InterfaceType.IBoolean] = typeof(GenApiBooleanParameter),
            [InterfaceType.ICommand] = typeof(GenApiCommandParameter),
            [InterfaceType.IString] = typeof(GenApiStringParameter),
            [InterfaceType.IRegister] = typeof(GenApiArrayParameter),
            [InterfaceType.IEnumeration] = typeof(GenApiEnumParameter),
            [InterfaceType.IPort] = typeof(GenApiPortParameter),
        };

        private readonly string _nodeMapName;
        private readonly bool _needsParentOpen;
        private readonly ObjectStateTracker _parentState;
        /// <summary>
        /// One entry per node name; LookUp replaces an entry when a caller asks for a different
        /// parameter class.
        /// </summary>
        private readonly Dictionary<string, GenApiParameter> _parameters = new Dictionary<string, GenApiParameter>();
        private INodeMap _nodeMap;

        public GenApiNodeMapWrapper(string nodeMapName, bool needsParentOpen, ObjectStateTracker parentState)
        {
            _nodeMapName = nodeMapName;
            _needsParentOpen = needsParentOpen;
            _parentState = parentState;
        }

        /// <summary>
        /// The attached node map, or null while it is detached or the parent it needs open is not.
        /// </summary>
        private INodeMap NodeMap => _needsParentOpen && _parentState.ObjectState != State.Open ? null : _nodeMap;

        public string GetWrapperName()
        {
            return _nodeMapName;
        }

        public void Attach(INodeMap nodeMap)
        {
            _nodeMap = nodeMap;
            foreach (GenApiParameter parameter in _parameters.Values)
            {
                // Passes NodeMap, not nodeMap: if the parent must be open and is not, every cached
                // parameter is detached here even though the map is stored, and stays so until a
                // later Attach.
                parameter.Attach(NodeMap);
            }
        }

        /// <summary>
        /// Poll and TriggerUpdate skip silently while the map is unavailable, unlike Load and Save.
        /// </summary>
        public void Poll(long elapsedTime)
        {
            NodeMap?.Poll(elapsedTime);
        }

        public void TriggerUpdate()
        {
            NodeMap?.InvalidateNodes();
        }

        public void Load(string filename)
        {
            FeaturePersistence.Load(filename, RequireNodeMap(), true);
        }

        public void Save(string filename)
        {
            FeaturePersistence.Save(filename, RequireNodeMap());
        }

        /// <summary>
        /// Adds the "@group/name" path of every feature, which the collection resolves back.
        /// </summary>
        public void GetParameterPaths(List<string> list)
        {
            if (NodeMap == null)
                return;
            var nodes = new List<INode>();
            NodeMap.GetNodes(nodes);
            list.AddRange(nodes.Where(n => n.IsFeature()).Select(n => PathOf(n)));
        }

        public T LookUpWithKnownTypeInNodeMap<T>(string parameterName) where T : GenApiParameter
        {
            // The cast holds because LookUp returns an instance of exactly typeof(T); asking for a
            // base class replaces a cached subclass with a new base instance.
            return (T)LookUp(parameterName, typeof(T));
        }

        public bool ContainsWithKnownTypeInNodeMap<TParam, TValue>(string parameterName) where TParam : GenApiParameter where TValue : class, IValue
        {
            // Checks only the node's interface in the current map; the cache is neither read nor
            // filled.
            return GenApiParameter.CastNode<TValue>(NodeMap?.GetNode(parameterName)) != null;
        }

        public IParameter LookUpWithUnknownTypeInNodeMap(string parameterName)
        {
            // A cached parameter is returned whatever its class, so a name first looked up with a
            // known type keeps that type here.
            if (_parameters.TryGetValue(parameterName, out var parameter))
                return parameter;
            INode node = NodeMap?.GetNode(parameterName);
            Type type = null;
            // A missing node, or one whose interface is not in the table, gets the plain
            // GenApiParameter; for a missing node that parameter reports itself not available.
            if (node == null || !_parameterTypes.TryGetValue(node.GetPrincipalInterfaceType(), out type))
                type = typeof(GenApiParameter);
            return LookUp(parameterName, type);
        }

        public bool ContainsWithUnknownTypeInNodeMap(string parameterName)
        {
            return NodeMap?.GetNode(parameterName) != null;
        }

        /// <summary>
        /// Paths of the parameters that the named one is category of (its features), selects or is
        /// selected by; internal ones (invisible, or no features) are left out when asked.
        /// </summary>
        public IEnumerable<string> GetParameterRelationFromNodeMap(string parameterName, ParameterRelation relation, bool filterInternalParameters)
        {
            INode node = NodeMap?.GetNode(parameterName);
            var related = new List<IValue>();
            if (relation == ParameterRelation.ParameterIsCategoryOf)
            {
                ICategory category = GenApiParameter.CastNode<ICategory>(node);
                if (category == null)
                    return GetNullRelation();
                category.GetFeatures(out related);
            }
            else
            {
                // Every relation other than category goes through the selector interface; a node
                // that is not a selector, or is missing, gives an empty result.
                ISelector selector = GenApiParameter.CastNode<ISelector>(node);
                if (selector == null)
                    return GetNullRelation();
                if (relation == ParameterRelation.ParameterSelects)
                    selector.GetSelectedFeatures(related);
                else
                    selector.GetSelectingFeatures(related);
            }
            // With filtering on, only visible feature nodes remain; ToList materializes the paths
            // so the result no longer depends on the node map.
            return related.Select(v => v.GetNode())
                .Where(n => !filterInternalParameters || (n.IsFeature() && n.GetVisibility() != Visibility.Invisible))
                .Select(n => PathOf(n)).ToList();
        }

        public static IEnumerable<string> GetNullRelation()
        {
            return Enumerable.Empty<string>();
        }

        private string PathOf(INode node)
        {
            // For example, a group named "Device" and a node "Width" give "@Device/Width".
            return "@" + _nodeMapName + "/" + node.GetName();
        }

        private GenApiParameter LookUp(string parameterName, Type type)
        {
            if (!_parameters.TryGetValue(parameterName, out var parameter) || parameter.GetType() != type)
            {
                // The arguments are (name, group name, parent state), so every class in the table
                // needs a public constructor of that shape.
                parameter = (GenApiParameter)Activator.CreateInstance(type, parameterName, _nodeMapName, _parentState);
                // Attached at once through NodeMap, so a new parameter works without waiting for
                // the next Attach.
                parameter.Attach(NodeMap);
                _parameters[parameterName] = parameter;
            }
            return parameter;
        }

        private INodeMap RequireNodeMap()
        {
            // The exception is tagged with the parent's name, as the parameters tag theirs.
            return NodeMap ?? throw new InvalidOperationException($"The parameters of '{_nodeMapName}' are not available.").SetExceptionSource(_parentState.Name);
        }
    }
}
