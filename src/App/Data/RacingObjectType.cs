/*
 * Racing object kinds as [Flags] bits; for example, LinearBonus | SpeedBonus is 5.
 */
using System;

namespace App.Data
{
    [Flags]
    public enum RacingObjectType
    {
        None = 0,
        LinearBonus = 1,
        RadialBonus = 2,
        SpeedBonus = 4,
        VirusGates = 8,
        VirusShootableGates = 16,
        EmptySpace = 32,
        Projectiles = 64
    }
}
