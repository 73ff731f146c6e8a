using Xunit;

namespace Basler.Pylon.Tests
{
    public class CameraTests
    {
        private sealed class ForeignInfo : ICameraInfo
        {
            public bool ContainsKey(string key) => false;
            public string this[string key] => throw new KeyNotFoundException(key);
        }

        [Fact]
        public void ParametersAreUsableOnlyWhileTheCameraIsOpen()
        {
            using var camera = new Camera();
            var width = camera.Parameters[new IntegerName("Width")];
            Assert.False(camera.IsOpen);
            Assert.Throws<InvalidOperationException>(() => width.GetValue());
            camera.Open();
            Assert.True(camera.IsOpen);
            width.SetValue(320);
            Assert.Equal(320, width.GetValue());
            camera.Close();
            Assert.False(camera.IsOpen);
            Assert.Throws<InvalidOperationException>(() => width.SetValue(640));
        }

        [Fact]
        public void CameraInfoSelectsTheDevice()
        {
            using var first = new Camera();
            using var again = new Camera(first.CameraInfo);
            Assert.Equal(0, first.CompareTo(again));
            again.Open();
            Assert.Equal(first.CameraInfo["SerialNumber"], again.Parameters[new StringName("DeviceSerialNumber")].GetValue());
            Assert.Throws<ArgumentException>(() => new Camera(new ForeignInfo()));
        }

        [Fact]
        public void DeviceResetRaisesConnectionLost()
        {
            using (var camera = new Camera())
            {
                camera.Open();
                var lost = 0;
                camera.ConnectionLost += (sender, e) => lost += sender == camera ? 1 : 100;
                camera.Parameters[new CommandName("DeviceReset")].Execute();
                Assert.Equal(1, lost);
            }
            // Enumerating finds the reset camera again.
            new Internals.Native.TlFactory().EnumerateDevices(new List<Internals.Native.DeviceInfo>());
        }

        [Fact]
        public void DisposedCameraRefusesUse()
        {
            var camera = new Camera();
            camera.Open();
            var gain = camera.Parameters[new FloatName("Gain")];
            camera.Dispose();
            Assert.False(camera.IsOpen);
            Assert.Throws<ObjectDisposedException>(() => camera.Open());
            Assert.Throws<ObjectDisposedException>(() => gain.GetValue());
            Assert.Throws<InvalidOperationException>(() => camera.Parameters[new FloatName("Gain")]);
        }
    }
}
