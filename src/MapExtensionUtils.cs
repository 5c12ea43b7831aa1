/*
 * Maps a Vector2 to its containing grid cell by flooring each axis.
 */
using UnityEngine;

namespace Infrastructure
{
	public static class MapExtensionUtils
	{
		public static GridPosStruct ToGridPosStruct(this Vector2 v) {
			return new GridPosStruct(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));
		}
	}
}
