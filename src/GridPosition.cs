/*
 * Integer grid cell coordinates in two forms: a nullable class, GridPosition, and a value struct,
 * GridPosStruct, which marks "no position" with the Null sentinel. Both forms share the same
 * arithmetic, value equality, hashing and ordering, and they convert into each other through
 * ToStruct and ToGridPosition. The world-space helpers treat cell (x,y) as the unit square from
 * (x,y) to (x+1,y+1). They return its corner, center, a random interior point, or all four corners
 * in the fixed order given by WorldPositionToCorners and the corner index fields.
 */
using System;
using UnityEngine;

namespace Infrastructure
{

	[Serializable]
	public class GridPosition : IComparable<GridPosition>
	{
		/// <summary>
		/// Null stands for "no position"; the == and implicit string operators accept null.
		/// </summary>
		public static GridPosition NA = null;
		public static GridPosition Zero = new GridPosition(0, 0);
		public static GridPosition One = new GridPosition(1, 1);
		public static GridPosition Up = new GridPosition(0, 1);
		public static GridPosition Right = new GridPosition(1, 0);


		//going round bottom left, top left, top right, bottom right
		public static WorldPosition[] WorldPositionToCorners = new[] { new WorldPosition(0, 0), new WorldPosition(0, 1), new WorldPosition(1, 1), new WorldPosition(1, 0) };
		/// <summary>
		/// The four index fields select entries of WorldPositionToCorners and slots of the array
		/// returned by GetWorldCorners.
		/// </summary>
		public static int BottomLeftCornerIndex = 0;
		public static int TopLeftCornerIndex = 1;
		public static int TopRightCornerIndex = 2;
		public static int BottomRightCornerIndex = 3;


		public readonly int x;
		public readonly int y;

		public GridPosition(int x, int y) {
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Null-safe value equality: two nulls are equal, a null never equals a non-null, and
		/// otherwise x and y are compared.
		/// </summary>
		public static bool operator ==(GridPosition me, GridPosition other) {
			if(ReferenceEquals(me, other)) {
				return true;
			}

			if(((object) me == null) || ((object) other == null)) {
				return false;
			}

			return me.Equals(other);
		}

		public static bool operator !=(GridPosition me, GridPosition other) {
			return !(me == other);
		}

		public static GridPosition operator +(GridPosition me, GridPosition other) {
			return new GridPosition(me.x + other.x, me.y + other.y);
		}

		public static GridPosition operator -(GridPosition me, GridPosition other) {
			return new GridPosition(me.x - other.x, me.y - other.y);
		}

		/// <summary>
		/// Mixed subtraction returns the struct form, so no class instance is allocated.
		/// </summary>
		public static GridPosStruct operator -(GridPosition me, GridPosStruct other) {
			return new GridPosStruct(me.x - other.x, me.y - other.y);
		}

		public static GridPosition operator *(GridPosition me, int scalar) {
			return new GridPosition(me.x * scalar, me.y * scalar);
		}

		/// <summary>
		/// Uses C# integer division, which truncates toward zero: (-3,5)/2 gives (-1,2).
		/// </summary>
		public static GridPosition operator /(GridPosition me, int scalar) {
			return new GridPosition(me.x / scalar, me.y / scalar);
		}

		public override bool Equals(object obj) {
			if(ReferenceEquals(null, obj)) {
				return false;
			}

			if(!(obj is GridPosition)) {
				return false;
			}

			return Equals((GridPosition) obj);
		}

		public bool Equals(GridPosition other) {
			return other.x == x && other.y == y;
		}

		public override int GetHashCode() {
			// Example: (1,2) hashes to 1 + 2*19391 = 38783.
			return x + (y * 19391);
		}


		/// <summary>
		/// Orders by GetCompareValue. A null argument gives -1, so this position sorts before null.
		/// </summary>
		public int CompareTo(GridPosition other) {
			return (other != null) ? GetCompareValue().CompareTo(other.GetCompareValue()) : -1;
		}


		public override string ToString() {
			return x + "," + y;
		}

		public static implicit operator string(GridPosition position) {
			return (position == null) ? "null" : position.ToString();
		}

		/// <summary>
		/// The world point of a cell is its bottom-left corner, so (2,3) maps to (2,3).
		/// </summary>
		public WorldPosition ToWorldPosition() {
			return ToWorldPosition(x, y);
		}

		public static WorldPosition ToWorldPosition(int x, int y) {
			return new WorldPosition(x, y);
		}

		
		/// <summary>
		/// Cell (2,3) maps to (2.5,3.5).
		/// </summary>
		public WorldPosition ToWorldCenter() {
			return new WorldPosition(x + 0.5f, y + 0.5f);
		}

		public void ToWorldCenter(out float x, out float y) {
			x = this.x + 0.5f;
			y = this.y + 0.5f;
		}

		/// <summary>
		/// Each axis adds RandomGenerator.StaticFloat(margins, 1 - margins) to the cell corner,
		/// keeping the point away from the cell edges. With margins 0.1, cell (2,3) gets x between
		/// 2.1 and 2.9.
		/// </summary>
		public WorldPosition ToWorldRandom(float margins) {
			return new WorldPosition(x + RandomGenerator.StaticFloat(margins, 1 - margins),
					y + RandomGenerator.StaticFloat(margins, 1 - margins));
		}

		public WorldPosition ToWorldTopRight() {
			return ToWorldTopRight(x, y);
		}

		/// <summary>
		/// Cell (2,3) maps to (3,4), which is the bottom-left of the diagonal neighbour.
		/// </summary>
		public static WorldPosition ToWorldTopRight(int x, int y) {
			return new WorldPosition(x + 1, y + 1);
		}

		public WorldPosition[] GetWorldCorners() {
			return GetWorldCorners(x, y);
		}

		public GridPosStruct ToStruct() {
			return new GridPosStruct(x, y);
		}

		/// <summary>
		/// Each corner is the bottom-left corner plus the matching WorldPositionToCorners offset,
		/// stored at that corner's index. Cell (2,3) yields [(2,3), (2,4), (3,4), (3,3)].
		/// </summary>
		public static WorldPosition[] GetWorldCorners(int x, int y) {
			var corners = new WorldPosition[4];
			WorldPosition bottomLeft = ToWorldPosition(x, y);
			corners[BottomLeftCornerIndex] = bottomLeft;
			corners[TopRightCornerIndex] = new WorldPosition(bottomLeft.x + WorldPositionToCorners[TopRightCornerIndex].x,
					bottomLeft.y + WorldPositionToCorners[TopRightCornerIndex].y);
			corners[TopLeftCornerIndex] = new WorldPosition(bottomLeft.x + WorldPositionToCorners[TopLeftCornerIndex].x,
					bottomLeft.y + WorldPositionToCorners[TopLeftCornerIndex].y);
			corners[BottomRightCornerIndex] = new WorldPosition(bottomLeft.x + WorldPositionToCorners[BottomRightCornerIndex].x,
					bottomLeft.y + WorldPositionToCorners[BottomRightCornerIndex].y);
			return corners;
		}

		/// <summary>
		/// corner must be one of the four corner indices (0 to 3) because it indexes
		/// WorldPositionToCorners directly.
		/// </summary>
		public static void ToWorldCorner(int x, int y, int corner, out float resultX, out float resultY) {
			resultX = x + WorldPositionToCorners[corner].x;
			resultY = y + WorldPositionToCorners[corner].y;
		}

		/// <summary>
		/// Row-major key in which y dominates: (3,2) gives 20003. Ordering matches row then column
		/// only while x stays within 0 to 9999.
		/// </summary>
		public int GetCompareValue() {
			return (y * 10000) + x;
		}
	}


	[Serializable]
	public struct GridPosStruct : IComparable<GridPosStruct>
	{
		public static GridPosStruct Zero = new GridPosStruct(0, 0);
		public static GridPosStruct One = new GridPosStruct(1, 1);
		/// <summary>
		/// Sentinel for "no position", since a struct cannot be null; IsNull tests for exactly this
		/// value.
		/// </summary>
		public static GridPosStruct Null = new GridPosStruct(int.MaxValue, int.MaxValue);


		//going round bottom left, top left, top right, bottom right
		public static WorldPosition[] WorldPositionToCorners = new[] { new WorldPosition(0, 0), new WorldPosition(0, 1), new WorldPosition(1, 1), new WorldPosition(1, 0) };
		public static int BottomLeftCornerIndex = 0;
		public static int TopLeftCornerIndex = 1;
		public static int TopRightCornerIndex = 2;
		public static int BottomRightCornerIndex = 3;


		public readonly int x;
		public readonly int y;
		public bool IsNull => x == int.MaxValue && y == int.MaxValue;

		public GridPosStruct(int x, int y) {
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Each struct is boxed separately, so the reference and null checks never match, and the
		/// result comes from comparing x and y.
		/// </summary>
		public static bool operator ==(GridPosStruct me, GridPosStruct other) {
			if(ReferenceEquals(me, other)) {
				return true;
			}

			if(((object) me == null) || ((object) other == null)) {
				return false;
			}

			return me.Equals(other);
		}

		public static bool operator !=(GridPosStruct me, GridPosStruct other) {
			return !(me == other);
		}

		public static GridPosStruct operator +(GridPosStruct me, GridPosStruct other) {
			return new GridPosStruct(me.x + other.x, me.y + other.y);
		}

		public static GridPosStruct operator -(GridPosStruct me, GridPosStruct other) {
			return new GridPosStruct(me.x - other.x, me.y - other.y);
		}

		public static GridPosStruct operator -(GridPosStruct me, GridPosition other) {
			return new GridPosStruct(me.x - other.x, me.y - other.y);
		}

		public static GridPosStruct operator *(GridPosStruct me, int scalar) {
			return new GridPosStruct(me.x * scalar, me.y * scalar);
		}

		public static GridPosStruct operator /(GridPosStruct me, int scalar) {
			return new GridPosStruct(me.x / scalar, me.y / scalar);
		}

		public override bool Equals(object obj) {
			if(ReferenceEquals(null, obj)) {
				return false;
			}

			if(!(obj is GridPosStruct)) {
				return false;
			}

			return Equals((GridPosStruct) obj);
		}

		public bool Equals(GridPosStruct other) {
			return other.x == x && other.y == y;
		}

		public override int GetHashCode() {
			return x + (y * 19391);
		}


		/// <summary>
		/// Same row-major ordering as GridPosition, with no null case because the argument is a
		/// value.
		/// </summary>
		public int CompareTo(GridPosStruct other) {
			return GetCompareValue().CompareTo(other.GetCompareValue());
		}

		public override string ToString() {
			return x + "," + y;
		}

		public static implicit operator string(GridPosStruct position) {
			return position.ToString();
		}

		public WorldPosition ToWorldPosition() {
			return ToWorldPosition(x, y);
		}

		/// <summary>
		/// The Vector2 variants give the same points as their WorldPosition counterparts, for code
		/// that works with Unity vectors.
		/// </summary>
		public Vector2 ToWorldPositionVector() {
			return new Vector2(x, y);
		}

		public static WorldPosition ToWorldPosition(int x, int y) {
			return new WorldPosition(x, y);
		}
		
		public void ToWorldCenter(out float x, out float y) {
			x = this.x + 0.5f;
			y = this.y + 0.5f;
		}

		public WorldPosition ToWorldCenter() {
			return new WorldPosition(x + 0.5f, y + 0.5f);
		}

		public Vector2 ToWorldCenterVector() {
			return new Vector2(x + 0.5f, y + 0.5f);
		}

		public WorldPosition ToWorldRandom(float margins) {
			return new WorldPosition(x + RandomGenerator.StaticFloat(margins, 1 - margins),
					y + RandomGenerator.StaticFloat(margins, 1 - margins));
		}

		public WorldPosition ToWorldTopRight() {
			return ToWorldTopRight(x, y);
		}

		public Vector2 ToWorldTopRightVector() {
			return new Vector2(x + 1, y + 1);
		}

		public static WorldPosition ToWorldTopRight(int x, int y) {
			return new WorldPosition(x + 1, y + 1);
		}

		public WorldPosition[] GetWorldCorners() {
			return GetWorldCorners(x, y);
		}

		/// <summary>
		/// Builds a new GridPosition instance. The Null sentinel becomes an ordinary position at
		/// (int.MaxValue, int.MaxValue).
		/// </summary>
		public GridPosition ToGridPosition() {
			return new GridPosition(x, y);
		}

		public static WorldPosition[] GetWorldCorners(int x, int y) {
			var corners = new WorldPosition[4];
			WorldPosition bottomLeft = ToWorldPosition(x, y);
			corners[BottomLeftCornerIndex] = bottomLeft;
			corners[TopRightCornerIndex] = new WorldPosition(bottomLeft.x + WorldPositionToCorners[TopRightCornerIndex].x,
					bottomLeft.y + WorldPositionToCorners[TopRightCornerIndex].y);
			corners[TopLeftCornerIndex] = new WorldPosition(bottomLeft.x + WorldPositionToCorners[TopLeftCornerIndex].x,
					bottomLeft.y + WorldPositionToCorners[TopLeftCornerIndex].y);
			corners[BottomRightCornerIndex] = new WorldPosition(bottomLeft.x + WorldPositionToCorners[BottomRightCornerIndex].x,
					bottomLeft.y + WorldPositionToCorners[BottomRightCornerIndex].y);
			return corners;
		}

		public static void ToWorldCorner(int x, int y, int corner, out float resultX, out float resultY) {
			resultX = x + WorldPositionToCorners[corner].x;
			resultY = y + WorldPositionToCorners[corner].y;
		}

		public int GetCompareValue() {
			return (y * 10000) + x;
		}
	}
}
