// Namespaces and types that first-commit files import without using any member.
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
