#region Using directives

using System;

#endregion

namespace Basler.Pylon
{
	// CCameraInfoImpl
	internal class CCameraInfoImpl : InfoImpl, ICameraInfo
	{

		private void PreDispose()
		{
		}

		private void PostDispose()
		{
		}

    /// <summary>
		/// Frees all resources held by this object and clears all members.
        /// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// Explicit release runs PreDispose and the base with true; the finalizer path runs
			// PostDispose and the base with false, so base.Dispose gets the same flag it was
			// called with.
			if (disposing)
			{
				try
				{
					PreDispose();
				}
				finally
				{
					// In finally so the base release still runs when PreDispose throws.
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					PostDispose();
				}
				finally
				{
					// In finally so a throwing PostDispose cannot keep the base from releasing
					// during finalization.
					base.Dispose(false);
				}
			}
		}

		/// <summary>
		/// Frees all resources held by this object.
		/// </summary>
		public sealed override void Dispose()
		{
			Dispose(true);
			// After the release; the finalizer is not needed once Dispose(true) has run.
			GC.SuppressFinalize(this);
		}
	}

	// CInterfaceInfoImpl
	internal class CInterfaceInfoImpl : InfoImpl, IInterfaceInfo
	{

		private void PreDispose()
		{
		}

		private void PostDispose()
		{
		}

    /// <summary>
		/// Frees all resources held by this object and clears all members.
        /// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					PreDispose();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					PostDispose();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		/// <summary>
		/// Frees all resources held by this object.
		/// </summary>
		public sealed override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
