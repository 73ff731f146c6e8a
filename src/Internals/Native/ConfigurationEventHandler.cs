/*
 * Routes configuration lifecycle callbacks from native code to a managed handler. A subclass of
 * ConfigurationEventHandler overrides the virtual hooks it cares about, and its Wrapper builds an
 * EventHandlerDelegates object whose delegate fields native code calls with a raw camera pointer
 * and an exception slot. Each dispatcher hands that pointer and a lambda to Propagate, which runs
 * the matching hook on the handler with the camera. Any failure comes back through the slot rather
 * than as a thrown exception. FreeNativeObject releases the native counterpart through its own
 * free export.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

// Configuration event delegates use string parameters

namespace Basler.Pylon.Internals.Native
{
    internal class ConfigurationEventHandler : BaseEventHandler, IDisposable
    {
        /// <summary>
        /// Every hook is an empty virtual, so a subclass overrides only the events it needs, and
        /// the base versions do nothing.
        /// </summary>
        public virtual void OnAttach(InstantCamera camera) { }
        public virtual void OnAttached(InstantCamera camera) { }
        public virtual void OnDetach(InstantCamera camera) { }
        public virtual void OnDetached(InstantCamera camera) { }
        public virtual void OnDestroy(InstantCamera camera) { }
        public virtual void OnDestroyed(InstantCamera camera) { }
        public virtual void OnOpen(InstantCamera camera) { }
        public virtual void OnOpened(InstantCamera camera) { }
        public virtual void OnClose(InstantCamera camera) { }
        public virtual void OnClosed(InstantCamera camera) { }
        public virtual void OnGrabStart(InstantCamera camera) { }
        public virtual void OnGrabStarted(InstantCamera camera) { }
        public virtual void OnGrabStop(InstantCamera camera) { }
        public virtual void OnGrabStopped(InstantCamera camera) { }
        /// <summary>
        /// Unlike the other hooks, the grab-error hook also receives the message text that native
        /// code passes alongside the camera.
        /// </summary>
        public virtual void OnGrabError(InstantCamera camera, string errorMessage) { }
        public virtual void OnCameraDeviceRemoved(InstantCamera camera) { }
        public virtual void OnConfigurationRegistered(InstantCamera camera) { }
        public virtual void OnConfigurationDeregistered(InstantCamera camera) { }
        /// <summary>
        /// The default response to the native destroy request disposes this handler, so a subclass
        /// that overrides it takes over that cleanup unless it calls the base version.
        /// </summary>
        public virtual void DestroyConfiguration() { Dispose(); }

        // Wrapper class for native events.
        internal class Wrapper : BaseEventHandler.Wrapper<InstantCamera, ConfigurationEventHandler, Wrapper.EventHandlerDelegates>, IDisposable
        {

            // Use the native free function.
            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern void CConfigurationEventHandler__Free(IntPtr self);

            // Constructor.
            public Wrapper(ConfigurationEventHandler handler)
            : base(handler)
            {

            }

            // Event dispatcher.
            public void OnAttach(IntPtr camera, ref IntPtr exception)
            {
                // The lambda receives the handler and the camera that Propagate builds from the
                // native pointer. Propagate is given ref exception so that a failure in the hook
                // can be reported back through it, as AllocateBuffer in the buffer factory wrapper
                // does by hand with try/catch.
                Propagate(camera, (w, c) => w.OnAttach(c), ref exception);
            }

            public void OnAttached(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnAttached(c), ref exception);
            }

            public void OnDetach(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnDetach(c), ref exception);
            }

            public void OnDetached(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnDetached(c), ref exception);
            }

            public void OnDestroy(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnDestroy(c), ref exception);
            }

            public void OnDestroyed(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnDestroyed(c), ref exception);
            }

            public void OnOpen(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnOpen(c), ref exception);
            }

            public void OnOpened(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnOpened(c), ref exception);
            }

            public void OnClose(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnClose(c), ref exception);
            }

            public void OnClosed(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnClosed(c), ref exception);
            }

            public void OnGrabStart(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnGrabStart(c), ref exception);
            }

            public void OnGrabStarted(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnGrabStarted(c), ref exception);
            }

            public void OnGrabStop(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnGrabStop(c), ref exception);
            }

            public void OnGrabStopped(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnGrabStopped(c), ref exception);
            }

            public void OnGrabError(IntPtr camera, string errorMessage, ref IntPtr exception)
            {
                // errorMessage is captured by the closure, since the callback Propagate invokes
                // takes only the handler and the camera.
                Propagate(camera, (w, c) => w.OnGrabError(c, errorMessage), ref exception);
            }

            public void OnCameraDeviceRemoved(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnCameraDeviceRemoved(c), ref exception);
            }

            public void OnConfigurationRegistered(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnConfigurationRegistered(c), ref exception);
            }

            public void OnConfigurationDeregistered(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (w, c) => w.OnConfigurationDeregistered(c), ref exception);
            }

            public void DestroyConfiguration(ref IntPtr exception)
            {
                // Destroying the configuration involves no camera, so the Propagate overload
                // without a pointer is used; by default this ends in the handler's Dispose.
                Propagate(w => w.DestroyConfiguration(), ref exception);
            }

            // Event wrapping.
            protected override EventHandlerDelegates BuildDelegates()
            {
                // Each hook delegate goes through BuildDelegateIfNeeded with its method name and a
                // lambda that yields the dispatcher, leaving to that helper the decision whether
                // to fill the field. DestroyConfiguration and DestroyExceptionDetails are assigned
                // unconditionally.
                return new EventHandlerDelegates
                {
                    OnAttach = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnAttach", () => OnAttach),
                    OnAttached = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnAttached", () => OnAttached),
                    OnDetach = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnDetach", () => OnDetach),
                    OnDetached = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnDetached", () => OnDetached),
                    OnDestroy = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnDestroy", () => OnDestroy),
                    OnDestroyed = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnDestroyed", () => OnDestroyed),
                    OnOpen = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnOpen", () => OnOpen),
                    OnOpened = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnOpened", () => OnOpened),
                    OnClose = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnClose", () => OnClose),
                    OnClosed = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnClosed", () => OnClosed),
                    OnGrabStart = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnGrabStart", () => OnGrabStart),
                    OnGrabStarted = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnGrabStarted", () => OnGrabStarted),
                    OnGrabStop = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnGrabStop", () => OnGrabStop),
                    OnGrabStopped = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnGrabStopped", () => OnGrabStopped),
                    OnGrabError = BuildDelegateIfNeeded<EventHandlerDelegates.CSFPtr>("OnGrabError", () => OnGrabError),
                    OnCameraDeviceRemoved = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnCameraDeviceRemoved", () => OnCameraDeviceRemoved),
                    OnConfigurationRegistered = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnConfigurationRegistered", () => OnConfigurationRegistered),
                    OnConfigurationDeregistered = BuildDelegateIfNeeded<EventHandlerDelegates.CFPtr>("OnConfigurationDeregistered", () => OnConfigurationDeregistered),
                    DestroyConfiguration = DestroyConfiguration,

                    DestroyExceptionDetails = ExceptionDetailsPointerBuilder.DestroyExceptionDetails,
                };
            }

            // Free the native object.
            private protected override void FreeNativeObject()
            {
                // Releases the native handler object through the export declared at the top of
                // this wrapper.
                CConfigurationEventHandler__Free(NativeObject);
                // Zeroing afterwards means any later use of NativeObject sees a null pointer
                // instead of the freed address.
                NativeObject = IntPtr.Zero;
            }

            // Structure that defines delegates and is laid out sequentially in memory to be compatible
            //  with the native DLLs.
            [StructLayout(LayoutKind.Sequential)]
            internal class EventHandlerDelegates
            {
                // We need delegate variables in addition to their type definitions
                // for retaining references for the complete lifetime of the events.

                internal delegate void CFPtr(IntPtr camera, ref IntPtr exception);
                /// <summary>
                /// Field order and types must stay as declared: with sequential layout the native
                /// side reads these slots by position, so inserting, removing or reordering a field
                /// would make it call the wrong function.
                /// </summary>
                public CFPtr OnAttach;
                public CFPtr OnAttached;
                public CFPtr OnDetach;
                public CFPtr OnDetached;
                public CFPtr OnDestroy;
                public CFPtr OnDestroyed;
                public CFPtr OnOpen;
                public CFPtr OnOpened;
                public CFPtr OnClose;
                public CFPtr OnClosed;
                public CFPtr OnGrabStart;
                public CFPtr OnGrabStarted;
                public CFPtr OnGrabStop;
                public CFPtr OnGrabStopped;

                /// <summary>
                /// The grab-error slot carries the message as an extra string argument, so it needs
                /// its own signature. It sits between the grab-stopped and device-removed slots to
                /// keep the positional order.
                /// </summary>
                internal delegate void CSFPtr(IntPtr camera, string text, ref IntPtr exception);
                public CSFPtr OnGrabError;
                public CFPtr OnCameraDeviceRemoved;
                public CFPtr OnConfigurationRegistered;
                public CFPtr OnConfigurationDeregistered;
                
                /// <summary>
                /// DestroyConfiguration takes no camera, hence the signature with only the
                /// exception slot.
                /// </summary>
                internal delegate void FPtr(ref IntPtr exception);
                public FPtr DestroyConfiguration;

                // We must still keep a reference to the utils pointer builder or it can be unloaded.
                public ExceptionDetailsPointerBuilder.DestroyExceptionDetailsDelegate DestroyExceptionDetails;
            }

        }

    }
}
