/*
 * Wraps native instant-camera extension calls that process pending events, install an external
 * lock, control whether acquisition may be stopped from the grab loop thread, and join that thread
 * when needed. Each call passes the stored pointer and checks the returned exception through
 * PInvoker.HandleExceptions. The wrapper is built with native memory management turned off, and
 * FreeNativeObject throws, so it never releases the native object.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
	internal interface IInstantCameraExtensions : IDisposable
	{
		void ProcessAllEvents();
		void SetExternalLock(ExternalLock @lock);
		void SetStopAcquisitionFromGrabLoopThread(bool enable);
		void JoinWithGrabLoopThreadIfNeeded();

		internal class Wrapper : NativeObjectWrapper, IInstantCameraExtensions
		{
			private IntPtr _nativeObject;

			#region DllImports

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IInstantCameraExtensions_ProcessAllEvents(IntPtr self, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern IntPtr IInstantCameraExtensions_SetExternalLock(IntPtr self, ExternalLock.Wrapper.EventHandlerDelegates delegates, IntPtr @lock, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IInstantCameraExtensions_SetStopAcquisitionFromGrabLoopThread(IntPtr self, bool enable, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IInstantCameraExtensions_JoinWithGrabLoopThreadIfNeeded(IntPtr self, out IntPtr exception);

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
			/// Passing false to the base marks the native object as not managed by this wrapper.
			/// </summary>
			internal Wrapper(IntPtr nativeObject)
				: base(IntPtr.Zero, false)
			{
				this.NativeObject = nativeObject;
			}

			public void ProcessAllEvents()
			{
				IInstantCameraExtensions_ProcessAllEvents(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
			}

			/// <summary>
			/// Reuses the ExternalLock.Wrapper already attached to the lock, or creates a new one.
			/// Its delegate set and current native pointer are passed to native code.
			/// </summary>
			public void SetExternalLock(ExternalLock @lock)
			{
				ExternalLock.Wrapper wrapper = @lock.GetWrapper<ExternalLock.Wrapper>() ?? new ExternalLock.Wrapper(@lock);
				IntPtr ret = IInstantCameraExtensions_SetExternalLock(this.NativeObject, wrapper.Delegates, wrapper.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);

				// The pointer returned by native code is stored only after HandleExceptions, so a
				// failed call leaves the wrapper's previous pointer in place.
				wrapper.NativeObject = ret;
			}

			public void SetStopAcquisitionFromGrabLoopThread(bool enable)
			{
				IInstantCameraExtensions_SetStopAcquisitionFromGrabLoopThread(this.NativeObject, enable, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
			}

			public void JoinWithGrabLoopThreadIfNeeded()
			{
				IInstantCameraExtensions_JoinWithGrabLoopThreadIfNeeded(this.NativeObject, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
			}

			private protected override void FreeNativeObject()
			{
				throw new NotSupportedException();
			}

			private protected IntPtr CastToParent() => this.NativeObject;

			~Wrapper()
			{
				Dispose(false);
			}
		}
	}
}
