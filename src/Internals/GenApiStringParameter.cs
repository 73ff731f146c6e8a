/*
 * Exposes a string node of a node map as a readable and writable text parameter. Attach binds the
 * node; each access then locks the shared parent tracker, checks disposal and access mode, and
 * calls the node.
 */
#pragma warning disable 1591

using System;
using Basler.Pylon.Properties;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native;



namespace Basler.Pylon.Internals
{
    internal class GenApiStringParameter : GenApiParameter, IStringParameter
    {
        public GenApiStringParameter(String name, String wrapperName, ObjectStateTracker parentState)
            : base(name, wrapperName, parentState)
        {
        }

        /// <summary>
        /// Follows the same one-time dispose guard as the other parameter types: the node is
        /// released only on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed) {
                if (disposing) {
                    _string?.Dispose();
                    _string = null;
                }
                base.Dispose(disposing);
                _disposed = true;
            }
        }

        public virtual void SetValue(String value)
        {

            lock (_parentState) {
                // Null is rejected before the disposal and writability checks, so a disposed
                // parameter still reports ArgumentNullException for a null value.
                if (value == null) {
                    throw new ArgumentNullException("value")
                                .SetExceptionSource(_parentState.Name);;
                }

                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotWritable();

                _string!.SetValue(value, true);
            }
        }

        public virtual String GetValue()
        {
            String value;
            lock (_parentState) {
                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotReadable();

                value = _string!.GetValue(false, false);
            }

            return value;
        }

        public virtual int GetMaxLength()
        {
            int maxLength;
            lock(_parentState) {
                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotReadable();

                var length = _string!.GetMaxLength();
                // The node's limit is clamped into int range: a negative limit gives 0, and a
                // limit above int.MaxValue gives int.MaxValue.
                if (length < 0) {
                    return 0;
                }
                else if (length > int.MaxValue) {
                    return int.MaxValue;
                }
                else {
                    maxLength = Convert.ToInt32(length);
                }
            }

            return maxLength;
        }

        public override bool Attach(INodeMap nodeMap)
        {
            _string = AttachImpl<IString>(nodeMap);
            return (_string != null);
        }

        protected override Object? GetValueAsObject()
        {
            // Any failure from GetValue, such as a disposed or unreadable parameter, becomes null
            // instead of propagating.
            try {
                return GetValue();
            }
            catch {
                return null;
            }
        }

        private IString? _string;
        private bool _disposed = false;
    }
}
