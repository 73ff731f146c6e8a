using System.Runtime.Versioning;
using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon
{
    /// <summary>
    /// A window that shows images, attached to a window index.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class PylonImageWindow : IDisposable
    {
        private readonly Internals.Native.PylonImageWindow _wrapped = new Internals.Native.PylonImageWindow();

        /// <summary>Shows the image in the window at winIndex, opening it if needed.</summary>
        public static void DisplayImage(long winIndex, IImage image)
        {
            ImageBuffer.OnNative(image, nameof(PylonImageWindow), native => Global.DisplayImage(winIndex, native));
        }

        /// <summary>The window's handle; zero while not attached.</summary>
        public IntPtr GetWindowHandle()
        {
            return _wrapped.GetWindowHandle();
        }

        /// <summary>Attaches to the window at winIndex; one object per index.</summary>
        public void Attach(ulong winIndex)
        {
            _wrapped.Attach(winIndex);
        }

        /// <summary>Detaches from the window, which stays open; returns its index.</summary>
        public ulong Detach()
        {
            return _wrapped.Detach();
        }

        /// <summary>Shows or hides the attached window.</summary>
        public void Show(ShowMode showMode = ShowMode.Show)
        {
            _wrapped.Show(showMode);
        }

        /// <summary>Closes the attached window; false if none was attached.</summary>
        public bool Close()
        {
            return _wrapped.Close();
        }

        /// <summary>Frees the native window object; an attached window is closed.</summary>
        public void Dispose()
        {
            _wrapped.Dispose();
        }
    }
}
