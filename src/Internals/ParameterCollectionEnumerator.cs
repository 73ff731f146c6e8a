#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using Basler.Pylon;
using Basler.Pylon.Internals.Native;
using System.Linq;

namespace Basler.Pylon.Internals
{
    /// <summary>
    ///  Defines an enumerator used to list the parameters of a parameter collection by their name.
    /// </summary>
    internal class ParameterCollectionEnumerator: IEnumerator<IParameter>
    {
        /// <summary>
        /// Walks a fixed set of names. The upper bound is taken here, so names added to the list
        /// later are never reached. An empty list gives _maxIndex -1, and MoveNext returns false at
        /// once.
        /// </summary>
        public ParameterCollectionEnumerator(IParameterCollection parent, List<String> names)
        {
            _parameterCollection = parent;
            _names = names;
            _currentIndex = InitialIndex;
            _maxIndex = _names.Count - 1;
        }

#region IDisposable Members

        /// <summary>
        ///  Releases all resources.
        /// </summary>
        public void Dispose()
        {
            // Nothing to do.
        }

#endregion

#region IEnumerator<IParameter> Members

        /// <summary>
        ///  Gets the current element in the collection.
        /// </summary>
        /// <value>Returns the current element in the collection.</value>
        /// <exception cref="System.InvalidOperationException">Raised when the enumerator is positioned before the first element of the collection or after the last element.</exception>
        /// <remarks> The Current property on the enumerator returns the same element until MoveNext() is called.</remarks>
        public virtual IParameter Current
        {
            get
            {
                // The index starts at -1, so reading Current before the first MoveNext throws.
                if (_currentIndex <= InitialIndex || _currentIndex > _maxIndex) {
                    throw new InvalidOperationException("Element is undefined. Move index to a valid position.");
                }

                // Each read looks the parameter up by name in the collection. Nothing is cached
                // here.
                return _parameterCollection[_names[_currentIndex]];
            }
        }

#endregion

#region IEnumerator Members

        /// <summary>
        ///  Gets the current element in the collection.
        /// </summary>
        /// <value>Returns the current element in the collection.</value>
        /// <exception cref="System.InvalidOperationException">Raised when the enumerator is positioned before the first element of the collection or after the last element.</exception>
        /// <remarks> The Current property on the enumerator returns the same element until MoveNext() is called.</remarks>
        Object IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        ///  Does nothing; the enumerator is not reset.
        /// </summary>
        public virtual void Reset()
        {
            // Not implemented because we can't change the list of parameter from outside
        }

        /// <summary>
        ///  Advances the enumerator to the next element in the collection.
        /// </summary>
        /// <returns>
        ///  Returns true if the enumeratior was event to the next element; false if the end of the collection has been reached.
        /// </returns>
        public virtual bool MoveNext()
        {
            // The index never passes _maxIndex. For example, three names give indices 0 to 2, and
            // the fourth call returns false.
            if (_currentIndex >= _maxIndex) {
                return false;
            }

            ++_currentIndex;
            return true;
        }

#endregion

        private IParameterCollection _parameterCollection;
        private List<String> _names;
        private int _maxIndex;
        private int _currentIndex;
        private const int InitialIndex = -1;
    }
}
