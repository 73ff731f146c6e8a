/*
 * Wraps a native command node. Execute sends the command, and IsDone returns the native call's
 * boolean; both default verify to true and both hand the native exception pointer to
 * PInvoker.HandleExceptions. Assigning NativeObject stores the pointer and passes its natively
 * cast parent to IValue.Wrapper. This level does not free the object.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    internal interface ICommand: IValue
    {
        void Execute(bool verify = true);
        bool IsDone(bool verify = true);

        internal class Wrapper : IValue.Wrapper, ICommand
        {
            #region DllImport

            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern void ICommand_Execute(
                IntPtr self,
                bool verify,
                out IntPtr exception);
            
            /// <summary>
            /// The boolean result uses default marshalling as a 4-byte integer.
            /// </summary>
            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern bool ICommand_IsDone(
                IntPtr self,
                bool verify,
                out IntPtr exception);
            
            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr ICommand__CastToParent(IntPtr self);

            #endregion

            #region Properties

            private IntPtr _nativeObject;

            internal IntPtr NativeObject
            {
                get => _nativeObject;
                set
                {
                    // The pointer is stored before CastToParent runs, because the cast reads this
                    // field.
                    _nativeObject = value;
                    
                    // propagate native object to base classes, except for the class that owns the actual object.
                    
                    base.NativeObject = CastToParent();
                }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// Zero goes to the base first; the setter then stores the pointer and pushes its cast
            /// parent down.
            /// </summary>
            internal Wrapper(IntPtr nativeObject)
                :base(IntPtr.Zero)
            {
                NativeObject = nativeObject;
            }
            
            #endregion
            
            #region ICommand

            /// <summary>
            /// Execute and IsDone are separate native calls, and nothing here waits between them;
            /// any repeated checking of IsDone is left to the caller.
            /// </summary>
            public void Execute(bool verify = true)
            {
                ICommand_Execute(
                    NativeObject,
                    verify,
                    out var exception
                    );

                PInvoker.HandleExceptions(exception);
            }
            
            public bool IsDone(bool verify = true)
            {
                var result = ICommand_IsDone(
                    NativeObject,
                    verify,
                    out var exception
                );

                PInvoker.HandleExceptions(exception);
                return result;
            }

            #endregion
            
            #region Protected 

            /// <summary>
            /// Throws NotSupportedException instead of releasing anything, unlike IBase.Wrapper's
            /// override.
            /// </summary>
            private protected override void FreeNativeObject()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Zero maps to zero without a native call.
            /// </summary>
            private protected IntPtr CastToParent()
            {
                return NativeObject == IntPtr.Zero
                    ? IntPtr.Zero
                    : ICommand__CastToParent(NativeObject);
            }
            
            #endregion

            ~Wrapper()
            {
                Dispose(false);
            }
        }
    }
}
