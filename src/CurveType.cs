/// <summary>
/// Kinds of track curve, numbered implicitly from Straight = 0.
/// </summary>
public enum CurveType
{
    Straight,
    Turn,
    Cutscene,
    Flight,
    Flight2
}
