/*
 * Defines a managed image event handler whose virtual callbacks do nothing unless a subclass
 * overrides them, and a nested Wrapper that lets native code call those callbacks. The Wrapper
 * builds a sequential struct of delegates that native code receives as function pointers. When
 * native code calls one of them, the raw camera pointer and the exception slot go to the base
 * class's Propagate. Propagate invokes a lambda that receives the handler and the camera and calls
 * the matching virtual method.
 */
namespace Basler.Pylon.Internals.Native
{
    using System;
    using System.Runtime.InteropServices;
    using Basler.Pylon.Internals.Native.Helpers;

    internal class ImageEventHandler : BaseEventHandler, IDisposable
    {
        /// <summary>
        /// Default is a no-op, so a handler only reacts to the events it overrides.
        /// </summary>
        public virtual void OnImagesSkipped(InstantCamera camera, UInt64 countOfSkippedImages) { }

        public virtual void OnImageGrabbed(InstantCamera camera, GrabResult grabResult) { }

        public virtual void OnImageEventHandlerRegistered(InstantCamera camera) { }

        public virtual void OnImageEventHandlerDeregistered(InstantCamera camera) { }

        /// <summary>
        /// The native destroy callback arrives here, so native teardown ends in Dispose of the
        /// managed handler.
        /// </summary>
        public virtual void DestroyImageEventHandler()
        {
            Dispose();
        }
        

        /// <summary>
        /// The three type arguments fix the camera type passed to callbacks, the handler type they
        /// reach, and the delegate struct this wrapper builds.
        /// </summary>
        internal class Wrapper : BaseEventHandler.Wrapper<InstantCamera, ImageEventHandler, ImageEventHandler.Wrapper.EventHandlerDelegates>
        {
            #region delegates

            /// <summary>
            /// Sequential layout keeps the field order below as the order native code sees, so
            /// reordering or inserting fields misaligns every callback after the change.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal class EventHandlerDelegates
            {
                #region public fields

                public CULFPtr OnImagesSkipped;
                public CGRFPtr OnImageGrabbed;
                public CFPtr OnImageEventHandlerRegistered;
                public CFPtr OnImageEventHandlerDeregistered;
                public FPtr DestroyImageEventHandler;
                public ExceptionDetailsPointerBuilder.DestroyExceptionDetailsDelegate DestroyExceptionDetails;

                #endregion public fields

                #region C delegates

                /// <summary>
                /// Every native signature ends with a ref exception slot through which a managed
                /// failure can be reported back to native code.
                /// </summary>
                internal delegate void CFPtr(IntPtr camera, ref IntPtr exception);
                internal delegate void CGRFPtr(IntPtr camera, IntPtr grabResult, ref IntPtr exception);
                internal delegate void CULFPtr(IntPtr camera, UInt64 value, ref IntPtr exception);
                internal delegate void FPtr(ref IntPtr exception);

                #endregion C delegates
            }
            #endregion delegates

            #region wrapped methods

            public void OnImagesSkipped(IntPtr camera, UInt64 countOfSkippedImages, ref IntPtr exception)
            {
                Propagate(camera, (o, c) => o.OnImagesSkipped(c, countOfSkippedImages), ref exception);
            }

            public void OnImageGrabbed(IntPtr camera, IntPtr grabResult, ref IntPtr exception)
            {
                // Each grabbed image is wrapped in a new GrabResult around the native pointer for
                // this single call.
                Propagate(camera, (o, c) => o.OnImageGrabbed(c, new GrabResult(grabResult)), ref exception);
            }

            public void OnImageEventHandlerRegistered(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (o, c) => o.OnImageEventHandlerRegistered(c), ref exception);
            }

            public void OnImageEventHandlerDeregistered(IntPtr camera, ref IntPtr exception)
            {
                Propagate(camera, (o, c) => o.OnImageEventHandlerDeregistered(c), ref exception);
            }

            public void DestroyImageEventHandler(ref IntPtr exception)
            {
                Propagate(o => o.DestroyImageEventHandler(), ref exception);
            }

            #endregion wrapped methods

            public Wrapper(ImageEventHandler handler)
                : base(handler)
            {
            }

            /// <summary>
            /// Each of the four event callbacks goes through BuildDelegateIfNeeded under its method
            /// name as a string, so renaming a virtual method means updating that string too. The
            /// destroy and exception-details entries are assigned directly, without that check.
            /// </summary>
            protected override EventHandlerDelegates BuildDelegates()
            {
                return new EventHandlerDelegates
                {
                    OnImagesSkipped = BuildDelegateIfNeeded("OnImagesSkipped",             () => new EventHandlerDelegates.CULFPtr(OnImagesSkipped)),
                    OnImageGrabbed = BuildDelegateIfNeeded("OnImageGrabbed",              () => new EventHandlerDelegates.CGRFPtr(OnImageGrabbed)),
                    OnImageEventHandlerRegistered = BuildDelegateIfNeeded("OnImageEventHandlerRegistered", () => new EventHandlerDelegates.CFPtr(OnImageEventHandlerRegistered)),
                    OnImageEventHandlerDeregistered = BuildDelegateIfNeeded("OnImageEventHandlerDeregistered", () => new EventHandlerDelegates.CFPtr(OnImageEventHandlerDeregistered)),
                    DestroyImageEventHandler        = DestroyImageEventHandler,

                    DestroyExceptionDetails         = ExceptionDetailsPointerBuilder.DestroyExceptionDetails,
                };
            }

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            static extern void CImageEventHandler__Free(IntPtr self);
            private protected override void FreeNativeObject()
            {
                // The pointer is zeroed right after the native free, so later code sees the object
                // as released rather than holding a dangling pointer.
                CImageEventHandler__Free(NativeObject);
                NativeObject = IntPtr.Zero;
            }
        }
    }
}
