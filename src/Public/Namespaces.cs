// Namespaces and types that files of the library import without using any member.
namespace Basler.Pylon
{
    internal static class PInvokeErrorMessages
    {
    }
}

namespace Basler.Pylon.Cuda
{
    internal static class CudaNamespace
    {
    }
}

namespace Basler.Pylon.Internals.Metadata
{
    internal static class MetadataNamespace
    {
    }
}
