/*
 * Wraps a native integer parameter so managed code can read and write its value and query its
 * bounds, increment mode and step, valid values, representation and unit. It can also impose a
 * tighter minimum or maximum. Every method forwards the stored pointer to a P/Invoke entry point
 * and checks the exception pointer through PInvoker.HandleExceptions. Setting NativeObject derives
 * the parent value-interface pointer through the native cast function for the base wrapper.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
	internal interface IInteger : IValue
	{
		/// <summary>
		/// By default writes are verified (verify true) while reads are not (verify false) and may
		/// use the cache (ignoreCache false).
		/// </summary>
		void SetValue(long value, bool verify = true);
		long GetValue(bool verify = false, bool ignoreCache = false);
		long GetMin();
		long GetMax();
		IncMode GetIncMode();
		long GetInc();
		IEnumerable<long> GetListOfValidValues(bool bounded = true);
		Representation GetRepresentation();
		string GetUnit();
		void ImposeMin(long value);
		void ImposeMax(long value);

		internal class Wrapper : IValue.Wrapper, IInteger
		{
			private IntPtr _nativeObject;

			#region DllImports

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IInteger_SetValue(IntPtr self, long value, bool verify, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern long IInteger_GetValue(IntPtr self, bool verify, bool ignoreCache, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern long IInteger_GetMin(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern long IInteger_GetMax(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern IncMode IInteger_GetIncMode(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern long IInteger_GetInc(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IInteger_GetListOfValidValues(IntPtr self, out IntPtr items, out ulong count, bool bounded, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern Representation IInteger_GetRepresentation(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern IntPtr IInteger_GetUnit(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IInteger_ImposeMin(IntPtr self, long value, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IInteger_ImposeMax(IntPtr self, long value, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern IntPtr IInteger__CastToParent(IntPtr self);

			#endregion DllImports

			internal IntPtr NativeObject
			{
				get => _nativeObject;
				set
				{
					_nativeObject = value;
					base.NativeObject = CastToParent();
				}
			}

			/// <summary>
			/// The base starts with a zero pointer, and the setter then assigns both this pointer
			/// and the cast parent pointer.
			/// </summary>
			internal Wrapper(IntPtr nativeObject)
				: base(IntPtr.Zero)
			{
				this.NativeObject = nativeObject;
			}

			public void SetValue(long value, bool verify = true)
			{
				IInteger_SetValue(this.NativeObject, value, verify, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
			}

			public long GetValue(bool verify = false, bool ignoreCache = false)
			{
				long ret = IInteger_GetValue(this.NativeObject, verify, ignoreCache, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public long GetMin()
			{
				long ret = IInteger_GetMin(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public long GetMax()
			{
				long ret = IInteger_GetMax(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public IncMode GetIncMode()
			{
				IncMode ret = IInteger_GetIncMode(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public long GetInc()
			{
				long ret = IInteger_GetInc(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			/// <summary>
			/// bounded is passed straight to native code; the returned pointer and count are turned
			/// into a sequence of longs by AsArrayOfInt64.
			/// </summary>
			public IEnumerable<long> GetListOfValidValues(bool bounded = true)
			{
				IInteger_GetListOfValidValues(this.NativeObject, out IntPtr list, out ulong count, bounded, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return list.AsArrayOfInt64(count);
			}

			public Representation GetRepresentation()
			{
				Representation ret = IInteger_GetRepresentation(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			/// <summary>
			/// Native code returns a string pointer, which AsString converts to a managed string
			/// only after the exception check.
			/// </summary>
			public string GetUnit()
			{
				IntPtr ret = IInteger_GetUnit(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret.AsString();
			}

			/// <summary>
			/// ImposeMin and ImposeMax only forward the value; any effect on GetMin or GetMax comes
			/// from the native side.
			/// </summary>
			public void ImposeMin(long value)
			{
				IInteger_ImposeMin(this.NativeObject, value, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
			}

			public void ImposeMax(long value)
			{
				IInteger_ImposeMax(this.NativeObject, value, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
			}

			/// <summary>
			/// Every call ends in NotSupportedException, so this wrapper never frees the native
			/// parameter.
			/// </summary>
			private protected override void FreeNativeObject()
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// With a zero pointer no native cast is attempted, and zero is passed to the base
			/// instead.
			/// </summary>
			private protected IntPtr CastToParent() => NativeObject == IntPtr.Zero ? IntPtr.Zero : IInteger__CastToParent(NativeObject);

			~Wrapper()
			{
				Dispose(false);
			}
		}
	}
}
