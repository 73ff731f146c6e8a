using Basler.Pylon;
using Xunit;

namespace Basler.Pylon.Tests
{
    public class GigETests
    {
        private static ICameraInfo Find(GigETransportLayer tl, string serial)
            => tl.EnumerateAllDevices().Single(c => c["SerialNumber"] == serial);

        [Fact]
        public void ForceIpChangesTheCameraAddressUntilRestart()
        {
            using var tl = new GigETransportLayer();
            var mac = Find(tl, "21000002")["MacAddress"];
            var before = Find(tl, "21000002")["IpAddress"];
            tl.ForceIp(mac, "192.0.2.150", "255.255.255.0", "192.0.2.1");
            Assert.Equal("192.0.2.150", Find(tl, "21000002")["IpAddress"]);
            tl.RestartIpConfiguration(mac);
            Assert.Equal(before, Find(tl, "21000002")["IpAddress"]);
            Assert.Throws<InvalidOperationException>(() => tl.ForceIp("00005E0053FF", "192.0.2.151", "255.255.255.0", "192.0.2.1"));
        }

        [Fact]
        public void AnnouncedRemoteDeviceIsEnumeratedUntilRenounced()
        {
            using var tl = new GigETransportLayer();
            bool Listed() => new TlFactory().EnumerateDevices().Any(c => c.ContainsKey("IpAddress") && c["IpAddress"] == "192.0.2.200");
            Assert.True(tl.AnnounceRemoteDevice("192.0.2.200"));
            Assert.True(Listed());
            Assert.True(tl.EnumerateAllDevices().Single(c => c["IpAddress"] == "192.0.2.200").IsGigE());
            Assert.True(tl.RenounceRemoteDevice("192.0.2.200"));
            Assert.False(Listed());
            Assert.False(tl.RenounceRemoteDevice("192.0.2.200"));
        }
    }
}
