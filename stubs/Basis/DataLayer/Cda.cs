// Stand-in for the host's Cda namespace (the host program is not here); imported by the code, nothing in it is used.
namespace Basis.DataLayer.Cda
{
    public class CdaPlaceholder
    {
    }
}
