/*
 * Interface info object using the dispose pattern: public Dispose runs the disposing path and then
 * suppresses finalization, while the protected overload runs a disposing or finalizing hook (both
 * bodies empty) and then passes the same flag to the base class.
 */
using System;

using System.Runtime.ExceptionServices;

using System.Security.Permissions;



namespace Basler.Pylon {
internal class CInterfaceInfoImpl : InfoImpl, IInterfaceInfo, IDisposable {

  private void managedDisposingSequence() {
  }

  private void managedFinalizingSequence() {
  }

#region IDisposable Members

 /// <summary>
 /// Dispose - release managed and unmanaged resdoures
 /// </summary>
  [HandleProcessCorruptedStateExceptions]
  protected override 
    void Dispose( bool disposing )
  {
    if( disposing ) {
       try {
        managedDisposingSequence();
      }
      finally {
        // Base cleanup sits in finally, so it still runs if the hook throws.
        base.Dispose( true );
      }
    }else {
       try {
        managedFinalizingSequence();
      }
      finally {
        base.Dispose( false );
      }
    }
  }

  public sealed override void Dispose() {
    this.Dispose(true);
    // Finalization is skipped because cleanup has already run through the disposing path.
    System.GC.SuppressFinalize(this);
  }

#endregion
}

} // of namespace Pylon
