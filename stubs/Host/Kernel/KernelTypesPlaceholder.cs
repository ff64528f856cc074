// Stand-in for the host's kernel types namespace (imported, nothing used).
namespace Elrovia.Kernel.Types
{
    public static class KernelTypesPlaceholder
    {
    }
}
