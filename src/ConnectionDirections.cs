/*
 * Stores up to eight on/off direction flags in one byte and answers membership, set operations,
 * equality and how many flags are on. The static constructor fills a 256-entry table with the bit
 * count of every possible byte, so ConnectionsCount is a single lookup rather than a loop. The
 * mutating methods change the struct in place and also return the updated value, so calls can be
 * chained on a variable; when called on a copy, such as a value read from a readonly field, only
 * that copy changes.
 */
using System;

namespace Infrastructure
{
	[Serializable]
    public struct ConnectionDirections 
    {
		public static readonly int ShapeIndexTwoOpposites = 1;
		public static readonly int ShapeIndexT = 2;
		public static readonly int ShapeIndexL = 3;
		public static readonly int ShapeIndexAllSides = 4;
		public static readonly int ShapeIndexOneSide = 5;
		public static readonly int ShapeIndexDiagonals = 6;
        
		/// <summary>
		/// Bit i set means direction i is on; only bits 0 to 7 exist, so IsOn reads indexes 8 to 31
		/// as off.
		/// </summary>
		public byte _data;

		/// <summary>
		/// Entry n holds the number of set bits in n, built once by the static constructor.
		/// </summary>
		private static byte[] connectionCounts;
		static ConnectionDirections()
		{
			connectionCounts = new byte[256];
			for (int i = 0; i < connectionCounts.Length; i++)
			{
				connectionCounts[i] = (byte) CountBits(i);
			}
		}

	    /// <summary>
	    /// Example: _data 11 (binary 1011) looks up connectionCounts[11], which is 3.
	    /// </summary>
	    public byte ConnectionsCount => connectionCounts[_data];

	    public bool IsOn(int index) { return (_data & (1 << index)) != 0; }
        
        public ConnectionDirections Add(int index)
        {
            // For index 8 to 31 the shifted bit lies outside the byte, and the cast drops it,
            // leaving _data unchanged.
            _data |= (byte) (1 << index);
            return this;
        }
        
        public ConnectionDirections Remove(int index)
        {
            // Clearing through the inverted mask keeps every other bit; removing a bit that is
            // already off changes nothing.
            _data = (byte) (_data & ~(1 << index));
            return this;
        }
        
        public ConnectionDirections Add(ConnectionDirections other)
        {
            _data |= other._data;
            return this;
        }
        
        public ConnectionDirections Remove(ConnectionDirections other)
        {
            // Clears every bit that is on in other, whatever this value held.
            _data = (byte) (_data & ~other._data);
            return this;
        }

        public static bool operator==(ConnectionDirections me, ConnectionDirections other)
        {
            return me.Equals(other);
        }
 
        public static bool operator!=(ConnectionDirections me, ConnectionDirections other)
        {
            return !me.Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (obj==null) return false;
            if (!(obj is ConnectionDirections))
                return false;
            return Equals((ConnectionDirections) obj);
        }
        
        public bool Equals(ConnectionDirections other)
        {
            return other._data == _data;
        }
        
        public override int GetHashCode()
        {
            // The hash is the byte itself, so values that are Equal always hash the same.
            return _data;
        }
        
        public bool this[int i] => IsOn(i);
        
        /// <summary>
        /// Each pass of n &amp;= n - 1 clears the lowest set bit; for 12 (1100) the passes give 8
        /// and then 0, so the result is 2.
        /// </summary>
        public static int CountBits(int n)
        {
            int result;
            for (result = 0; n != 0; n &= n - 1)
            {
                result++;
            }
            return result;
        }
	}
}
