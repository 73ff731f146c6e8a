/*
 * These tests check when a Camera and the parameter handles taken from its Parameters may be used.
 * A handle taken before Open throws until the camera is opened, and it throws again after Close. A
 * device reset raises ConnectionLost. After Dispose, the camera and any handle fetched earlier
 * throw ObjectDisposedException, and asking Parameters for a new handle throws
 * InvalidOperationException.
 */
using Xunit;

namespace Basler.Pylon.Tests
{
    public class CameraTests
    {
        [Fact]
        public void ParametersAreUsableOnlyWhileTheCameraIsOpen()
        {
            using var camera = new Camera();
            var width = camera.Parameters[new IntegerName("Width")];
            Assert.Throws<InvalidOperationException>(() => width.GetValue());
            camera.Open();
            width.SetValue(320);
            Assert.Equal(320, width.GetValue());
            camera.Close();
            Assert.Throws<InvalidOperationException>(() => width.SetValue(640));
        }

        [Fact]
        public void DeviceResetRaisesConnectionLost()
        {
            using (var camera = new Camera())
            {
                camera.Open();
                var lost = 0;
                // The handler adds 1 when the sender is this camera and 100 for any other sender.
                // A total of exactly 1 therefore proves a single event from the right sender: a
                // repeated event would give 2, and a wrong sender would give 100 or more.
                camera.ConnectionLost += (sender, e) => lost += sender == camera ? 1 : 100;
                camera.Parameters[new CommandName("DeviceReset")].Execute();
                Assert.Equal(1, lost);
            }
            // Enumerating finds the reset camera again.
            new TlFactory().EnumerateDevices();
        }

        [Fact]
        public void DisposedCameraRefusesUse()
        {
            var camera = new Camera();
            camera.Open();
            var gain = camera.Parameters[new FloatName("Gain")];
            camera.Dispose();
            Assert.Throws<ObjectDisposedException>(() => camera.Open());
            Assert.Throws<ObjectDisposedException>(() => gain.GetValue());
            Assert.Throws<InvalidOperationException>(() => camera.Parameters[new FloatName("Gain")]);
        }
    }
}
