/*
 * Kinds of track segment, numbered implicitly from Normal = 0.
 */
namespace R4
{
    public enum SegmentType
    {
        Normal,
        WarmUp,
        Finish,
        Special,
        Cutscene,
        Flight,
        Flight2
    }
}
