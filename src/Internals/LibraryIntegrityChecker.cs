/*
 * Runs automatically as a module initializer. It registers the import resolver and then throws if
 * the assembly file version string differs from the version reported by the native library.
 * Mismatched managed and native builds therefore fail when the module loads rather than during
 * later calls.
 */
#pragma warning disable 1591

using System;
using System.Reflection;
using System.Runtime.CompilerServices;

using Basler.Pylon.Internals.Native;


namespace Basler.Pylon.Internals
{
    internal static class LibraryIntegrityChecker
    {
        [ModuleInitializer]
        public static void CheckLibraryIntegrity()
        {
            CrossPlatformCLibraryImportResolver.Register();

            var libraryVersion = LibraryVersion.GetVersion();
            Assembly managedModule = Assembly.GetExecutingAssembly();
            AssemblyFileVersionAttribute managedAssemblyVersionAttrib = (AssemblyFileVersionAttribute)managedModule.GetCustomAttribute(typeof(AssemblyFileVersionAttribute));

            if (managedAssemblyVersionAttrib.Version != libraryVersion) {
                throw new System.Exception($"Mismatch between the assembly file version ({managedAssemblyVersionAttrib.Version}) and the native library version ({libraryVersion}). Please ensure both versions are synchronized.");
            }
        }
    }
}
