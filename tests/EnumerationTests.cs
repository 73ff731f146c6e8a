/*
 * These tests check the infos returned by TlFactory for cameras, transport layers and interfaces.
 * An info is read like a dictionary of string keys: ContainsKey tests for a key, and the indexer
 * throws for a missing one. The type checks IsGigE, IsUsb, IsCXP and IsCameraLink read the device
 * class. IsSubset compares the properties of two infos. Enumeration must list every transport
 * layer and, for each one, interfaces that carry an InterfaceID.
 */
using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Native;
using Xunit;

namespace Basler.Pylon.Tests
{
    public class EnumerationTests
    {
        [Fact]
        public void CamerasAreListedWithTheirPropertiesByKey()
        {
            var cameras = new TlFactory().EnumerateDevices();
            // Single throws unless exactly one camera has this serial number, so a duplicate
            // listing also fails the test.
            var gige = cameras.Single(c => c["SerialNumber"] == "21000001");
            Assert.Equal("BaslerGigE", gige[TransportLayerInfoKey.DeviceType]);
            Assert.Equal("SimCam GigE 640", gige["ModelName"]);
            Assert.True(gige.ContainsKey("MacAddress"));
            var usb = cameras.Single(c => c["SerialNumber"] == "22000001");
            // Which keys are present depends on the device class: the GigE camera has a MacAddress
            // entry and the USB camera has none.
            Assert.False(usb.ContainsKey("MacAddress"));
            Assert.All(cameras, c => Assert.False(string.IsNullOrEmpty(c["FullName"])));
        }

        [Fact]
        public void DeviceTypeChecksAnswerFromTheDeviceClass()
        {
            var cameras = new TlFactory().EnumerateDevices();
            Assert.True(cameras.Single(c => c["SerialNumber"] == "21000001").IsGigE());
            var usb = cameras.Single(c => c["SerialNumber"] == "22000001");
            Assert.True(usb.IsUsb());
            Assert.False(usb.IsGigE());
            // These infos are built by hand with only a device class set, so IsCXP and
            // IsCameraLink must answer from the class alone, without any enumerated device behind
            // them.
            Assert.True(new CameraInfoImpl(new DeviceInfo().SetDeviceClass(DeviceType.BaslerGenTlCxpDeviceClass)).IsCXP());
            Assert.True(new CameraInfoImpl(new DeviceInfo().SetDeviceClass(DeviceType.CameraLink)).IsCameraLink());
        }

        [Fact]
        public void MissingKeyIsAbsentAndThrowsOnRead()
        {
            ICameraInfo info = new CameraInfoImpl(new DeviceInfo());
            Assert.False(info.ContainsKey(TransportLayerInfoKey.DeviceType));
            Assert.Throws<KeyNotFoundException>(() => info[TransportLayerInfoKey.DeviceType]);
            // With no device class, every type check returns false rather than throwing as the
            // indexer does.
            Assert.False(info.IsGigE() || info.IsUsb() || info.IsCameraLink() || info.IsCXP());
        }

        [Fact]
        public void InfosAreSubsetsWhenTheyHoldEveryPropertyOfTheOther()
        {
            using var usb = new DeviceInfo().SetDeviceClass("BaslerUsb").SetSerialNumber("22000001");
            using var sameSerial = new DeviceInfo().SetSerialNumber("22000001");
            using var otherSerial = new DeviceInfo().SetSerialNumber("21000001");
            // usb holds sameSerial's only property with an equal value, so the result is true.
            // otherSerial's serial number differs, so the result is false.
            Assert.True(usb.IsSubset(sameSerial));
            Assert.False(usb.IsSubset(otherSerial));
            using TlInfo gige = new TlInfo(), empty = new TlInfo();
            gige.SetPropertyValue("DeviceClass", "BaslerGigE");
            // gige holds every one of empty's properties, of which there are none, so the result
            // is true. empty lacks gige's DeviceClass, so the reverse is false.
            Assert.True(gige.IsSubset(empty));
            Assert.False(empty.IsSubset(gige));
        }

        [Fact]
        public void TransportLayersAndTheirInterfacesAreListed()
        {
            var factory = new TlFactory();
            var tlClasses = factory.EnumerateTls().Select(t => t[TransportLayerInfoKey.DeviceType]).ToList();
            // Order sorts the classes, so this check does not depend on the order in which the
            // layers are enumerated.
            Assert.Equal(new[] { "BaslerCamEmu", "BaslerGigE", "BaslerUsb" }, tlClasses.Order());
            var interfaces = factory.EnumerateInterfaces();
            // Distinct keeps the order in which values first appear, so this requires every layer
            // to have at least one interface and the interfaces to first appear in layer order.
            Assert.Equal(tlClasses, interfaces.Select(i => i[TransportLayerInfoKey.DeviceType]).Distinct());
            Assert.All(interfaces, i => Assert.True(i.ContainsKey("InterfaceID")));
        }
    }
}
