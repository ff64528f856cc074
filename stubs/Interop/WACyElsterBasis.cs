// Stand-in for a COM library's enum of base systems (the other program is not here).
namespace Interop.WACyElsterBasis
{
    public enum geBasisSystemTyp
    {
        geBasisSystemTypREWE,
        geBasisSystemTypDATEV,
        geBasisSystemTypDATEVRZ
    }
}
