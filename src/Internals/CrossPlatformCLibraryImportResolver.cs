using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals
{
    internal static class CrossPlatformCLibraryImportResolver
    {
        /// <summary>
        /// This method is setting the lookup method to be used in handling imports in this assembly. 
        /// </summary>
        public static void Register()
        {
            // Applies only to imports declared in this assembly. Other assemblies keep the default
            // resolution.
            NativeLibrary.SetDllImportResolver(typeof(CrossPlatformCLibraryImportResolver).Assembly, DllImportResolver);
        }

        /// <summary>
        /// Determines if the current OS platform is Linux. 
        /// </summary>
        /// <returns>bool true if the current OS platform is Linux.</returns>
        private static bool isLinux()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }

        /// <summary>
        /// Determines if the current OS platform is Windows. 
        /// </summary>
        /// <returns>bool true if the current OS platform is Windows.</returns>
        private static bool isWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        /// <summary>
        /// Determines if the current OS platform is MacOS. 
        /// </summary>
        /// <returns>bool true if the current OS platform is MacOS</returns>
        private static bool isMacOS()
        {
            // Mac Catalyst counts as macOS, so it gets the same dylib naming and framework paths.
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || OperatingSystem.IsMacCatalyst();
        }

        /// <summary>
        /// Resolves an import to the OS specific named library. If the library isn't found in the default search path, we then
        /// append  a series of file paths and search for it there.
        /// </summary>
        /// <exception cref="PlatformNotSupportedException"></exception>
        private static IntPtr DllImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            var name = GetPlatformSpecificLibraryName(libraryName);
            IntPtr handle = IntPtr.Zero;

            if (isWindows())
            {
                // Load throws when the library is missing, so on Windows a failed lookup surfaces
                // as an exception rather than a zero handle.
                handle = NativeLibrary.Load(name, assembly, searchPath);
            }
            else if (isLinux())
            {
                if (!NativeLibrary.TryLoad(name, assembly, searchPath, out handle))
                {
                    // A zero handle returned from a resolver makes the runtime fall back to its
                    // default probing, so each failed attempt resets handle.
                    handle = IntPtr.Zero;

                    // The second attempt uses the fixed install directory: libfoo.so becomes
                    // /opt/pylon/lib/libfoo.so.
                    if (!NativeLibrary.TryLoad("/opt/pylon/lib/" + name, out handle))
                    {
                        handle = IntPtr.Zero;
                    }
                }
            }
            else if (isMacOS())
            {
                if (!NativeLibrary.TryLoad(name, assembly, searchPath, out handle))
                {
                    handle = IntPtr.Zero;
                    string? path;

                    try
                    {
                        path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }
                    catch
                    {
                        path = null;
                    }

                    // The framework bundled next to the assembly is tried before the system-wide
                    // one. An empty or unavailable assembly location skips straight to the system
                    // path.
                    if (!(path is not null && path.Length > 0) ||
                        !NativeLibrary.TryLoad(path + "/../Frameworks/pylon.framework/Versions/A/Libraries/" + name, out handle))
                    {
                        handle = IntPtr.Zero;
                        if (!NativeLibrary.TryLoad("/Library/Frameworks/pylon.framework/Versions/A/Libraries/" + name, out handle))
                        {
                            handle = IntPtr.Zero;
                        }
                    }
                }
            }
            else
            {
                throw new PlatformNotSupportedException("Unsupported OS platform");
            }

            return handle;
        }

        /// <summary>
        /// Mutates the passed library name to an OS specific name.
        /// </summary>
        /// <exception cref="PlatformNotSupportedException"></exception>
        private static string GetPlatformSpecificLibraryName(string libraryName)
        {
            // Example: "foo" becomes foo.dll, libfoo.so or libfoo.dylib.
            if (isWindows())
            {
                return $"{libraryName}.dll";
            }
            else if (isLinux())
            {
                return $"lib{libraryName}.so";
            }
            else if (isMacOS())
            {
                return $"lib{libraryName}.dylib";
            }
            else
            {
                throw new PlatformNotSupportedException("Unsupported OS platform");
            }
        }
    }
}
