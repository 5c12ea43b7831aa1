/*
 * Immutable 2D position on the ground plane whose y maps to the z axis of Unity vectors. Every
 * operator returns a new instance, grid conversion floors each axis, and equality compares
 * components exactly, with == also treating two nulls as equal.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Infrastructure
{
    [Serializable]
    public class WorldPosition
    {
        public readonly float x;
        public readonly float y;
        
        public static readonly float WorldGridSizeX = 1;
        public static readonly float WorldGridSizeY = 1;

        public static readonly WorldPosition Up = new WorldPosition(0, 1);
        public static readonly WorldPosition Right = new WorldPosition(1, 0);
        public static readonly WorldPosition Zero = new WorldPosition(0,0);

        public WorldPosition(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
        
        public Vector2 ToVector2()
        {
            return new Vector2(x,y);
        }
        
        /// <summary>
        /// height becomes the Vector3 y, and this position's y becomes z.
        /// </summary>
        public Vector3 ToVector3(float height = 0)
        {
            return new Vector3(x,height, y);
        }

        public GridPosition ToGridPosition()
        {
            // Flooring rounds negatives down: (-0.5, 2.7) becomes (-1, 2), not (0, 2).
            return new GridPosition(Mathf.FloorToInt(x), Mathf.FloorToInt(y));
        }

        public GridPosStruct ToGridPositionStruct()
        {
            return new GridPosStruct(Mathf.FloorToInt(x), Mathf.FloorToInt(y));
        }

        public WorldPosition ToClosestGridCorner()
        {
            // Mathf.Round sends halves to the even integer: 2.5 gives 2 and 3.5 gives 4.
            return new WorldPosition(Mathf.Round(x), Mathf.Round(y));
        }

        public static WorldPosition FromVector2(Vector2 v)
        {
            return new WorldPosition(v.x, v.y);
        }
        
        /// <summary>
        /// The Vector3 y is dropped.
        /// </summary>
        public static WorldPosition FromVector3(Vector3 v)
        {
            return new WorldPosition(v.x, v.z);
        }

        public static WorldPosition operator +(WorldPosition me, WorldPosition other) => new WorldPosition(me.x + other.x, me.y + other.y);
        public static WorldPosition operator -(WorldPosition me, WorldPosition other) => new WorldPosition(me.x - other.x, me.y - other.y);
        
        /// <summary>
        /// Only the x and z of the vector are used.
        /// </summary>
        public static WorldPosition operator +(WorldPosition me, Vector3 other) => new WorldPosition(me.x + other.x, me.y + other.z);
        public static WorldPosition operator -(WorldPosition me, Vector3 other) => new WorldPosition(me.x - other.x, me.y - other.z);
        
        public static WorldPosition operator *(WorldPosition me, float scalar) => new WorldPosition(me.x * scalar, me.y * scalar);
        public static WorldPosition operator /(WorldPosition me, float scalar) => new WorldPosition(me.x / scalar, me.y / scalar);
        
        public static bool operator ==(WorldPosition me, WorldPosition other) => ReferenceEquals(me, other) || (me is { } && other is { } && me.Equals(other));
        public static bool operator !=(WorldPosition me, WorldPosition other) => !(me == other);

        public override bool Equals(object obj) => obj is WorldPosition other ? Equals(other) : false;

        /// <summary>
        /// Exact comparison: float.Equals treats NaN as equal to NaN, so two NaN positions are
        /// equal, while values that differ only by rounding error are not.
        /// </summary>
        public bool Equals(WorldPosition other) => x.Equals(other.x) ? y.Equals(other.y) : false;

        public override int GetHashCode() => x.GetHashCode() * 19391 + y.GetHashCode();
        
        /// <summary>
        /// Prints two decimals only, so different positions can produce the same text.
        /// </summary>
        public override string ToString() => $"{x:0.00},{y:0.00}";
        /// <summary>
        /// A null position converts to the text null instead of throwing.
        /// </summary>
        public static implicit operator string(WorldPosition position) => position?.ToString() ?? "null";
        
        public float GetDistanceSquared(WorldPosition other)
        {
            var dx = x - other.x;
            var dy = y - other.y;
            return dx * dx + dy * dy;
        }
        
        public float GetMagnitudeSquared()
        {
            return x * x + y * y;
        }

        public bool IsZero() => x == 0 && y == 0;

        public bool IsNan() => float.IsNaN(x) || float.IsNaN(y);
    }
}
