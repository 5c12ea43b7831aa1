using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// A unit of a crowd as ContinuumFlowFieldGenerator sees it: its world position (one unit per
    /// cell) and its velocity.
    /// </summary>
    public class ContinuumEntity
    {
        public Vector2 position;
        public Vector2 velocity;
    }
}
