/*
 * Camera info objects use the standard dispose pattern on top of InfoImpl: either path runs its
 * own release step first and then always reaches the base disposal.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Basler.Pylon;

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
					this.ReleaseManaged();
				}
				finally
				{
					// The finally block still runs the base disposal if releasing managed
					// resources throws.
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					this.ReleaseUnmanaged();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		public sealed override void Dispose()
		{
			this.Dispose(true);
			// Keeps the runtime from finalizing an object that is already disposed.
			GC.SuppressFinalize(this);
		}
	}
}
