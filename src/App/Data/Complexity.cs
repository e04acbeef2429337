/*
 * Difficulty levels as distinct powers of two, combinable as bit masks; None is 0.
 */
namespace App.Data
{
    public enum Complexity
    {
        None = 0,
        Tutorial = 1,
        Easy = 2,
        Medium = 4,
        Hard = 8,
        Extreme = 16
    }
}
