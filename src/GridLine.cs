/*
 * Immutable pair of grid positions compared by value, with both endpoints checked in order.
 * Equality and hashing therefore treat a-b and b-a as different lines until Sort puts the
 * lower-ordered endpoint first. Lines also convert implicitly to strings for logging.
 */
using System;
using UnityEngine;

namespace Infrastructure
{
	[Serializable]
	public class GridLine
	{
		public readonly GridPosition a;
		public readonly GridPosition b;

		public GridLine(GridPosition a, GridPosition b)
		{
			this.a = a;
			this.b = b;
		}

		public static bool operator ==(GridLine me, GridLine other) {
			if(ReferenceEquals(me, other)) {
				return true;
			}

			if(((object) me == null) || ((object) other == null)) {
				return false;
			}
			
			return me.Equals(other);
		}

		public static bool operator !=(GridLine me, GridLine other) {
			return !(me == other);
		}

		public override bool Equals(object obj) {
			if(ReferenceEquals(null, obj)) {
				return false;
			}

			if(!(obj is GridLine)) {
				return false;
			}

			return Equals((GridLine) obj);
		}

		public bool Equals(GridLine other) {
			return other.a == a && other.b == b;
		}

		/// <summary>
		/// Swaps when a orders after b under GridPosition.CompareTo. For example, (1,1)-(5,0)
		/// becomes (5,0)-(1,1) because 10001 &gt; 5. Otherwise this same instance is returned.
		/// </summary>
		public GridLine Sort() {
			if(a.CompareTo(b) > 0) {
				return new GridLine(b, a);
			}

			return this;
		}

		public override int GetHashCode() {
			// Order-sensitive, so a line and its reversed copy usually hash differently.
			return (a.GetHashCode() * 19391) + b.GetHashCode();
		}

		public override string ToString() {
			return a.ToString() + '-' + b.ToString();
		}

		public static implicit operator string(GridLine line) {
			return (line == null) ? "null" : line.ToString();
		}
	}
}
