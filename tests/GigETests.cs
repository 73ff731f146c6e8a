/*
 * These tests exercise GigETransportLayer on two cameras found by serial number. Action commands
 * must reach only the cameras whose device key and group key are equal and whose group mask
 * overlaps the command's mask, and the results list names the answering cameras by address.
 * ForceIp changes a camera's address until RestartIpConfiguration restores it. An announced remote
 * device is listed by enumeration until it is renounced.
 */
using Xunit;

namespace Basler.Pylon.Tests
{
    public class GigETests
    {
        private static ICameraInfo Find(GigETransportLayer tl, string serial)
            => tl.EnumerateAllDevices().Single(c => c["SerialNumber"] == serial);

        /// <summary>
        /// Opens the camera and sets its three action keys. The caller owns the returned camera and
        /// must dispose it.
        /// </summary>
        private static Camera OpenWithActionKeys(GigETransportLayer tl, string serial, long deviceKey, long groupKey, long groupMask)
        {
            var camera = new Camera(Find(tl, serial));
            camera.Open();
            camera.Parameters[new IntegerName("ActionDeviceKey")].SetValue(deviceKey);
            camera.Parameters[new IntegerName("ActionGroupKey")].SetValue(groupKey);
            camera.Parameters[new IntegerName("ActionGroupMask")].SetValue(groupMask);
            return camera;
        }

        [Fact]
        public void ActionCommandReachesExactlyTheCamerasWhoseKeysAndMaskMatch()
        {
            using var tl = new GigETransportLayer();
            // Both cameras share device key 7 and group key 3. left answers to mask bit 0 and
            // right to mask bit 1.
            using var left = OpenWithActionKeys(tl, "21000001", 7, 3, 0b01);
            using var right = OpenWithActionKeys(tl, "21000002", 7, 3, 0b10);
            var results = new List<CommandResult>();
            // Mask 0b01 overlaps only left's mask, so exactly one result comes back, carrying
            // left's address.
            Assert.True(tl.IssueActionCommand(7, 3, 0b01, numResults: 1, results: results));
            Assert.Equal(left.CameraInfo["IpAddress"], Assert.Single(results).DeviceAddress);
            results.Clear();
            Assert.True(tl.IssueActionCommand(7, 3, 0b11, numResults: 2, results: results));
            // Mask 0b11 overlaps both masks, so two results come back. Order sorts their
            // addresses, so the order of the replies does not matter.
            Assert.Equal(new[] { left.CameraInfo["IpAddress"], right.CameraInfo["IpAddress"] }, results.Select(r => r.DeviceAddress).Order());
            Assert.All(results, r => Assert.Equal(CommandStatus.Ok, r.Status));
        }

        [Fact]
        public void ScheduledActionCommandAnswersFromTheMatchingCameras()
        {
            using var tl = new GigETransportLayer();
            using var left = OpenWithActionKeys(tl, "21000001", 5, 1, 0b01);
            using var right = OpenWithActionKeys(tl, "21000002", 5, 1, 0b10);
            var results = new List<CommandResult>();
            // The call returns false while still filling in one result: two replies were asked
            // for, but only right's mask matches 0b10.
            Assert.False(tl.IssueScheduledActionCommand(5, 1, 0b10, 1_000_000, numResults: 2, results: results));
            Assert.Equal(right.CameraInfo["IpAddress"], Assert.Single(results).DeviceAddress);
        }

        [Fact]
        public void ForceIpChangesTheCameraAddressUntilRestart()
        {
            using var tl = new GigETransportLayer();
            var mac = Find(tl, "21000002")["MacAddress"];
            var before = Find(tl, "21000002")["IpAddress"];
            tl.ForceIp(mac, "192.0.2.150", "255.255.255.0", "192.0.2.1");
            Assert.Equal("192.0.2.150", Find(tl, "21000002")["IpAddress"]);
            // RestartIpConfiguration brings back the address that was read before ForceIp.
            tl.RestartIpConfiguration(mac);
            Assert.Equal(before, Find(tl, "21000002")["IpAddress"]);
        }

        [Fact]
        public void AnnouncedRemoteDeviceIsEnumeratedUntilRenounced()
        {
            using var tl = new GigETransportLayer();
            // ContainsKey guards the indexer, which throws KeyNotFoundException for cameras
            // without an IpAddress key, such as the USB camera.
            bool Listed() => new TlFactory().EnumerateDevices().Any(c => c.ContainsKey("IpAddress") && c["IpAddress"] == "192.0.2.200");
            Assert.True(tl.AnnounceRemoteDevice("192.0.2.200"));
            Assert.True(Listed());
            Assert.True(tl.EnumerateAllDevices().Single(c => c["IpAddress"] == "192.0.2.200").IsGigE());
            Assert.True(tl.RenounceRemoteDevice("192.0.2.200"));
            Assert.False(Listed());
            // A second renounce returns false because the address is no longer announced.
            Assert.False(tl.RenounceRemoteDevice("192.0.2.200"));
        }
    }
}
