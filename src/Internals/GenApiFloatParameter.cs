using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
	/// <summary>
	/// GenAPi floating point parameter wrapper implementation.
	/// </summary>
	internal class GenApiFloatParameter : GenApiParameter, IFloatParameter
	{
		#region Member Variables

		/// <summary>
		/// Holds a reference to the float parameter related node.
		/// </summary>
		private IFloat _float = null;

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
		public GenApiFloatParameter(string name, string wrapperName, ObjectStateTracker parentState)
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
			// cleanup.
			if (!_disposed)
			{
				if (disposing)
				{
					_float?.Dispose();
					_float = null;
				}

				base.Dispose(disposing);
				_disposed = true;
			}
		}

		#endregion


		#region IFloatParameter Members

		/// <summary>
		/// Tries to set the value of the floating point parameter.
		/// </summary>
		/// <param name="value">The value to set. The valu must be between <see cref="GetMinimum"/> and <see cref="GetMaximum"/></param>
		public virtual void SetValue(double value)
		{ 
			// The lock is the parent's state tracker, so this call runs one at a time with every
			// wrapper sharing it.
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotWritable();

                _float?.SetValue(value, true);
            }
		}


		/// <summary>
		/// Returns the current value of the floating point parameter.
		/// </summary>
		public virtual double GetValue()
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				return _float.GetValue(false, false);
			}
		}


		/// <summary>
		/// Returns the maximum valid value of the floating point parameter.
		/// </summary>
		public virtual double GetMaximum()
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				return _float.GetMax();
			}
		}


		/// <summary>
		/// Returns the minimum valid value of the floating point parameter.
		/// </summary>
		public virtual double GetMinimum()
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				return _float.GetMin();
			}
		}


		/// <summary>
		/// Returns the increment interval of the floating point parameter, if applicable.
		/// </summary>
		/// <returns>The recommended increment value or <see langword="null"/> of the property does not apply to the parameter.</returns>
		public virtual double? GetIncrement()
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				// Null means the node defines no increment, so callers must check it before
				// stepping.
				if (_float.HasInc())
				{
					return _float.GetInc();
				}
				return null;
			}
		}
		#endregion


		#region IParameter Members

		/// <summary>
		/// Attempts to attach to associated camera parameter.
		/// </summary>
		/// <returns><value>true</value>, if successful, otherwise false.</returns>
		public override bool Attach(INodeMap nodeMap)
		{
			_float = AttachImpl<IFloat>(nodeMap);
			return _float != null;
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

		#region Helpers

		/// <summary>
		/// Sets the value of the paramter as percent of range.
		/// </summary>
		/// <param name="parameter">The floating point parameter.</param>
		/// <param name="percentOfRange">A floating point value indicating how high the value should be set between the minimum and maximum parameter bounds.</param>
		public void SetValuePercentOfRangeImpl(IFloatParameter parameter, double percentOfRange)
		{
			// Calls go through the given interface, so overrides of SetValue, GetMinimum and
			// GetMaximum apply. Percentages at or beyond the ends set the exact bound instead of
			// computing it.
			if (percentOfRange <= 0)
			{
				parameter.SetValue(parameter.GetMinimum());
			}
			else if (percentOfRange >= 100)
			{
				parameter.SetValue(parameter.GetMaximum());
			}
			else
			{
				var min = parameter.GetMinimum();
				var max = parameter.GetMaximum();

				var scaleFactor = percentOfRange / 100;
				// The bounds are blended without forming max - min, which could exceed the double
				// range for very wide bounds. Example: min 10, max 30 and 25 percent give 10 - 2.5
				// + 7.5 = 15.
				var newValue = min - (min * scaleFactor) + (max * scaleFactor);
				var adjusted = Global.CorrectDoubleValue(min, max, newValue);
				parameter.SetValue(adjusted);
			}
		}
		#endregion

	}
}
