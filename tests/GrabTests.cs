/*
 * These tests drive the stream grabber of cameras opened by OpenCamera, which other test classes
 * reuse. Every grabbed image follows a pattern: column + row + image number, plus 85 per colour
 * channel. The tests cover counted grabs, the grab loop run by the camera with its events,
 * timeouts, software triggers, GrabOne, and user buffer factories that succeed or fail. They also
 * cover WaitObjects across two cameras. Camera settings persist between tests, so a test that
 * turns the trigger on turns it off before it ends.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace Basler.Pylon.Tests
{
    public class GrabTests
    {
        /// <summary>
        /// These sizes are shared with DataTests and ImageTests, whose expected byte counts are
        /// derived from them.
        /// </summary>
        internal const int W = 64, H = 48;

        // Buffers from pinned arrays; userData is the allocation's number.
        private sealed class CountingFactory : IBufferFactory
        {
            /// <summary>
            /// The counts are updated with Interlocked, so allocations and frees are counted
            /// correctly on whatever thread calls the factory.
            /// </summary>
            public int Allocated, Freed;

            public void AllocateBuffer(long bufferSize, out object pinnedObject, out IntPtr pinnedPtr, out object userData)
            {
                // The array is pinned so its address stays fixed while native code fills it. The
                // handle is passed as pinnedObject so FreeBuffer can release it. userData is the
                // count after the increment, so the first buffer gets context 1.
                var handle = GCHandle.Alloc(new byte[bufferSize], GCHandleType.Pinned);
                (pinnedObject, pinnedPtr, userData) = (handle, handle.AddrOfPinnedObject(), Interlocked.Increment(ref Allocated));
            }

            /// <summary>
            /// Casting pinnedObject back to the handle and freeing it unpins the array, so the
            /// array can be collected.
            /// </summary>
            public void FreeBuffer(object pinnedObject, IntPtr pinnedPtr, object userData)
            {
                ((GCHandle)pinnedObject).Free();
                Interlocked.Increment(ref Freed);
            }
        }

        private sealed class FailingFactory : IBufferFactory
        {
            /// <summary>
            /// Every allocation throws, which drives the path where a grab ends in a failed result.
            /// </summary>
            public void AllocateBuffer(long bufferSize, out object pinnedObject, out IntPtr pinnedPtr, out object userData) => throw new InvalidOperationException("no memory");

            public void FreeBuffer(object pinnedObject, IntPtr pinnedPtr, object userData) => throw new InvalidOperationException("nothing to free");
        }

        // An open camera taking W x H images, free running unless triggerMode is On.
        internal static Camera OpenCamera(string pixelFormat = "Mono8", string triggerMode = "Off", ICameraInfo info = null)
        {
            var camera = new Camera(info);
            camera.Open();
            camera.Parameters[new IntegerName("Width")].SetValue(W);
            camera.Parameters[new IntegerName("Height")].SetValue(H);
            camera.Parameters[new EnumName("PixelFormat")].SetValue(pixelFormat);
            // TriggerMode On makes the camera wait for a trigger before each image, and Off lets
            // it run freely.
            camera.Parameters[new EnumName("TriggerMode")].SetValue(triggerMode);
            return camera;
        }

        [Fact]
        public void GrabbedImagesCarryTheirNumberSizeFormatAndPattern()
        {
            using var camera = OpenCamera("RGB8packed");
            // Start(3) stops grabbing by itself after three images, as the IsGrabbing check after
            // the loop shows.
            camera.StreamGrabber.Start(3);
            for (long n = 1; n <= 3; n++)
            {
                using var result = camera.StreamGrabber.RetrieveResult(1000, TimeoutHandling.ThrowException);
                Assert.True(result.GrabSucceeded);
                Assert.Equal((n, W, H, PixelType.RGB8packed), (result.GetImageNumber(), result.Width, result.Height, result.PixelTypeValue));
                var data = (byte[])result.PixelData;
                Assert.Equal(W * H * 3, data.Length);
                // For byte i, pixel i / 3 lies at column i / 3 % W and row i / 3 / W, and channel
                // i % 3 adds 0, 85 or 170. For image 1 the bytes at 0, 1 and 2 are therefore 1, 86
                // and 171.
                for (int i = 0; i < data.Length; i++)
                    Assert.Equal((byte)(i / 3 % W + i / 3 / W + n + 85 * (i % 3)), data[i]);
            }
            Assert.False(camera.StreamGrabber.IsGrabbing);
        }

        [Fact]
        public void ImageEventDeliversEveryResultOfTheGrabLoop()
        {
            using var camera = OpenCamera();
            var seen = new List<(long, byte)>();
            using var stopped = new ManualResetEventSlim();
            // The handler records each image number and the byte at index W + 1 (column 1, row 1).
            // By the pattern that byte is 1 + 1 + n, so image 1 gives 3 and image 4 gives 6.
            camera.StreamGrabber.ImageGrabbed += (s, e) => seen.Add((e.GrabResult.GetImageNumber(), ((byte[])e.GrabResult.PixelData)[W + 1]));
            camera.StreamGrabber.GrabStopped += (s, e) => stopped.Set();
            // The camera runs the grab loop itself and raises ImageGrabbed for each result.
            // GrabStopped is raised after the fourth image and releases the wait.
            camera.StreamGrabber.Start(4, GrabStrategy.OneByOne, GrabLoop.ProvidedByInstantCamera);
            Assert.True(stopped.Wait(5000));
            Assert.Equal(new[] { (1L, (byte)3), (2L, (byte)4), (3L, (byte)5), (4L, (byte)6) }, seen);
        }

        [Fact]
        public void StartAndStopRaiseTheirEventsAndNeedAnOpenCamera()
        {
            using var camera = OpenCamera();
            var grabber = camera.StreamGrabber;
            var events = new List<string>();
            grabber.GrabStarting += (s, e) => events.Add("starting");
            grabber.GrabStarted += (s, e) => events.Add("started");
            grabber.GrabStopping += (s, e) => events.Add("stopping");
            grabber.GrabStopped += (s, e) => events.Add("stopped");
            grabber.Start();
            Assert.True(grabber.IsGrabbing);
            // Close stops a running grab first, which raises stopping and stopped, so all four
            // events arrive in order.
            camera.Close();
            Assert.False(grabber.IsGrabbing);
            Assert.Equal(new[] { "starting", "started", "stopping", "stopped" }, events);
            Assert.Throws<InvalidOperationException>(() => grabber.Start());
            Assert.Throws<InvalidOperationException>(() => camera.GrabOne(1000));
        }

        [Fact]
        public void RetrieveThatTimesOutReturnsNullOrThrows()
        {
            using var camera = OpenCamera(triggerMode: "On");
            camera.StreamGrabber.Start();
            // With the trigger on and none fired, no image arrives within 50 ms. Return then
            // yields null, while ThrowException throws TimeoutException.
            Assert.Null(camera.StreamGrabber.RetrieveResult(50, TimeoutHandling.Return));
            Assert.Throws<TimeoutException>(() => camera.StreamGrabber.RetrieveResult(50, TimeoutHandling.ThrowException));
            camera.Parameters[new EnumName("TriggerMode")].SetValue("Off");
        }

        [Fact]
        public void EachSoftwareTriggerMakesOneImage()
        {
            using var camera = OpenCamera(triggerMode: "On");
            Assert.True(camera.CanWaitForFrameTriggerReady());
            camera.StreamGrabber.Start();
            for (long n = 1; n <= 2; n++)
            {
                Assert.True(camera.WaitForFrameTriggerReady(1000));
                // Nothing is queued before the trigger, so a wait with timeout zero fails. After
                // ExecuteSoftwareTrigger the wait object becomes signalled within a second.
                Assert.False(camera.StreamGrabber.ImageWaitObject.Wait(0));
                camera.ExecuteSoftwareTrigger();
                Assert.True(camera.StreamGrabber.ImageWaitObject.Wait(1000));
                // A timeout of 0 is enough here because the wait object has already shown that a
                // result is ready.
                using var result = camera.StreamGrabber.RetrieveResult(0, TimeoutHandling.ThrowException);
                Assert.Equal(n, result.GetImageNumber());
            }
            // Two triggers gave two images, and both were retrieved, so the wait object is no
            // longer signalled.
            Assert.False(camera.StreamGrabber.ImageWaitObject.Wait(0));
            camera.Parameters[new EnumName("TriggerMode")].SetValue("Off");
        }

        [Fact]
        public void GrabOneGrabsTheFirstImageOfAFreshGrab()
        {
            using var camera = OpenCamera();
            for (int i = 0; i < 2; i++)
            {
                using var result = camera.GrabOne(1000);
                // Each GrabOne starts a fresh grab and stops it again, so the image number starts
                // at 1 on every call.
                Assert.Equal(1, result.GetImageNumber());
                Assert.False(camera.StreamGrabber.IsGrabbing);
            }
        }

        [Fact]
        public void UserBufferFactoryAllocatesAndGetsBackEveryBuffer()
        {
            var factory = new CountingFactory();
            using var camera = OpenCamera();
            camera.StreamGrabber.BufferFactory = factory;
            camera.StreamGrabber.Start(3);
            // The factory cannot be replaced while a grab is running.
            Assert.Throws<InvalidOperationException>(() => camera.StreamGrabber.BufferFactory = null);
            for (int n = 1; n <= 3; n++)
            {
                using var result = camera.StreamGrabber.RetrieveResult(1000, TimeoutHandling.ThrowException);
                // The buffer context is the factory's userData, that is, its allocation count, so
                // result n used the buffer allocated nth.
                Assert.Equal(n, result.GetBufferContext());
            }
            // Three buffers were allocated for the three images, and all three were freed once the
            // grab had stopped and its results were disposed.
            Assert.Equal((3, 3), (factory.Allocated, factory.Freed));
        }

        [Fact]
        public void FailedAllocationGivesAFailedResultAndAGrabError()
        {
            using var camera = OpenCamera();
            string error = null;
            camera.StreamGrabber.GrabError += (s, e) => error = e.ErrorMessage;
            camera.StreamGrabber.BufferFactory = new FailingFactory();
            camera.StreamGrabber.Start(1);
            // A failed allocation still yields a result rather than a timeout: GrabSucceeded is
            // false and the description carries the factory's failure.
            using var result = camera.StreamGrabber.RetrieveResult(1000, TimeoutHandling.ThrowException);
            Assert.False(result.GrabSucceeded);
            Assert.Contains("Could not allocate buffer", result.GetErrorDescription());
            // GrabError delivers the same text as the result's error description.
            Assert.Equal(result.GetErrorDescription(), error);
        }

        [Fact]
        public void WaitObjectsWaitForTheGrabbersOfTwoCameras()
        {
            using var first = OpenCamera(triggerMode: "On");
            // This picks any device with a different FullName, so the two cameras are distinct
            // devices.
            using var second = OpenCamera(triggerMode: "On", info: new TlFactory().EnumerateDevices().First(i => i["FullName"] != first.CameraInfo["FullName"]));
            using var waits = new WaitObjects();
            // Add returns the position of the wait object in the set, starting at 0. WaitForAny
            // reports that same position.
            Assert.Equal(0u, waits.Add(first.StreamGrabber.ImageWaitObject));
            Assert.Equal(1u, waits.Add(second.StreamGrabber.ImageWaitObject));
            first.StreamGrabber.Start();
            second.StreamGrabber.Start();
            // Neither camera has been triggered, so a short wait for any image times out.
            Assert.False(waits.WaitForAny(10, out _));
            second.ExecuteSoftwareTrigger();
            Assert.True(waits.WaitForAny(1000, out uint index));
            Assert.Equal(1u, index);
            // Only the second camera has an image, so waiting for all of them fails. WaitForAllEx
            // reports the same outcome as Timeout rather than false.
            Assert.False(waits.WaitForAll(10));
            Assert.Equal(WaitResult.Timeout, waits.WaitForAllEx(10, true));
            first.ExecuteSoftwareTrigger();
            Assert.True(waits.WaitForAll(1000));
            // With both signalled, WaitForAnyEx reports index 0, the first camera, even though the
            // second was signalled first.
            Assert.Equal(WaitResult.Signaled, waits.WaitForAnyEx(0, false, out index));
            Assert.Equal(0u, index);
            // TriggerMode is reset on both cameras because settings persist into later tests.
            foreach (var camera in new[] { first, second })
                camera.Parameters[new EnumName("TriggerMode")].SetValue("Off");
        }
    }
}
