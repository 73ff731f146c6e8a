/*
 * Checks the reference-counted lifetime of the native library, and that a copy of the managed
 * assembly refuses to start against a native library with a different version. The first test
 * mixes AutoInitRelease with direct native initialize and terminate calls to tell whether the
 * native side really ran. The second patches a copy of the native file and loads the assembly in a
 * separate, collectible load context.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Text;
using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Native;
using Xunit;

// The simulated cameras are shared by the whole process, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Basler.Pylon.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void AutoInitReleaseInitializesAndTerminatesTheNativeLibrary()
        {
            var library = PylonLibrary.Instance;
            using (new AutoInitRelease())
            {
                Assert.Equal(1, library.GetRefCount());
                Assert.False(library.Shutdown()); // refused while a reference remains
                // Init reached the native initialize: a terminate of our own passes (and is undone).
                Global.PylonTerminate(true);
                // Re-initializing here matters: without it, the terminate at the end of the using
                // block would find nothing initialized.
                Global.PylonInitialize();
            }
            // Release reached the native terminate: another one is refused, nothing being initialized.
            Assert.Equal(0, library.GetRefCount());
            Assert.Throws<InvalidOperationException>(() => Global.PylonTerminate(true));
            // With the count already at zero, a further Release returns false.
            Assert.False(library.Release());
        }

        [Fact]
        public void LoadingAgainstAnotherNativeVersionThrows()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var assemblyPath = typeof(PylonLibrary).Assembly.Location;
            File.Copy(assemblyPath, Path.Combine(dir, Path.GetFileName(assemblyPath)));
            var version = typeof(PylonLibrary).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            var native = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "libBasler.Pylon.ExternC.so"));
            byte[] from = Encoding.ASCII.GetBytes(version), to = Encoding.ASCII.GetBytes(version[..^1] + "9");
            // Each pass searches again from the start, and an overwritten occurrence no longer
            // matches, so the loop ends once none remain.
            for (int i = native.AsSpan().IndexOf(from); i >= 0; i = native.AsSpan().IndexOf(from))
                to.CopyTo(native, i);
            File.WriteAllBytes(Path.Combine(dir, "libBasler.Pylon.ExternC.so"), native);

            // A collectible context lets the second copy load beside the one in use and be
            // unloaded afterwards; running its module constructor triggers the version check.
            var context = new AssemblyLoadContext("other-version", true);
            var assembly = context.LoadFromAssemblyPath(Path.Combine(dir, Path.GetFileName(assemblyPath)));
            var e = Assert.Throws<TypeInitializationException>(() => RuntimeHelpers.RunModuleConstructor(assembly.ManifestModule.ModuleHandle));
            Assert.Contains("Mismatch", e.InnerException.Message);
            context.Unload();
            Directory.Delete(dir, true);
        }
    }
}
