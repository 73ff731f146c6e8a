// Generated file. Do not modify by hand!
#pragma warning disable 1591
namespace Basler.Pylon.Internals.Native
{
	using System;
	using System.Runtime.InteropServices;
	using System.Collections.Generic;
	using Basler.Pylon.Internals.Enums;
	using Basler.Pylon.Internals.Native.Helpers;
	
	/// <summary>
	/// Managed view of a single setting node in a node map; every member forwards to the native
	/// core and rethrows native errors as managed exceptions.
	/// </summary>
	internal interface INode : Basler.Pylon.Internals.Native.IBase
	{
		string GetName( bool fullQualified = false );
		Basler.Pylon.Internals.Enums.Namespace GetNameSpace();
		Basler.Pylon.Internals.Enums.Visibility GetVisibility();
		void InvalidateNode();
		bool IsCachable();
		Basler.Pylon.Internals.Enums.YesNo IsAccessModeCacheable();
		Basler.Pylon.Internals.Enums.CachingMode GetCachingMode();
		Int64 GetPollingTime();
		string GetToolTip();
		string GetDescription();
		string GetDisplayName();
		string GetDeviceName();
		void GetChildren( List<Basler.Pylon.Internals.Native.INode> children, Basler.Pylon.Internals.Enums.LinkType linkType = Basler.Pylon.Internals.Enums.LinkType.ReadingChildren );
		void GetParents( List<Basler.Pylon.Internals.Native.INode> parents );
		Basler.Pylon.Internals.Native.INodeMap GetNodeMap();
		string GetEventID();
		bool IsStreamable();
		void GetPropertyNames( List<string> propertyNames );
		bool GetProperty( string propertyName, out string valueStr, out string attributeStr );
		void ImposeAccessMode( Basler.Pylon.Internals.Enums.AccessMode imposedAccessMode );
		void ImposeVisibility( Basler.Pylon.Internals.Enums.Visibility imposedVisibility );
		Basler.Pylon.Internals.Native.INode GetAlias();
		Basler.Pylon.Internals.Native.INode GetCastAlias();
		string GetDocuURL();
		bool IsDeprecated();
		Basler.Pylon.Internals.Enums.InterfaceType GetPrincipalInterfaceType();
		bool IsFeature();
		
		
		// The proxy implementing interface.
		internal class Wrapper : IBase.Wrapper, INode
		{
			/// <summary>
			/// The native pointer in this type's own representation; the base class holds the
			/// pointer after casting to the parent type.
			/// </summary>
			private IntPtr _nativeObject = IntPtr.Zero;
			
			
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetName ( IntPtr self, bool fullQualified, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern Basler.Pylon.Internals.Enums.Namespace INode_GetNameSpace ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern Basler.Pylon.Internals.Enums.Visibility INode_GetVisibility ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern void INode_InvalidateNode ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern bool INode_IsCachable ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern Basler.Pylon.Internals.Enums.YesNo INode_IsAccessModeCacheable ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern Basler.Pylon.Internals.Enums.CachingMode INode_GetCachingMode ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern Int64 INode_GetPollingTime ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetToolTip ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetDescription ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetDisplayName ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetDeviceName ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern void INode_GetChildren ( IntPtr self, out IntPtr children, out UInt64 count, Basler.Pylon.Internals.Enums.LinkType linkType, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern void INode_GetParents ( IntPtr self, out IntPtr parents, out UInt64 count, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetNodeMap ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetEventID ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern bool INode_IsStreamable ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern void INode_GetPropertyNames ( IntPtr self, out IntPtr propertyNames, out UInt64 count, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern bool INode_GetProperty ( IntPtr self, [MarshalAs (UnmanagedType.LPUTF8Str)] string propertyName, out IntPtr valueStr, out IntPtr attributeStr, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern void INode_ImposeAccessMode ( IntPtr self, Basler.Pylon.Internals.Enums.AccessMode imposedAccessMode, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern void INode_ImposeVisibility ( IntPtr self, Basler.Pylon.Internals.Enums.Visibility imposedVisibility, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetAlias ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetCastAlias ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode_GetDocuURL ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern bool INode_IsDeprecated ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern Basler.Pylon.Internals.Enums.InterfaceType INode_GetPrincipalInterfaceType ( IntPtr self, out IntPtr exception );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern bool INode_IsFeature ( IntPtr self, out IntPtr exception );
			
			
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode__CastToParent ( IntPtr self );
			[DllImport ( "Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl )]
			private static extern IntPtr INode__DynamictCast ( IntPtr self, [MarshalAs (UnmanagedType.LPUTF8Str)] string toType, out IntPtr exception );
			
			/// <summary>
			/// Assigning the pointer also updates the base class pointer, keeping the two
			/// representations in step.
			/// </summary>
			internal System.IntPtr NativeObject
			{
				get { return _nativeObject; }
				
				
				set
				{
					_nativeObject = value;
					// Runs after the field is set because CastToParent reads NativeObject;
					// reversing the two lines would hand the base a stale pointer.
					base.NativeObject = this.CastToParent();
				}
			}
			
			/// <summary>
			/// The base is built with a zero pointer and receives the cast pointer only through the
			/// setter below.
			/// </summary>
			internal Wrapper( System.IntPtr nativeObject ) : base( System.IntPtr.Zero, false )
			{
				this.NativeObject = nativeObject;
			}
			
			/// <summary>
			/// Returns the name of this node.
			/// </summary>
			/// <param name="fullQualified">true if the name returned shall be fully-qualified; false otherwise.</param>
			/// <returns>A string containing the fully-qualified name of this node if the parameter fullQualified is true; otherwise a string containing only the node's own (unqualified) name.</returns>
			public string GetName( bool fullQualified = false )
			{
				IntPtr ret;
				IntPtr exception;
				// The returned native string pointer is read only after HandleExceptions, so a
				// failed call throws before AsString touches it.
				ret = INode_GetName( NativeObject, fullQualified, out exception );
				PInvoker.HandleExceptions( exception );
				return ret.AsString();
			}
			
			/// <summary>
			/// Returns the namespace of this node.
			/// </summary>
			/// <returns>The namespace of this node.</returns>
			public Basler.Pylon.Internals.Enums.Namespace GetNameSpace()
			{
				// The namespace enum is returned directly from native code without any managed
				// range check.
				Basler.Pylon.Internals.Enums.Namespace ret;
				IntPtr exception;
				ret = INode_GetNameSpace( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			/// <summary>
			/// Returns the visibility of the node.
			/// </summary>
			/// <returns>The visibility level, e.g. Beginner, Expert or Guru.</returns>
			public Basler.Pylon.Internals.Enums.Visibility GetVisibility()
			{
				Basler.Pylon.Internals.Enums.Visibility ret;
				IntPtr exception;
				ret = INode_GetVisibility( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			/// <summary>
			/// Forces a node to invalidate any cached values that it or possible child nodes might have stored.
			/// </summary>
			public void InvalidateNode()
			{
				// The exception pointer is the only failure channel for void calls, so
				// HandleExceptions must always follow.
				IntPtr exception;
				INode_InvalidateNode( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
			}
			
			/// <summary>
			/// Determines if the node value can be cached.
			/// </summary>
			/// <returns>True if the value can be cached.</returns>
			public bool IsCachable()
			{
				IntPtr exception;
				bool ret = INode_IsCachable( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			/// <summary>
			/// Determines if the change of the value will influence access mode of another node. In such a case the value
			/// cannot be cached unless set with ForceSet.
			/// </summary>
			/// <returns>Indicates access mode changes.</returns>
			public Basler.Pylon.Internals.Enums.YesNo IsAccessModeCacheable()
			{
				// Returns a three-state YesNo value rather than a bool, so callers cannot treat it
				// as a plain true or false.
				Basler.Pylon.Internals.Enums.YesNo ret;
				IntPtr exception;
				ret = INode_IsAccessModeCacheable( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			/// <summary>
			/// Gets the feature's caching mode.
			/// </summary>
			/// <returns>The caching mode.</returns>
			public Basler.Pylon.Internals.Enums.CachingMode GetCachingMode()
			{
				Basler.Pylon.Internals.Enums.CachingMode ret;
				IntPtr exception;
				ret = INode_GetCachingMode( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			/// <summary>
			/// Returns the recommended polling time for the node.
			/// </summary>
			/// <returns>The polling time in milliseconds.</returns>
			public Int64 GetPollingTime()
			{
				// The native result is passed through unchanged; no conversion is applied.
				Int64 ret;
				IntPtr exception;
				ret = INode_GetPollingTime( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			/// <summary>
			/// Get feature node tooltip.
			/// </summary>
			/// <returns>The tooltip string.</returns>
			public string GetToolTip()
			{
				IntPtr ret;
				IntPtr exception;
				ret = INode_GetToolTip( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret.AsString();
			}
			
			/// <summary>
			/// Returns details about the node.
			/// </summary>
			/// <returns>The description string.</returns>
			public string GetDescription()
			{
				IntPtr ret;
				IntPtr exception;
				ret = INode_GetDescription( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret.AsString();
			}
			
			/// <summary>
			/// Returns the display name for this node.
			/// </summary>
			/// <returns>The display name</returns>
			public string GetDisplayName()
			{
				IntPtr ret;
				IntPtr exception;
				ret = INode_GetDisplayName( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret.AsString();
			}
			
			/// <summary>
			/// Uses the same string conversion path as the other text getters.
			/// </summary>
			public string GetDeviceName()
			{
				IntPtr ret;
				IntPtr exception;
				ret = INode_GetDeviceName( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret.AsString();
			}
			
			/// <summary>
			/// Returns the child nodes for this node depending on the specified child selector values.
			/// </summary>
			/// <param name="children">A reference to a node list receiving pointers to the node's children.</param>
			/// <param name="linkType">Enumeration value indicating with which of the node's children selector to perform the selection.</param>
			public void GetChildren( List<Basler.Pylon.Internals.Native.INode> children, Basler.Pylon.Internals.Enums.LinkType linkType = Basler.Pylon.Internals.Enums.LinkType.ReadingChildren )
			{
				// Native code returns a pointer to an array plus its element count as a 64-bit
				// value.
				IntPtr childArray;
				UInt64 childCount;
				IntPtr exception;
				INode_GetChildren( NativeObject, out childArray, out childCount, linkType, out exception );
				PInvoker.HandleExceptions( exception );
				// Each element is wrapped as an INode; FreeNodeArray is handed in to release the
				// native array. The results are appended, so the caller's existing items are kept
				// and duplicates are possible if it is called twice.
				children.AddRange( childArray.AsArrayOfObjects( childCount, ( p ) => new Basler.Pylon.Internals.Native.INode.Wrapper( p ), NativeArray.FreeNodeArray ) );
			}
			
			/// <summary>
			/// Returns the parent nodes for this node.
			/// </summary>
			/// <param name="parents">A reference to a node list receiving pointers to the node's parents.</param>
			public void GetParents( List<Basler.Pylon.Internals.Native.INode> parents )
			{
				IntPtr parentArray;
				UInt64 parentCount;
				IntPtr exception;
				INode_GetParents( NativeObject, out parentArray, out parentCount, out exception );
				PInvoker.HandleExceptions( exception );
				// Same pattern as GetChildren: parents are appended to the caller's list rather
				// than replacing it, and the native array is released through FreeNodeArray.
				parents.AddRange( parentArray.AsArrayOfObjects( parentCount, ( p ) => new Basler.Pylon.Internals.Native.INode.Wrapper( p ), NativeArray.FreeNodeArray ) );
			}
			
			/// <summary>
			/// Returns the pointer to the node map that the node belongs to.
			/// </summary>
			/// <returns>The pointer to the node map that the node belongs to.</returns>
			public Basler.Pylon.Internals.Native.INodeMap GetNodeMap()
			{
				IntPtr ret;
				IntPtr exception;
				ret = INode_GetNodeMap( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				// Unlike IInterface.GetNodeMap, there is no zero check here, so a wrapper is
				// always created even if the native pointer is zero.
				return new Basler.Pylon.Internals.Native.INodeMap.Wrapper( ret, false );
			}
			
			/// <summary>
			/// Returns the ID of the event to which the node is registered.
			/// </summary>
			/// <returns>The event ID.</returns>
			public string GetEventID()
			{
				IntPtr ret;
				IntPtr exception;
				ret = INode_GetEventID( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret.AsString();
			}
			
			/// <summary>
			/// Returns whether this node can be registered as an event.
			/// </summary>
			/// <returns>true if this node can be used as an event ID to register it for event notifications.</returns>
			public bool IsStreamable()
			{
				IntPtr exception;
				bool ret = INode_IsStreamable( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			/// <summary>
			/// Property names come back as a native string array with a count; they are converted
			/// and appended to the caller's list.
			/// </summary>
			public void GetPropertyNames( List<string> propertyNames )
			{
				IntPtr propertyNameArray;
				UInt64 propertyNameCount;
				IntPtr exception;
				INode_GetPropertyNames( NativeObject, out propertyNameArray, out propertyNameCount, out exception );
				PInvoker.HandleExceptions( exception );
				propertyNames.AddRange( propertyNameArray.AsArrayOfStrings( propertyNameCount ) );
			}
			
			/// <summary>
			/// The name is marshalled as UTF-8. Both out strings are converted after
			/// HandleExceptions, so on a native error the method throws and the outs are never
			/// assigned.
			/// </summary>
			public bool GetProperty( string propertyName, out string valueStr, out string attributeStr )
			{
				IntPtr valueStr_tmp;
				IntPtr attributeStr_tmp;
				// The exception pointer is declared inline here, unlike in the other methods; the
				// behaviour is the same.
				bool ret = INode_GetProperty( NativeObject, propertyName, out valueStr_tmp, out attributeStr_tmp, out IntPtr exception );
				PInvoker.HandleExceptions( exception );
				valueStr = valueStr_tmp.AsString();
				attributeStr = attributeStr_tmp.AsString();
				// The bool comes from native code and is returned unchanged once both strings are
				// converted.
				return ret;
			}
			
			/// <summary>
			/// Defines an additional limitation on the access mode of the node.
			/// </summary>
			/// <param name="imposedAccessMode">The new access limitation value for the node.</param>
			public void ImposeAccessMode( Basler.Pylon.Internals.Enums.AccessMode imposedAccessMode )
			{
				// The imposed mode is passed straight to native code; any rejection there comes
				// back as an exception.
				IntPtr exception;
				INode_ImposeAccessMode( NativeObject, imposedAccessMode, out exception );
				PInvoker.HandleExceptions( exception );
			}
			
			/// <summary>
			/// Defines the visibility of the node e.g. Beginner, Expert or Guru.
			/// </summary>
			/// <param name="imposedVisibility">The new visibility level for the node.</param>
			public void ImposeVisibility( Basler.Pylon.Internals.Enums.Visibility imposedVisibility )
			{
				IntPtr exception;
				INode_ImposeVisibility( NativeObject, imposedVisibility, out exception );
				PInvoker.HandleExceptions( exception );
			}
			
			/// <summary>
			/// Gets an alias node.
			/// </summary>
			/// <returns>A wrapper around the alias node.</returns>
			public Basler.Pylon.Internals.Native.INode GetAlias()
			{
				// Wrapped without a zero check, so a node without an alias still yields a wrapper
				// object.
				IntPtr ret;
				IntPtr exception;
				ret = INode_GetAlias( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return new Basler.Pylon.Internals.Native.INode.Wrapper( ret );
			}
			
			/// <summary>
			/// Gets a node that can do a cast on the alias.
			/// </summary>
			/// <returns>A wrapper around an alias that is able to do a cast.</returns>
			public Basler.Pylon.Internals.Native.INode GetCastAlias()
			{
				// Also wrapped without a zero check.
				IntPtr ret;
				IntPtr exception;
				ret = INode_GetCastAlias( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return new Basler.Pylon.Internals.Native.INode.Wrapper( ret );
			}
			
			/// <summary>
			/// Returns the documentation URL related to a node or category.
			/// </summary>
			/// <returns>The documentation URL.</returns>
			public string GetDocuURL()
			{
				IntPtr ret;
				IntPtr exception;
				ret = INode_GetDocuURL( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret.AsString();
			}
			
			/// <summary>
			/// Tests whether a node is deprecated.
			/// </summary>
			/// <returns>true if the node is deprecated.</returns>
			public bool IsDeprecated()
			{
				IntPtr exception;
				bool ret = INode_IsDeprecated( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			public Basler.Pylon.Internals.Enums.InterfaceType GetPrincipalInterfaceType()
			{
				// The interface type enum is passed through without validation.
				Basler.Pylon.Internals.Enums.InterfaceType ret;
				IntPtr exception;
				ret = INode_GetPrincipalInterfaceType( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
			}
			
			/// <summary>
			/// Check if the node is a "real" node with visibility,... or a simple value or a string.
			/// </summary>
			/// <returns>true if the node is a real node.</returns>
			public bool IsFeature()
			{
				IntPtr exception;
				bool ret = INode_IsFeature( NativeObject, out exception );
				PInvoker.HandleExceptions( exception );
				return ret;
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
				// A zero pointer maps to zero without calling native code.
				return this.NativeObject == System.IntPtr.Zero ? System.IntPtr.Zero : INode__CastToParent( this.NativeObject );
			}
			
			// Dynamic cast to a derived interface.
			private protected override IntPtr DynamicCastNative( string toType )
			{
				IntPtr ptr = INode__DynamictCast( NativeObject, toType, out IntPtr exception );
				PInvoker.HandleExceptions( exception );
				return ptr;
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
