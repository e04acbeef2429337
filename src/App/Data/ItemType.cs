/*
 * Kinds of pickup item, numbered implicitly from 0 with None as the default.
 */
namespace App.Data
{
    public enum ItemType
    {
        None,
        Points,
        Acceleration,
        FogReveal,
        IncreaseAverageSpeed,
        Time,
        Shield,
        FreeRandomPoints,
        FreeRandomTime,
        FinalShield,
        FreePoints,
        EasyFinal,
        FreeTime
    }
}
