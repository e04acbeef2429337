/*
 * Kinds of ending, with None as the default value 0.
 */
namespace App.Models
{
    public enum FinalType
    {
        None,
        Good,
        Bad,
        Vacant
    }
}
