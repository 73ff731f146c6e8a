// Generated file. Do not modify by hand!
#pragma warning disable 1591
namespace Basler.Pylon.Internals.Native
{
	using System;
	using System.Runtime.InteropServices;
	using Basler.Pylon.Internals.Enums;
	using Basler.Pylon.Internals.Native.Helpers;
	
	/// <summary>
	/// Managed proxy over a native interface object; opening, closing and querying are forwarded to
	/// the native core, and any native error is rethrown as a managed exception.
	/// </summary>
	internal interface IInterface : Basler.Pylon.Internals.Native.IDeviceFactory
	{
		void Open();
		void Close();
		bool IsOpen();
		InterfaceInfo GetInterfaceInfo();
		Basler.Pylon.Internals.Native.INodeMap GetNodeMap();
		
		
		// The proxy implementing interface.
		internal class Wrapper : IDeviceFactory.Wrapper, IInterface
		{
			/// <summary>
			/// Holds the native pointer in this type's own representation; the base class keeps a
			/// separately cast pointer for the parent type.
			/// </summary>
			private IntPtr _nativeObject = IntPtr.Zero;
			
			
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern void IInterface_Open ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern void IInterface_Close ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern bool IInterface_IsOpen ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr IInterface_GetInterfaceInfo ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr IInterface_GetNodeMap ( IntPtr self, out IntPtr exception );
			
			
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr IInterface__CastToParent ( IntPtr self );
			
			/// <summary>
			/// Setting this also recasts the pointer for the base class, so both views always refer
			/// to the same native object.
			/// </summary>
			internal System.IntPtr NativeObject
			{
				get { return _nativeObject; }
				
				
				set
				{
					_nativeObject = value;
					// Must run after the field is assigned, because CastToParent reads
					// NativeObject; in the other order the base would receive the old pointer.
					base.NativeObject = this.CastToParent();
				}
			}
			
			/// <summary>
			/// The base starts with a zero pointer and is only filled in once the setter casts the
			/// real one.
			/// </summary>
			internal Wrapper( System.IntPtr nativeObject ) : base( System.IntPtr.Zero )
			{
				this.NativeObject = nativeObject;
			}
			
			/// <summary>
			/// Opens the interface.
			/// </summary>
			public void Open()
			{
				IntPtr exception;
				// Every native call reports failure through the exception out pointer;
				// HandleExceptions must follow before any result is used.
				IInterface_Open( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
			}
			
			/// <summary>
			/// Closes the interface.
			/// </summary>
			public void Close()
			{
				IntPtr exception;
				IInterface_Close( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
			}
			
			/// <summary>
			/// Checks if the interface is already open.
			/// </summary>
			public bool IsOpen()
			{
				IntPtr exception;
				bool ret = IInterface_IsOpen( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			/// <summary>
			/// Returns the interface information object for this interface.
			/// </summary>
			/// <returns>The interface information object for this interface.</returns>
			public InterfaceInfo GetInterfaceInfo()
			{
				IntPtr ret;
				IntPtr exception;
				ret = IInterface_GetInterfaceInfo( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				// The false argument is passed for a native object obtained from this interface
				// rather than created here.
				return new InterfaceInfo( ret, false );
			}
			
			/// <summary>
			/// Accesses the parameter tree of the interface. The returned node map can be used to access feature values
			/// by name.
			/// </summary>
			/// <returns>The node map, or null if none is available.</returns>
			public INodeMap GetNodeMap()
			{
				IntPtr ret;
				IntPtr exception;
				ret = IInterface_GetNodeMap( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				// A zero pointer means no node map exists, so null is returned instead of a
				// wrapper around a zero pointer.
				return ret != IntPtr.Zero ? new Basler.Pylon.Internals.Native.INodeMap.Wrapper( ret, false ) : null;
			}
			
			
			/// <summary>
			/// Freeing through this wrapper always throws NotSupportedException.
			/// </summary>
			private protected override void FreeNativeObject()
			{
				throw new NotSupportedException();
			}
			
			
			// Cast object to the representation type of the parent interface or class.
			private protected IntPtr CastToParent()
			{
				// A zero pointer is passed through unchanged so the native cast is never called
				// with zero.
				return this.NativeObject == System.IntPtr.Zero ? System.IntPtr.Zero : IInterface__CastToParent( this.NativeObject );
			}
			
			// The destructor is only called in case the wrapper object hasn't been disposed.
			~Wrapper()
			{
				Dispose(false);
			}
		}
	}
}
#pragma warning restore 1591
