/*
 * Spatial index that buckets objects into square quads of quadSize cells, so range and position
 * queries only scan nearby buckets. Each object sits in exactly one quad chosen from its grid
 * position, and objToQuad remembers that quad so removal and moves need no search. Callers must
 * call ObjectMoved after changing an object's position; otherwise the object stays in its old quad
 * and queries will miss it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Infrastructure
{
	public class GridSpacePartitionManager<T> where T : IHasGridPosition, IHasWorldPosition
	{
		protected Dictionary<T, Quad> objToQuad = new Dictionary<T, Quad>();

		protected Quad[,] quads;

		protected GridPosition quadCount;

		protected int quadSize;

		public GridSpacePartitionManager(GridPosition mapSize, int quadSize, IEnumerable<T> startingObjects = null)
		{
			this.quadSize = quadSize;
			// Rounds up so a partial strip at the map edge gets its own quad: a 100-wide map with
			// quadSize 32 gives ceil(3.125) = 4 quads.
			quadCount = new GridPosition(Mathf.CeilToInt((float) mapSize.x / (float) quadSize),
					Mathf.CeilToInt((float) mapSize.y / (float) quadSize));
			quads = new Quad[quadCount.x, quadCount.y];
			for(int x = 0; x < quadCount.x; x++) {
				for(int y = 0; y < quadCount.y; y++) {
					quads[x, y] = new Quad(quadSize, x, y);
				}
			}

			if(startingObjects != null) {
				foreach(T obj in startingObjects) {
					AddObject(obj);
				}
			}
		}

		public HashSet<T> GetAllObjects() {
			var set = new HashSet<T>();
			int upperX = quads.GetUpperBound(0);
			int upperY = quads.GetUpperBound(1);
			for(int x = quads.GetLowerBound(0); x <= upperX; x++) {
				for(int y = quads.GetLowerBound(1); y <= upperY; y++) {
					foreach(T obj in quads[x, y].objects) {
						set.Add(obj);
					}
				}
			}

			return set;
		}

		public IEnumerable<T> GetObjectsInRange(WorldPosition source, float range, Func<T, bool> filter = null) {
			// The lambda builds a new enumerator each time, so the query runs lazily and can be
			// enumerated more than once.
			return new ToEnumerable<T>(() => GetObjectsInRangeEnumerator(source, range, filter));
		}

		/// <summary>
		/// Each hit must lie within range by straight-line distance, measured from source to the
		/// object's WorldPosition. The quad bounds only limit which buckets are scanned.
		/// </summary>
		public IEnumerator<T> GetObjectsInRangeEnumerator(WorldPosition source, float range, Func<T, bool> filter = null) {
			GridPosStruct center = source.ToGridPositionStruct();
			GridPosStruct rangeStart = new GridPosStruct(center.x - Mathf.CeilToInt(range), center.y - Mathf.CeilToInt(range));
			// The extra +1 covers the far edge of the source cell. With center (40,40), range 2.5
			// and quadSize 32, the cells run from (37,37) to (44,44), so only quad (1,1) is
			// scanned.
			GridPosStruct rangeEnd = new GridPosStruct(center.x + Mathf.CeilToInt(range) + 1, center.y + Mathf.CeilToInt(range) + 1);
			GetQuadCoordsFromPos(rangeStart, out int minQuadX, out int minQuadY);

			GetQuadCoordsFromPos(rangeEnd, out int maxQuadX, out int maxQuadY);
			// Quad bounds are clamped to the grid so that ranges reaching past the map edges still
			// index valid quads.
			maxQuadX = Mathf.Min(maxQuadX, quadCount.x - 1);
			maxQuadY = Mathf.Min(maxQuadY, quadCount.y - 1);
			float rangeSqr = range * range;
			for(int x = Mathf.Max(minQuadX, 0); x <= maxQuadX; x++) {
				for(int y = Mathf.Max(minQuadY, 0); y <= maxQuadY; y++) {
					Quad quad = quads[x, y];
					// This iterates the quad's live set, so adding, removing or moving objects
					// while a result is still being enumerated can invalidate the enumeration.
					foreach(T obj in quad.GetObjects()) {
						if(MapUtils.GetDistanceSquared(source, obj.WorldPosition) <= rangeSqr) {
							if((filter == null) || filter(obj)) {
								yield return obj;
							}
						}
					}
				}
			}
		}

		public IEnumerable<T> GetObjectsInPos(GridPosStruct gridPos) {
			// Only the quad containing gridPos is searched, and the position must lie within the
			// map for the array lookup to succeed.
			return GetQuadFromPos(gridPos).GetObjects().Where(x => x.GridPosition == gridPos);
		}

		public IEnumerable<T> GetObjectsInPositions(HashSet<GridPosition> positions) {
			// Positions are grouped by quad first, so each quad is scanned once however many of
			// the requested cells fall in it.
			var quadsUsed = new HashSet<Quad>();
			foreach(GridPosition gridPos in positions) {
				quadsUsed.Add(GetQuadFromPos(gridPos.ToStruct()));
			}

			var objects = new HashSet<T>();
			foreach(Quad quad in quadsUsed) {
				var objectsInQuad = quad.GetObjects().Where(x => positions.Contains(x.GridPosition));
				foreach(T obj in objectsInQuad) {
					objects.Add(obj);
				}
			}

			return objects;
		}

		/// <summary>
		/// Integer division maps a cell to its quad: cell (70,5) with quadSize 32 is in quad (2,0).
		/// </summary>
		protected void GetQuadCoordsFromPos(GridPosStruct pos, out int x, out int y) {
			x = pos.x / quadSize;
			y = pos.y / quadSize;
		}

		protected Quad GetQuadFromPos(GridPosStruct pos) {
			GetQuadCoordsFromPos(pos, out int x, out int y);
			return quads[x, y];
		}

		public void AddObject(T obj) {
			GridPosStruct pos = obj.GridPosition.ToStruct();
			Quad quad = GetQuadFromPos(pos);
			quad.AddObject(obj);
			// Re-adding an object that is already tracked overwrites its mapping but does not
			// remove it from its previous quad.
			objToQuad[obj] = quad;
		}

		public void RemoveObject(T obj) {
			if(!objToQuad.ContainsKey(obj)) {
				return;
			}

			objToQuad[obj].RemoveObject(obj);
			objToQuad.Remove(obj);
		}

		/// <summary>
		/// Moves inside the same quad need no change. An untracked object is logged as an error and
		/// then added at its current position.
		/// </summary>
		public void ObjectMoved(T obj) {
			if(!objToQuad.ContainsKey(obj)) {
				Utils.LogException("Object moved event but object never added " + obj);
				AddObject(obj);
				return;
			}

			GridPosStruct pos = obj.GridPosition.ToStruct();
			Quad oldQuad = objToQuad[obj];
			Quad newQuad = GetQuadFromPos(pos);
			if(oldQuad.coords == newQuad.coords) {
				return;
			}

			oldQuad.RemoveObject(obj);

			newQuad.AddObject(obj);
			objToQuad[obj] = newQuad;
		}

		public void DebugPrint() {
			var builder = new MyStringBuilder();
			for(int x = 0; x < quadCount.x; x++) {
				for(int y = 0; y < quadCount.y; y++) {
					// Only crowded quads with more than five objects are printed.
					if(quads[x, y].objects.Count > 5) {
						var iBuilder = new MyStringBuilder();
						foreach(T i in quads[x, y].objects) {
							var named = i as IHasDebugName;
							if(named != null) {
								iBuilder.AddTextAfterComma(named.DebugName + " | " + i.GridPosition);
							} else {
								iBuilder.AddTextAfterComma(i.GridPosition);
							}
						}

						builder.AddTextNextLine(x + "," + y + ": " + iBuilder.ToString());
					}
				}
			}

			Debug.Log(builder.ToString());
		}

		/// <summary>
		/// One bucket of the partition; coords is its index in the quads array.
		/// </summary>
		protected class Quad
		{
			public HashSet<T> objects;
			public GridPosition coords;

			public Quad(int quadSize, int x, int y) {
				objects = new HashSet<T>();
				coords = new GridPosition(x, y);
			}

			public void AddObject(T obj) {
				objects.Add(obj);
			}

			public void RemoveObject(T obj) {
				objects.Remove(obj);
			}

			public HashSet<T> GetObjects() {
				return objects;
			}
		}
	}
}
