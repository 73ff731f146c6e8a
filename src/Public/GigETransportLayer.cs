using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Constants;
using Basler.Pylon.Internals.Native;
using Basler.Pylon.Internals.Native.Helpers;
using NativeCommandResult = Basler.Pylon.Internals.Native.IGigETransportLayer.CommandResult;

namespace Basler.Pylon
{
    /// <summary>
    /// Status a device answered to an action command.
    /// </summary>
    public enum CommandStatus : uint
    {
        Ok = 0
    }

    /// <summary>
    /// One device's answer to an action command.
    /// </summary>
    public sealed class CommandResult
    {
        internal CommandResult(NativeCommandResult result)
        {
            DeviceAddress = result.DeviceAddress;
            Status = (CommandStatus)result.Status;
        }

        public string DeviceAddress { get; }
        public CommandStatus Status { get; }
    }

    /// <summary>
    /// The GigE transport layer: IP configuration, remote devices and action commands. Dispose releases it.
    /// </summary>
    public class GigETransportLayer : IDisposable
    {
        private readonly Internals.Native.IGigETransportLayer _wrapped;
        private readonly AutoTlReleaser _releaser;

        public GigETransportLayer()
        {
            var transportLayer = new Internals.Native.TlFactory().CreateTl(DeviceClass.BaslerGigE)
                ?? throw new InvalidOperationException("No GigE transport layer is available.");
            _releaser = new AutoTlReleaser(transportLayer);
            _wrapped = new IGigETransportLayer.Wrapper(((NativeObjectWrapper)transportLayer).DynamicCast("IGigETransportLayer"));
        }

        /// <summary>
        /// Returns every GigE camera, also those in other subnets.
        /// </summary>
        public List<ICameraInfo> EnumerateAllDevices()
        {
            var infos = new List<DeviceInfo>();
            _wrapped.EnumerateAllDevices(infos);
            return infos.Select(i => (ICameraInfo)new CameraInfoImpl(i)).ToList();
        }

        public void ForceIp(string macAddress, string ipAddress, string subnetMask, string defaultGateway)
            => _wrapped.ForceIp(macAddress, ipAddress, subnetMask, defaultGateway);

        public void RestartIpConfiguration(string macAddress) => _wrapped.RestartIpConfiguration(macAddress);

        public bool AnnounceRemoteDevice(string ipAddress) => _wrapped.AnnounceRemoteDevice(ipAddress);

        public bool RenounceRemoteDevice(string ipAddress) => _wrapped.RenounceRemoteDevice(ipAddress);

        public bool BroadcastIpConfiguration(string macAddress, bool enablePersistentIp, bool enableDhcp, string ipAddress, string subnetMask, string defaultGateway, string userdefinedName)
            => _wrapped.BroadcastIpConfiguration(macAddress, enablePersistentIp, enableDhcp, ipAddress, subnetMask, defaultGateway, userdefinedName);

        /// <summary>
        /// Broadcasts an action command to the devices whose keys and mask match; up to numResults answers are appended to results.
        /// Returns true when numResults answers arrived.
        /// </summary>
        public bool IssueActionCommand(uint deviceKey, uint groupKey, uint groupMask, uint numResults = 0, List<CommandResult> results = null)
        {
            var answers = results == null ? null : new List<NativeCommandResult>();
            bool ret = _wrapped.IssueActionCommand(deviceKey, groupKey, groupMask, numResults: numResults, results: answers);
            results?.AddRange(answers.Select(a => new CommandResult(a)));
            return ret;
        }

        /// <summary>
        /// Like <see cref="IssueActionCommand"/>, the action taking place at actionTimeNs.
        /// </summary>
        public bool IssueScheduledActionCommand(uint deviceKey, uint groupKey, uint groupMask, ulong actionTimeNs, uint numResults = 0, List<CommandResult> results = null)
        {
            var answers = results == null ? null : new List<NativeCommandResult>();
            bool ret = _wrapped.IssueScheduledActionCommand(deviceKey, groupKey, groupMask, actionTimeNs, numResults: numResults, results: answers);
            results?.AddRange(answers.Select(a => new CommandResult(a)));
            return ret;
        }

        public void Dispose() => _releaser.Dispose();
    }
}
