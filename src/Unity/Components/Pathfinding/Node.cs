namespace Unity.Components.Pathfinding
{
    /// <summary>
    /// A node scored by a Heuristic.
    /// </summary>
    public class Node
    {
    }
}
