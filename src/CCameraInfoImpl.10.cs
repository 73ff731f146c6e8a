/*
 * Implements the dispose pattern for a camera information object: the public Dispose calls the
 * protected overload, which runs a release step and then passes the same flag to the base class.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Basler.Pylon
{
	internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
	{
		private void ReleaseManaged()
		{
		}

		private void ReleaseUnmanaged()
		{
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseManaged();
				}
				finally
				{
					// The finally block makes base cleanup run even if the release step throws.
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					ReleaseUnmanaged();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		public sealed override void Dispose()
		{
			Dispose(true);
			// Cleanup has already run, so the finalizer is skipped.
			GC.SuppressFinalize(this);
		}
	}
}
