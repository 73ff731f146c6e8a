/*
 * Wraps a native GigE transport layer so managed code can enumerate devices, change their IP
 * settings, announce or renounce remote devices and send action commands. Each method passes the
 * stored native pointer and an out exception pointer to a P/Invoke entry point. It then hands that
 * exception pointer to PInvoker.HandleExceptions before touching any result. Setting NativeObject
 * also derives the parent-interface pointer through the native cast function and stores it on the
 * base wrapper, so inherited transport layer calls act on the same native object. The two action
 * command methods let the caller size a result array, then append the filled part to a caller
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
	internal interface IGigETransportLayer : ITransportLayer
	{
		/// <summary>
		/// When addToList is false the caller's list is emptied before the newly found devices are
		/// added; when true they are appended after the existing entries.
		/// </summary>
		int EnumerateAllDevices(List<DeviceInfo> list, bool addToList = false);
		void ForceIp(string macAddress, string ipAddress, string subnetMask, string defaultGateway);
		void RestartIpConfiguration(string macAddress);
		bool AnnounceRemoteDevice(string ipAddress, DeviceInfo info = null);
		bool RenounceRemoteDevice(string ipAddress);
		bool BroadcastIpConfiguration(string macAddress, bool enablePersistentIp, bool enableDhcp, string ipAddress, string subnetMask, string defaultGateway, string userdefinedName);
		/// <summary>
		/// A numResults of 0 means no per-device results are gathered, and results may then be
		/// null.
		/// </summary>
		bool IssueActionCommand(uint deviceKey, uint groupKey, uint groupMask, string broadcastAddress = "255.255.255.255", uint timeoutMs = 0, uint numResults = 0, List<CommandResult> results = null);
		bool IssueScheduledActionCommand(uint deviceKey, uint groupKey, uint groupMask, ulong actionTimeNs, string broadcastAddress = "255.255.255.255", uint timeoutMs = 0, uint numResults = 0, List<CommandResult> results = null);

		/// <summary>
		/// The base is built with a zero pointer, and the real pointer is assigned afterwards
		/// through the NativeObject setter so the parent pointer can be derived from it.
		/// </summary>
		internal class Wrapper : ITransportLayer.Wrapper, IGigETransportLayer
		{
			/// <summary>
			/// Holds the pointer typed as the GigE interface; the base wrapper keeps the pointer
			/// converted by CastToParent.
			/// </summary>
			private IntPtr _nativeObject;

			#region DllImports

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern int IGigETransportLayer_EnumerateAllDevices(IntPtr self, out IntPtr list, out ulong count, out IntPtr exception);
			
			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IGigETransportLayer_ForceIp(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string macAddress, [MarshalAs(UnmanagedType.LPUTF8Str)] string ipAddress, [MarshalAs(UnmanagedType.LPUTF8Str)] string subnetMask, [MarshalAs(UnmanagedType.LPUTF8Str)] string defaultGateway, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern void IGigETransportLayer_RestartIpConfiguration(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string macAddress, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern bool IGigETransportLayer_AnnounceRemoteDevice(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string ipAddress, IntPtr info, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern bool IGigETransportLayer_RenounceRemoteDevice(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string ipAddress, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern bool IGigETransportLayer_BroadcastIpConfiguration(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string macAddress, bool enablePersistentIp, bool enableDhcp, [MarshalAs(UnmanagedType.LPUTF8Str)] string ipAddress, [MarshalAs(UnmanagedType.LPUTF8Str)] string subnetMask, [MarshalAs(UnmanagedType.LPUTF8Str)] string defaultGateway, [MarshalAs(UnmanagedType.LPUTF8Str)] string userdefinedName, out IntPtr exception);

			/// <summary>
			/// pNumResults is in/out: on entry it gives the length of the results array, and on
			/// return it holds how many entries were filled. SizeParamIndex 6 points at
			/// pNumResults, counting self as index 0.
			/// </summary>
			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern bool IGigETransportLayer_IssueActionCommand(IntPtr self, uint deviceKey, uint groupKey, uint groupMask, [MarshalAs(UnmanagedType.LPUTF8Str)] string broadcastAddress, uint timeoutMs, [In, Out] ref uint pNumResults, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] CommandResult[] results, out IntPtr exception);

			/// <summary>
			/// Same layout as the unscheduled call, with actionTimeNs inserted, so SizeParamIndex
			/// is 7 here.
			/// </summary>
			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern bool IGigETransportLayer_IssueScheduledActionCommand(IntPtr self, uint deviceKey, uint groupKey, uint groupMask, ulong actionTimeNs, [MarshalAs(UnmanagedType.LPUTF8Str)] string broadcastAddress, uint timeoutMs, [In, Out] ref uint pNumResults, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 7)] CommandResult[] results, out IntPtr exception);

			[DllImport(PInvoker.DllName, CallingConvention = CallingConvention.Cdecl)]
			private static extern IntPtr IGigETransportLayer__CastToParent(IntPtr self);

			#endregion DllImports

			internal IntPtr NativeObject
			{
				get => _nativeObject;
				set
				{
					_nativeObject = value;
					// _nativeObject must be assigned before this line, because CastToParent reads
					// NativeObject to compute the base pointer.
					base.NativeObject = CastToParent();
				}
			}


			internal Wrapper(IntPtr nativeObject)
				: base(IntPtr.Zero)
			{
				this.NativeObject = nativeObject;
			}

			public int EnumerateAllDevices(List<DeviceInfo> list, bool addToList = false)
			{
				// The native side returns an array pointer and an element count instead of filling
				// the managed list directly.
				int ret = IGigETransportLayer_EnumerateAllDevices(this.NativeObject, out IntPtr aList, out ulong count, out IntPtr exception);
				PInvoker.HandleExceptions(exception);

				if (!addToList)
					list.Clear();
				// AsArrayOfObjects builds one DeviceInfo per element from the pointer and count,
				// passing true to each constructor and receiving the native array free function.
				list.AddRange(aList.AsArrayOfObjects(count, p => new DeviceInfo(p, true), NativeArray.FreeDeviceInfoArray));
				// we do not dispose the items in the list since they are used later on by the user code (e.g. used for device creation)

				return ret;
			}

            public void ForceIp(string macAddress, string ipAddress, string subnetMask, string defaultGateway)
			{
				IGigETransportLayer_ForceIp(this.NativeObject, macAddress, ipAddress, subnetMask, defaultGateway, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
			}

			public void RestartIpConfiguration(string macAddress)
			{
				IGigETransportLayer_RestartIpConfiguration(this.NativeObject, macAddress, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
			}

			public bool AnnounceRemoteDevice(string ipAddress, DeviceInfo info = null)
			{
				// A null info is sent as a zero pointer, so the native call runs without device
				// information.
				bool ret = IGigETransportLayer_AnnounceRemoteDevice(this.NativeObject, ipAddress, info?.NativeObject ?? IntPtr.Zero, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public bool RenounceRemoteDevice(string ipAddress)
			{
				bool ret = IGigETransportLayer_RenounceRemoteDevice(this.NativeObject, ipAddress, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			public bool BroadcastIpConfiguration (string macAddress, bool enablePersistentIp, bool enableDhcp, string ipAddress, string subnetMask, string defaultGateway, string userdefinedName)
			{
				bool ret = IGigETransportLayer_BroadcastIpConfiguration(this.NativeObject, macAddress, enablePersistentIp, enableDhcp, ipAddress, subnetMask, defaultGateway, userdefinedName, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				return ret;
			}

			/// <summary>
			/// Example: with numResults 4, a four-slot array is passed; if the native call reports
			/// 2, only the first two entries are appended. The results list is appended to, never
			/// cleared.
			/// </summary>
			public bool IssueActionCommand(uint deviceKey, uint groupKey, uint groupMask, string broadcastAddress = "255.255.255.255", uint timeoutMs = 0, uint numResults = 0, List<CommandResult> results = null)
			{
				// This check comes before any native call, so a missing list is rejected before a
				// command is sent.
				if (numResults > 0 && results == null)
					throw new ArgumentException("results parameter cannot be null if numResults is > 0");

				// No array is allocated when no results are wanted, and the native call then
				// receives a null array.
				CommandResult[] cResults = numResults > 0 ? new CommandResult[numResults] : null;
				bool ret = IGigETransportLayer_IssueActionCommand(this.NativeObject, deviceKey, groupKey, groupMask, broadcastAddress, timeoutMs, ref numResults, cResults, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				// numResults now holds the count returned by the native call, not the size that
				// was requested.
				if (numResults != 0)
					results.AddRange(cResults.Take((int)numResults));

				return ret;
			}

			/// <summary>
			/// Behaves like IssueActionCommand, but actionTimeNs is also forwarded, and results are
			/// gathered the same way.
			/// </summary>
			public bool IssueScheduledActionCommand(uint deviceKey, uint groupKey, uint groupMask, ulong actionTimeNs, string broadcastAddress = "255.255.255.255", uint timeoutMs = 0, uint numResults = 0, List<CommandResult> results = null)
			{
				if (numResults > 0 && results == null)
					throw new ArgumentException("results parameter cannot be null if numResults is > 0");

				CommandResult[] cResults = numResults > 0 ? new CommandResult[numResults] : null;
				bool ret = IGigETransportLayer_IssueScheduledActionCommand(this.NativeObject, deviceKey, groupKey, groupMask, actionTimeNs, broadcastAddress, timeoutMs, ref numResults, cResults, out IntPtr exception);
				PInvoker.HandleExceptions(exception);
				if (numResults != 0)
					results.AddRange(cResults.Take((int)numResults));

				return ret;
			}

			/// <summary>
			/// Every call ends in NotSupportedException, so this wrapper can never release the
			/// native transport layer itself.
			/// </summary>
			private protected override void FreeNativeObject()
			{
				// No owned memory
				throw new NotSupportedException();
			}

			/// <summary>
			/// The zero check keeps the native cast from running on a null pointer, for example
			/// when FreeNativeObject-style resets store zero.
			/// </summary>
			private protected IntPtr CastToParent() => NativeObject == IntPtr.Zero ? IntPtr.Zero : IGigETransportLayer__CastToParent(this.NativeObject);

			/// <summary>
			/// The finalizer runs the base dispose path with disposing set to false; what that
			/// releases is decided in the base class.
			/// </summary>
			~Wrapper()
			{
				Dispose(false);
			}
		}

		/// <summary>
		/// Element type of the array filled by the action command calls. Its field order and
		/// marshalling must match the native struct, because the array is marshalled element by
		/// element.
		/// </summary>
		internal struct CommandResult
		{
			/// <summary>
			/// Marshalled as a fixed inline buffer of 16 characters, which gives the struct a fixed
			/// size.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x10)]
			public string DeviceAddress;
			public CommandStatus Status;

			/// <summary>
			/// Backed by uint so the large native status values fit without sign issues. Ok is 0,
			/// and any other value is a native error status.
			/// </summary>
			internal enum CommandStatus : uint
			{
				Ok = 0,
				NoRefTime = 0xE1018013,
				/// <summary>
				///The command could not be processed
				///because the device command queue overflowed.
				///</summary>
				Overflow = 0xE1018015,
				ActionLate = 0xE1018016
			}
		}
	}
}
