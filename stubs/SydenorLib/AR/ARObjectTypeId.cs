// Stand-in for SydenorLib.AR.ARObjectTypeId: the kinds of objects an AR route places.
namespace SydenorLib.AR
{
    public enum ARObjectTypeId
    {
        Barricade,
        SplitGate,
        FinishGate
    }
}
