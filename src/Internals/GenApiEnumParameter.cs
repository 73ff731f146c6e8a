using System;
using System.Collections;
using System.Collections.Generic;

using Basler.Pylon.Internals.Logging;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
	/// <summary>
	/// GenApi enumeration parameter implementation.
	/// </summary>
	internal class GenApiEnumParameter : GenApiParameter, IEnumParameter
	{
		#region Member Variables

		/// <summary>
		/// Holds a reference to the enumeration related node.
		/// </summary>
		private IEnumeration _enum = null;

		/// <summary>
		/// Flag indicating whether this instance has been disposed.
		/// </summary>
		private bool _disposed = false;

		/// <summary>
		/// Holds a reference to the advanced access source.
		/// </summary>
		private IEnumValueAdvancedParameterAccessSource _enumValueAdvancedParameterAccessSource = null;

		#endregion


		#region Ctor/Dtor.
		
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="wrapperName">The name of wrapper object.</param>
		/// <param name="parentState">The tracker instance handling the state of the parent object.</param>
		public GenApiEnumParameter(string name, string wrapperName, ObjectStateTracker parentState)
			: base(name, wrapperName, parentState)
		{
		}


		/// <summary>
		/// Diposes the resources maintained by this object instance.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls no-ops. The node is released before the base
			// class runs its own cleanup.
			if (!_disposed)
			{
				if (disposing)
				{
					_enum?.Dispose();
					// Clearing the field makes CanSetValue and GetAllValues treat a disposed
					// wrapper like an unattached one.
					_enum = null;
				}

				base.Dispose(disposing);
				_disposed = true;
			}
		}
		#endregion


		#region Methods
		/// <summary>
		/// Determines whether a value can be set using <see cref="SetValue"/>.
		/// </summary>
		/// <param name="value">The string representing the symbolic value to set.</param>
		/// <returns><c>true</c> if the parameter can be set to given value, otherwise <c>false</c></returns>
		public virtual bool CanSetValue(string value)
		{
			// The lock is the parent's state tracker, so all wrappers sharing that parent run one
			// at a time.
			lock (_parentState)
			{
				// Null means the wrapper is not attached or is disposed. This query answers false
				// here instead of throwing.
				if (_enum == null)
				{
					return false;
				}
				try
				{
					bool returnValue = false;
					if (Global.IsWritable(_enum))
					{
						var entry = _enum.GetEntryByName(value);
						returnValue = Global.IsAvailable(entry);
					}
					return returnValue;
				}
				catch (Exception ex)
				{
					// Any failure from the node is logged and reported as not settable, so callers
					// can probe values without catching.
					Logger.Trace(Logger.Category.Parameter,
								 Logger.LogLevel.Error,
								 "calling GenApiEnumParameter.CanSetValue(). Msg: " + ex.Message);
					return false;
				}
			}
		}

		/// <summary>
		/// Set the value of a camera parameter. 
		/// </summary>
		/// <param name="value">The string representing the symbolic value to set.</param>
		public virtual void SetValue(string value)
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotWritable();

				_enum?.FromString(value, true);
			}
		}


		/// <summary>
		/// Retrieves the string representing the symbolic value of the parameter.
		/// </summary>
		public virtual string GetValue()
		{
			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				return _enum.GetCurrentEntry(false, false).GetSymbolic();
			}
		}


		/// <summary>
		/// Retrieves the list of strings representing the symbolic values of all the enumeration elements.
		/// </summary>
		public virtual IEnumerable<string> GetAllValues()
		{
			lock (_parentState)
			{
				// Every implemented entry is listed, whatever the access mode. The enumerator
				// instead lists only available entries, and only while the parameter is writable.
				var enums = new List<string>();

				if (_enum != null)
				{
					var allEnums = new List<IEnumEntry>();
					_enum.GetEntries(allEnums);

					foreach (IEnumEntry entry in allEnums)
					{
						if (Global.IsImplemented(entry))
						{
							enums.Add(entry.GetSymbolic());
						}
					}
				}

				// The list is a copy made under the lock and handed out read-only. It is empty
				// when the wrapper is unattached.
				return enums.AsReadOnly();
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
			_enum = AttachImpl<IEnumeration>(nodeMap);
			return _enum != null;
		}
		#endregion

		#region IEnumerable<string> Members
		/// <summary>
		/// Returns an enumerator that iterates through the string collection.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate throught the enumeration of allowed values.</returns>
		public IEnumerator<string> GetEnumerator()
		{
			lock (_parentState)
			{
				List<string> enums = new List<string>();
				// CanSetValue
				if (Global.IsWritable(_enum))
				{
					var allEnums = new List<IEnumEntry>();
					_enum.GetEntries(allEnums);

					foreach (IEnumEntry entry in allEnums)
					{
						// IsValue
						if (Global.IsAvailable(entry))
						{
							enums.Add(entry.GetSymbolic());
						}
					}
				}
				// The enumerator walks a copy, so iteration runs outside the lock.
				return enums.GetEnumerator();
			}
		}
		#endregion

		#region IEnumerable Members
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region GetAdvancedValueProperties
		/// <summary>
		/// Sets the source providing the advanced value properties.
		/// </summary>
		public IEnumValueAdvancedParameterAccessSource EnumValueAdvancedParameterAccessSource
		{
			set
			{
				_enumValueAdvancedParameterAccessSource = value;
			}
		}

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
				// Any exception from GetValue becomes null, so this helper never throws.
				return null;
			}
		}

		/// <summary>
		/// Gets the advanced value parameter access object for a value.
		/// </summary>
		/// <param name="value">The symbolic value to access.</param>
		/// <returns>The interface representing the parameter access and control object.</returns>
		public virtual IAdvancedParameterAccess GetAdvancedValueProperties(string value)
		{
			// This check comes before the lock, so a null argument fails even on a disposed
			// object.
			if(value == null)
			{
				throw new ArgumentNullException("value").SetExceptionSource(_parentState.Name);
			}

			lock (_parentState)
			{
				RaiseExceptionIfDisposed();
				RaiseExceptionIfNotReadable();

				// Don't allow calling the method with non existing values.
				var entry = _enum.GetEntryByName(value);
				if (!Global.IsReadable(entry))
				{
					throw new ArgumentException("Invalid enumeration value.", "value").SetExceptionSource(_parentState.Name);
				}

				// A missing source is reported with the same ArgumentException as an unknown
				// value.
				if( _enumValueAdvancedParameterAccessSource == null )
				{
					throw new ArgumentException("Invalid enumeration value.", "value").SetExceptionSource(_parentState.Name);
				}

				return _enumValueAdvancedParameterAccessSource.GetAdvancedValueProperties(this.Name, value);
			}
		}
		#endregion
	}
}
