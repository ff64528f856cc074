// Stand-in for the host's type extensions namespace (the host program is not here); imported by the code, nothing in it is used.
namespace Basis.Tools.TypeExtension
{
    public class TypeExtensionPlaceholder
    {
    }
}
