/*
 * Presents the parameters of several named node-map wrappers as one collection and resolves each
 * requested name to a wrapper plus a parameter name. Wrappers are registered with AnnounceWrapper
 * or AttachWrapper, which store them in a name-keyed dictionary and in a list kept in registration
 * order. Node maps are then bound with Attach and unbound with DetachAll. The indexers, Contains
 * overloads, Poll, Refresh, Load, Save and enumeration all lock the shared parent state tracker
 * and check whether it is disposed before delegating to a wrapper. A name that does not resolve
 * makes a lookup return a detached parameter object and makes Contains return false, rather than
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Basler.Pylon;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    internal class GenApiParameterCollection : IParameterCollection
    {
        /// <summary>
        /// Registration order matters here: element 0 is the default wrapper for names without a
        /// "@" prefix. AttachWrapper can append null entries.
        /// </summary>
        private List<GenApiNodeMapWrapper> _nodeMapWrappersInAnnouncedOrder;

        /// <summary>
        /// Keyed by wrapper name, which is also the parameterPath that Load and Save accept. A
        /// value may be null after AttachWrapper is called with a null wrapper.
        /// </summary>
        private Dictionary<string, GenApiNodeMapWrapper> _parameterSets;

        /// <summary>
        /// Serves both as the lock object for every guarded member and as the disposal flag those
        /// members check. It is handed to every wrapper and detached parameter this class creates.
        /// </summary>
        private ObjectStateTracker _parentState;

        /// <summary>
        /// Only stops Dispose(bool) from clearing twice. The public members check the parent's
        /// state instead of this flag.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Each typed indexer follows the same pattern: lock, check disposal, then resolve through
        /// LookUpWithKnownType with the matching parameter class. The name's type only decides
        /// which parameter class is built.
        /// </summary>
        public virtual IIntegerParameter this[IntegerName name]
        {
            get
            {
                lock (_parentState)
                {
                    RaiseExceptionIfDisposed();
                    return LookUpWithKnownType<GenApiIntegerParameter>(name.Name);
                }
            }
        }

        public virtual IFloatParameter this[FloatName name]
        {
            get
            {
                lock (_parentState)
                {
                    RaiseExceptionIfDisposed();
                    return LookUpWithKnownType<GenApiFloatParameter>(name.Name);
                }
            }
        }

        public virtual IEnumParameter this[EnumName name]
        {
            get
            {
                lock (_parentState)
                {
                    RaiseExceptionIfDisposed();
                    return LookUpWithKnownType<GenApiEnumParameter>(name.Name);
                }
            }
        }

        /// <summary>
        /// A ParameterListEnum name resolves to the same enum parameter class as an EnumName.
        /// </summary>
        public virtual IEnumParameter this[ParameterListEnum name]
        {
            get
            {
                lock (_parentState)
                {
                    RaiseExceptionIfDisposed();
                    return LookUpWithKnownType<GenApiEnumParameter>(name.Name);
                }
            }
        }

        public virtual ICommandParameter this[CommandName name]
        {
            get
            {
                lock (_parentState)
                {
                    RaiseExceptionIfDisposed();
                    return LookUpWithKnownType<GenApiCommandParameter>(name.Name);
                }
            }
        }

        public virtual IStringParameter this[StringName name]
        {
            get
            {
                lock (_parentState)
                {
                    RaiseExceptionIfDisposed();
                    return LookUpWithKnownType<GenApiStringParameter>(name.Name);
                }
            }
        }

        public virtual IBooleanParameter this[BooleanName name]
        {
            get
            {
                lock (_parentState)
                {
                    RaiseExceptionIfDisposed();
                    return LookUpWithKnownType<GenApiBooleanParameter>(name.Name);
                }
            }
        }

        public virtual IArrayParameter this[ArrayName name]
        {
            get
            {
                lock (_parentState)
                {
                    RaiseExceptionIfDisposed();
                    return LookUpWithKnownType<GenApiArrayParameter>(name.Name);
                }
            }
        }

        /// <summary>
        /// With a plain string, the parameter's kind is decided by the wrapper, or a generic
        /// parameter is returned when no wrapper matches.
        /// </summary>
        public virtual IParameter this[string name]
        {
            get
            {
                lock (_parentState)
                {
                    RaiseExceptionIfDisposed();
                    return LookUpWithUnknownType(name);
                }
            }
        }

        public GenApiParameterCollection(ObjectStateTracker parentState)
        {
            _nodeMapWrappersInAnnouncedOrder = new List<GenApiNodeMapWrapper>();
            _parameterSets = new Dictionary<string, GenApiNodeMapWrapper>();
            _parentState = parentState;
        }

        /// <summary>
        /// The elapsed time is passed unchanged to every wrapper in dictionary order.
        /// </summary>
        public void Poll(long elapsedTime)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                foreach (KeyValuePair<string, GenApiNodeMapWrapper> parameterSet in _parameterSets)
                {
                    parameterSet.Value.Poll(elapsedTime);
                }
            }
        }

        /// <summary>
        /// Relations are read only from the wrapper that the name resolves to. An unresolved name
        /// yields the wrapper class's null relation instead of an exception.
        /// </summary>
        public IEnumerable<string> GetParameterRelation(string name, ParameterRelation relation, bool filterInternalParameters)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                ParseFullName(out var nodeMapWrapper, out var parameterName, out var _, name);
                if (nodeMapWrapper != null)
                {
                    return nodeMapWrapper.GetParameterRelationFromNodeMap(parameterName, relation, filterInternalParameters);
                }
                return GenApiNodeMapWrapper.GetNullRelation();
            }
        }

        /// <summary>
        /// Parameter paths are gathered into a list while the lock is held, so wrappers registered
        /// after this call are not part of the enumeration. The null-conditional call skips null
        /// entries added by AttachWrapper.
        /// </summary>
        public virtual IEnumerator<IParameter> GetEnumerator()
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                List<string> list = new List<string>();
                foreach (GenApiNodeMapWrapper item in _nodeMapWrappersInAnnouncedOrder)
                {
                    item?.GetParameterPaths(list);
                }
                return new ParameterCollectionEnumerator(this, list);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The assertion runs only in debug builds. In a release build, a duplicate name makes
        /// Dictionary.Add throw an ArgumentException. This method takes no lock and does no
        /// disposal check.
        /// </summary>
        public void AnnounceWrapper(string nodeMapName, bool needsParentOpen)
        {
            GenApiNodeMapWrapper value = null;
            Debug.Assert(!_parameterSets.TryGetValue(nodeMapName, out value));
            value = new GenApiNodeMapWrapper(nodeMapName, needsParentOpen, _parentState);
            _parameterSets.Add(nodeMapName, value);
            _nodeMapWrappersInAnnouncedOrder.Add(value);
        }

        /// <summary>
        /// Throws through GetWrapper when the name was never announced or is mapped to null.
        /// </summary>
        public void Attach(string nodeMapName, INodeMap nodeMap)
        {
            GetWrapper(nodeMapName).Attach(nodeMap);
        }

        /// <summary>
        /// Attaching null to each wrapper unbinds its node map while keeping it registered, so a
        /// later Attach can bind it again.
        /// </summary>
        public void DetachAll()
        {
            foreach (KeyValuePair<string, GenApiNodeMapWrapper> parameterSet in _parameterSets)
            {
                parameterSet.Value.Attach(null);
            }
        }

        /// <summary>
        /// Each Contains overload pairs the parameter class with the node interface that the
        /// wrapper uses to verify the node's kind.
        /// </summary>
        public virtual bool Contains(IntegerName name)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                return ContainsWithKnownType<GenApiIntegerParameter, IInteger>(name.Name);
            }
        }

        public virtual bool Contains(FloatName name)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                return ContainsWithKnownType<GenApiFloatParameter, IFloat>(name.Name);
            }
        }

        public virtual bool Contains(EnumName name)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                return ContainsWithKnownType<GenApiEnumParameter, IEnumeration>(name.Name);
            }
        }

        public virtual bool Contains(CommandName name)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                return ContainsWithKnownType<GenApiCommandParameter, ICommand>(name.Name);
            }
        }

        public virtual bool Contains(StringName name)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                return ContainsWithKnownType<GenApiStringParameter, IString>(name.Name);
            }
        }

        public virtual bool Contains(BooleanName name)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                return ContainsWithKnownType<GenApiBooleanParameter, IBoolean>(name.Name);
            }
        }

        /// <summary>
        /// Array parameters are checked against the register node interface.
        /// </summary>
        public virtual bool Contains(ArrayName name)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                return ContainsWithKnownType<GenApiArrayParameter, IRegister>(name.Name);
            }
        }

        public virtual bool Contains(string name)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                return ContainsWithUnknownType(name);
            }
        }

        public virtual void Load(string filename, string parameterPath)
        {
            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }
            if (parameterPath == null)
            {
                throw new ArgumentNullException("parameterPath");
            }
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                GenApiNodeMapWrapper value = null;
                if (_parameterSets.TryGetValue(parameterPath, out value) && value != null)
                {
                    value.Load(filename);
                    return;
                }
                throw new ArgumentException("Parameter path not found.");
            }
        }

        /// <summary>
        /// Same lookup as Load, but the not-found exception names the argument and carries the
        /// parent's name as its source.
        /// </summary>
        public virtual void Save(string filename, string parameterPath)
        {
            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }
            if (parameterPath == null)
            {
                throw new ArgumentNullException("parameterPath");
            }
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                GenApiNodeMapWrapper value = null;
                if (_parameterSets.TryGetValue(parameterPath, out value) && value != null)
                {
                    value.Save(filename);
                    return;
                }
                throw new ArgumentException("Parameter path not found.", "parameterPath").SetExceptionSource(_parentState.Name);
            }
        }

        /// <summary>
        /// Asks every registered wrapper to update its cached values.
        /// </summary>
        public virtual void Refresh()
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                foreach (KeyValuePair<string, GenApiNodeMapWrapper> parameterSet in _parameterSets)
                {
                    parameterSet.Value.TriggerUpdate();
                }
            }
        }

        /// <summary>
        /// If the name exists and the wrapper is null, the entry is set to null and kept. In every
        /// other case, Add is used, which throws on a duplicate name, so a non-null wrapper cannot
        /// replace an existing one. The wrapper, even a null one, is always appended to the order
        /// list.
        /// </summary>
        public void AttachWrapper(string nodeMapName, GenApiNodeMapWrapper nodeWrapper)
        {
            if (_parameterSets.ContainsKey(nodeMapName) && nodeWrapper == null)
            {
                _parameterSets[nodeMapName] = null;
            }
            else
            {
                _parameterSets.Add(nodeMapName, nodeWrapper);
            }
            _nodeMapWrappersInAnnouncedOrder.Add(nodeWrapper);
        }

        /// <summary>
        /// A missing key and a key mapped to null are reported with different exception types. Both
        /// carry the same message.
        /// </summary>
        public GenApiNodeMapWrapper GetWrapper(string nodeMapName)
        {
            if (!_parameterSets.TryGetValue(nodeMapName, out var value))
            {
                throw new InvalidOperationException("Internal error. Parameter path not announced.").SetExceptionSource(_parentState.Name);
            }
            if (value == null)
            {
                throw new ArgumentNullException("nodeWrapper", "Internal error. Parameter path not announced.").SetExceptionSource(_parentState.Name);
            }
            return value;
        }

        /// <summary>
        /// Only the parent's state is checked, so a collection disposed on its own still passes
        /// this check.
        /// </summary>
        protected void RaiseExceptionIfDisposed()
        {
            if (_parentState.ObjectState == State.Disposed)
            {
                throw new InvalidOperationException("The parent object of the parameter collection has already been disposed.");
            }
        }

        /// <summary>
        /// Allowed characters are letters, digits and underscore. An empty string has no characters
        /// to reject and therefore passes. For example, "Gain_1" passes and "Gain-1" throws.
        /// </summary>
        public void RaiseExceptionIfIdentifierBad(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier", "Error parsing parameter name.");
            }
            foreach (char c in identifier)
            {
                if (!char.IsLetter(c) && !char.IsDigit(c) && c != '_')
                {
                    throw new ArgumentException("Error parsing parameter name. The name contains invalid characters.");
                }
            }
        }

        /// <summary>
        /// When the name resolves, the wrapper builds or finds the typed parameter. Otherwise a new
        /// T is created through reflection from the parsed parameter and wrapper names and the
        /// parent state. T therefore needs a constructor taking (string, string,
        /// ObjectStateTracker). If the name was malformed, both parsed names are empty.
        /// </summary>
        public T LookUpWithKnownType<T>(string name) where T : GenApiParameter
        {
            GenApiNodeMapWrapper nodeMapWrapper = null;
            string parameterName = null;
            string wrapperName = null;
            if (ParseFullName(out nodeMapWrapper, out parameterName, out wrapperName, name))
            {
                if (nodeMapWrapper == null)
                {
                    throw new ArgumentException("nodeMapWrapper cannot be null here", "nodeMapWrapper");
                }
                return nodeMapWrapper.LookUpWithKnownTypeInNodeMap<T>(parameterName);
            }
            // The parameter created here is not bound to any node map.
            T val = (T)Activator.CreateInstance(typeof(T), parameterName, wrapperName, _parentState);
            if (val == null)
            {
                throw new ArgumentException("nodeMapWrapper cannot be null here");
            }
            return val;
        }

        protected bool ContainsWithKnownType<TParam, TValue>(string name) where TParam : GenApiParameter where TValue : class, IValue
        {
            GenApiNodeMapWrapper nodeMapWrapper = null;
            string parameterName = null;
            string wrapperName = null;
            if (ParseFullName(out nodeMapWrapper, out parameterName, out wrapperName, name))
            {
                // The null-conditional and the false fallback make an unresolved wrapper report
                // false instead of throwing.
                return nodeMapWrapper?.ContainsWithKnownTypeInNodeMap<TParam, TValue>(parameterName) ?? false;
            }
            return false;
        }

        /// <summary>
        /// Unlike LookUpWithKnownType, this builds a plain GenApiParameter directly when the
        /// wrapper is unresolved.
        /// </summary>
        protected IParameter LookUpWithUnknownType(string name)
        {
            GenApiNodeMapWrapper nodeMapWrapper = null;
            string parameterName = null;
            string wrapperName = null;
            if (ParseFullName(out nodeMapWrapper, out parameterName, out wrapperName, name) && nodeMapWrapper != null)
            {
                return nodeMapWrapper.LookUpWithUnknownTypeInNodeMap(parameterName);
            }
            return new GenApiParameter(parameterName, wrapperName, _parentState);
        }

        protected bool ContainsWithUnknownType(string name)
        {
            GenApiNodeMapWrapper nodeMapWrapper = null;
            string parameterName = null;
            string wrapperName = null;
            // A successful parse guarantees a non-null wrapper, because ParseFullName returns
            // exactly whether one was found.
            if (ParseFullName(out nodeMapWrapper, out parameterName, out wrapperName, name))
            {
                if (nodeMapWrapper == null)
                {
                    throw new ArgumentNullException("nodeMapWrapper", "nodeMapWrapper cannot be null here");
                }
                return nodeMapWrapper.ContainsWithUnknownTypeInNodeMap(parameterName);
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a wrapper object was found. Even on failure, the out names hold
        /// whatever was parsed, so callers can build detached parameters from them. Null and empty
        /// names throw before any parsing.
        /// </summary>
        protected bool ParseFullName(out GenApiNodeMapWrapper nodeMapWrapper, out string parameterName, out string wrapperName, string name)
        {
            nodeMapWrapper = null;
            parameterName = string.Empty;
            wrapperName = string.Empty;
            if (name == null)
            {
                throw new ArgumentNullException("name").SetExceptionSource(_parentState.Name);
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The parameter name must not be empty.", "name").SetExceptionSource(_parentState.Name);
            }
            // In the qualified form, the text after "@" must split into exactly two parts on "/"
            // or "\". For example, "@Foo/Bar" or "@Foo\Bar" gives wrapper "Foo" and parameter
            // "Bar". "@Foo/Bar/Baz" gives three parts, leaves both names empty and returns false.
            if (name[0] == '@')
            {
                string[] separator = new string[2]
                {
                    "/",
                    "\\"
                };
                string[] nameParts = name.Substring(1).Split(separator, StringSplitOptions.None);
                if (nameParts.Length == 2)
                {
                    wrapperName = nameParts[0];
                    parameterName = nameParts[1];
                    // Both parts are validated before the lookup, so bad characters throw even if
                    // the wrapper exists.
                    RaiseExceptionIfIdentifierBad(wrapperName);
                    RaiseExceptionIfIdentifierBad(parameterName);
                    // An unknown wrapper name leaves nodeMapWrapper null, and the result is false.
                    // A wrapper mapped to null gives the same result.
                    _parameterSets.TryGetValue(nameParts[0], out nodeMapWrapper);
                }
            }
            else
            {
                // An unqualified name always uses the first registered wrapper. At least one
                // wrapper must be registered, or the list indexer throws
                // ArgumentOutOfRangeException.
                nodeMapWrapper = _nodeMapWrappersInAnnouncedOrder[0];
                wrapperName = nodeMapWrapper.GetWrapperName();
                parameterName = name;
                RaiseExceptionIfIdentifierBad(parameterName);
            }
            return nodeMapWrapper != null;
        }

        /// <summary>
        /// Clearing both containers drops every wrapper reference. Later unqualified lookups would
        /// then find no default wrapper.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _nodeMapWrappersInAnnouncedOrder.Clear();
                    _parameterSets.Clear();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// The finalizer is suppressed even though this class declares none, so any finalizer in a
        /// derived class is skipped after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
