using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
	/// <summary>
	/// GenApi wrapper for integer parameters.
	/// </summary>
	internal class GenApiIntegerParameter : GenApiParameter, IIntegerParameter
	{
		#region Member Variables

		/// <summary>
		/// Holds a reference to the integer parameter related node.
		/// </summary>
		private IInteger _integer = null;

		/// <summary>
		/// Flag indicating whether this instance has been disposed.
		/// </summary>
		private bool _disposed = false;

		#endregion


		#region Ctor/Dtor.
		
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="wrapperName">The name of wrapper object.</param>
		/// <param name="parentState">The tracker instance handling the state of the parent object.</param>
		public GenApiIntegerParameter(string name, string wrapperName, ObjectStateTracker parentState)
			: base(name, wrapperName, parentState)
		{
		}


		/// <summary>
		/// Diposes the resources maintained by this object instance.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Repeated Dispose calls are no-ops. The node is released and cleared before base
			// cleanup runs.
			if (!_disposed)
			{
				if (disposing)
				{
					_integer?.Dispose();
					_integer = null;
				}

				base.Dispose(disposing);
				_disposed = true;
			}
		}
		#endregion


		#region IIntegerParameter Members

		/// <summary>
		/// Tries to set the value of the integer parameter.
		/// </summary>
		/// <param name="value">The value to set. The valu must be between <see cref="GetMinimum"/> and <see cref="GetMaximum"/></param>
		public virtual void SetValue(long value)
		{
			// The lock is the parent's state tracker, so this call runs one at a time with every
			// wrapper sharing it.
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotWritable();

                _integer?.SetValue(value, true);
            }
		}


		/// <summary>
		/// Returns the current value of the integer parameter.
		/// </summary>
		public virtual long GetValue()
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				return _integer.GetValue(false, false);
			}
		}


		/// <summary>
		/// Returns the maximum valid value of the integer parameter.
		/// </summary>
		public virtual long GetMaximum()
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				return _integer.GetMax();
			}
		}


		/// <summary>
		/// Returns the minimum valid value of the integer parameter.
		/// </summary>
		public virtual long GetMinimum()
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				return _integer.GetMin();
			}
		}

		/// <summary>
		/// Returns the increment interval of the integer parameter.
		/// </summary>
		public virtual long GetIncrement()
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				// Unlike the float wrapper, an increment is always returned. There is no null
				// case.
				return _integer.GetInc();
			}
		}
		#endregion


		#region IParameter members

		/// <summary>
		/// Attempts to attach to associated camera parameter.
		/// </summary>
		/// <returns><value>true</value>, if successful, otherwise false.</returns>
		public override bool Attach(INodeMap nodeMap)
		{
			// A null node leaves the wrapper unattached, and Attach reports false.
			_integer = AttachImpl<IInteger>(nodeMap);
			return _integer != null;
		}
		#endregion


		#region Base overloads

		/// <summary>
		/// Helper method to retrieve the value of the current format as object.
		/// </summary>
		/// <returns>Returns the value as an object reference.</returns>
		protected override object GetValueAsObject()
		{
			try
			{
				return GetValue();
			}
			catch
			{
				// Any exception from GetValue becomes null instead of propagating.
				return null;
			}
		}
		#endregion
	}
}
