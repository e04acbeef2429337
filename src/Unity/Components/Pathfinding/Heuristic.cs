/*
 * Pathfinding delegate scoring a node against a target node as a float.
 */
namespace Unity.Components.Pathfinding
{
    public delegate float Heuristic(Node NodeToEvaluate, Node TargetNode);
}
