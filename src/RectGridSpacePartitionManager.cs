/*
 * Indexes rectangular objects by the grid tiles they cover so range queries only inspect nearby
 * objects. The map is cut into square quads of quadSize tiles; each quad keeps, per object, the
 * set of its own tiles the object covers, and the manager keeps which quads each object touches.
 * Objects are registered through AddObject, re-registered through ObjectMoved after their
 * rectangle changes, and dropped with RemoveObject; queries read the quads lazily.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    public class RectGridSpacePartitionManager<T> where T: IHasRect
    {
        protected Quad[,] quads;
        protected GridPosition quadCount;
        protected int quadSize;

        protected Dictionary<T, HashSet<Quad>> objToQuad = new Dictionary<T, HashSet<Quad>>();

        public RectGridSpacePartitionManager(GridPosition mapSize, int quadSize, IEnumerable<T> startingObjects = null)
        {
            this.quadSize = quadSize;

            // Rounds up so a partial strip at the edge still gets a quad; e.g. map 100x70 with
            // quadSize 32 gives 4x3 quads.
            quadCount = new GridPosition(
                Mathf.CeilToInt((float)mapSize.x / (float)quadSize),
                Mathf.CeilToInt((float)mapSize.y / (float)quadSize)
            );
            quads = new Quad[quadCount.x, quadCount.y];
            for (int x = 0; x < quadCount.x; x++)
            {
                for (int y = 0; y < quadCount.y; y++)
                {
                    quads[x, y] = new Quad(quadSize, x, y);
                }
            }

            if(startingObjects != null)
            {
                foreach (T obj in startingObjects)
                {
                    AddObject(obj);
                }
            }
        }

        /// <summary>
        /// Returns a lazy sequence: nothing is searched until it is enumerated, and each
        /// enumeration runs the query again against the current contents.
        /// </summary>
        public IEnumerable<T> GetObjectsInRange(WorldPosition source, float range, Func<T, bool> filter = null)
        {
            return new ToEnumerable<T>(() => GetObjectsInRangeEnumerator(source, range, filter));
        }
        
        public IEnumerator<T> GetObjectsInRangeEnumerator(WorldPosition source, float range, Func<T, bool> filter = null)
        {
            GridPosStruct sourcePos = source.ToGridPositionStruct();

            // The search square extends ceil(range) tiles each way plus one more tile at the far
            // end; e.g. source tile (10, 10) with range 2.5 spans tiles 7..14, which with quadSize
            // 8 are quads 0..1.
            GridPosStruct queryStart = new GridPosStruct(
                sourcePos.x - Mathf.CeilToInt(range),
                sourcePos.y - Mathf.CeilToInt(range)
            );
            GridPosStruct queryEnd = new GridPosStruct(
                sourcePos.x + Mathf.CeilToInt(range) + 1,
                sourcePos.y + Mathf.CeilToInt(range) + 1
            );

            GetQuadCoordsFromPos(queryStart.x, queryStart.y, out int minQuadX, out int minQuadY);
            GetQuadCoordsFromPos(queryEnd.x, queryEnd.y, out int maxQuadX, out int maxQuadY);

            // Quad indices are clamped to the grid here and at the start of each loop, so searches
            // near or past the map edge stay in bounds.
            maxQuadX = Mathf.Min(maxQuadX, quadCount.x - 1);
            maxQuadY = Mathf.Min(maxQuadY, quadCount.y - 1);

            float rangeSqr = range * range;

            for (int x = Mathf.Max(minQuadX, 0); x <= maxQuadX; x++)
            {
                for (int y = Mathf.Max(minQuadY, 0); y <= maxQuadY; y++)
                {
                    foreach (T obj in quads[x, y].GetObjects())
                    {
                        // Distance is measured to the nearest point of the object's rectangle, not
                        // its center, so large objects are found when any part is in range.
                        WorldPosition closest = MapUtils.GetClosestWorldPosition(obj.BotLeft, obj.TopRight, source);
                        if (MapUtils.GetDistanceSquared(source, closest) > rangeSqr)
                        {
                            continue;
                        }

                        // The filter runs only for objects that passed the distance check.
                        if (filter == null || filter(obj))
                        {
                            yield return obj;
                        }
                    }
                }
            }

            yield break;
        }

        public void AddObject(T obj)
        {
            // Every tile of the rectangle must lie inside the map, since the quad lookup indexes
            // the array directly. Repeat visits to the same quad rebuild that quad's entry, and
            // the HashSet keeps one entry per quad.
            for (int x = obj.BotLeft.x; x <= obj.TopRight.x; x++)
            {
                for (int y = obj.BotLeft.y; y <= obj.TopRight.y; y++)
                {
                    Quad quad = GetQuadFromPos(x, y);
                    quad.AddObject(obj);

                    objToQuad.GetOrAddNew(obj).Add(quad);
                }
            }
        }

        /// <summary>
        /// Removal uses the recorded quads and tiles rather than the object's current rectangle,
        /// which is why ObjectMoved can remove after the rectangle has already changed.
        /// </summary>
        public void RemoveObject(T obj)
        {
            if (!objToQuad.ContainsKey(obj))
            {
                return;
            } 

            foreach (Quad quad in objToQuad[obj])
            {
                quad.RemoveObject(obj);
            }
            objToQuad.Remove(obj);
        }

        public void ObjectMoved(T obj)
        {
            // An unknown object is logged and then added, so a missed AddObject still ends up
            // indexed.
            if (!objToQuad.ContainsKey(obj))
            {
                Utils.LogException($"Object moved event but object never added {obj}");
                AddObject(obj);
                return;
            }

            RemoveObject(obj);
            AddObject(obj);
        }

        protected void GetQuadCoordsFromPos(int posX, int posY, out int x, out int y)
        {
            x = posX / quadSize;
            y = posY / quadSize;
        }

        protected Quad GetQuadFromPos(GridPosition pos)
        {
            GetQuadCoordsFromPos(pos.x, pos.y, out int x, out int y);
            return quads[x, y];
        }

        protected Quad GetQuadFromPos(int posX, int posY)
        {
            GetQuadCoordsFromPos(posX, posY, out int x, out int y);
            return quads[x, y];
        }

        /// <summary>
        /// One quadSize x quadSize block of the map, storing a set of objects per tile in local
        /// coordinates.
        /// </summary>
        protected class Quad
        {
            GridPosition coords;
            int quadSize;

            GridPosition quadBotLeft;
            GridPosition quadTopRight;

            public HashSet<T>[,] objects;
            public Dictionary<T, HashSet<GridPosition>> objToGrids;

            public Quad(int quadSize, int x, int y)
            {
                this.coords = new GridPosition(x, y);
                this.quadSize = quadSize;

                this.quadBotLeft = new GridPosition(x * quadSize, y * quadSize);
                this.quadTopRight = new GridPosition(quadBotLeft.x + quadSize - 1, quadBotLeft.y + quadSize - 1);

                this.objects = new HashSet<T>[quadSize, quadSize];
                this.objToGrids = new Dictionary<T, HashSet<GridPosition>>();

                for (int x2 = 0; x2 < quadSize; x2++)
                {
                    for (int y2 = 0; y2 < quadSize; y2++)
                    {
                        objects[x2, y2] = new HashSet<T>();
                    }
                }
            }

            public void AddObject(T obj)
            {
                ConvertToQuadPositions(obj.BotLeft.x, obj.BotLeft.y, out int objMinTileX, out int objMinTileY);
                ConvertToQuadPositions(obj.TopRight.x, obj.TopRight.y, out int objMaxTileX, out int objMaxTileY);
                // The object's rectangle may reach beyond this quad, so its local bounds are
                // clamped to 0..quadSize-1 here and in the loop starts; e.g. for the quad at (1,
                // 0) with size 32, map tile (40, 10) is local (8, 10).
                objMaxTileX = Mathf.Min(objMaxTileX, quadSize - 1);
                objMaxTileY = Mathf.Min(objMaxTileY, quadSize - 1);

                objToGrids[obj] = new HashSet<GridPosition>();

                for (int x = Mathf.Max(objMinTileX, 0); x <= objMaxTileX; x++)
                {
                    for (int y = Mathf.Max(objMinTileY, 0); y <= objMaxTileY; y++)
                    {
                        objects[x, y].Add(obj);
                        objToGrids[obj].Add(new GridPosition(x, y));
                    }
                }
            }

            public void RemoveObject(T obj)
            {
                foreach (GridPosition pos in objToGrids[obj])
                {
                    objects[pos.x, pos.y].Remove(obj);
                }
                objToGrids.Remove(obj);
            }

            /// <summary>
            /// Returns the live key collection, so adding, removing or moving objects while a
            /// query's results are being enumerated changes the collection being iterated and makes
            /// that enumeration throw.
            /// </summary>
            public Dictionary<T, HashSet<GridPosition>>.KeyCollection GetObjects()
            {
                return objToGrids.Keys;
            }

            protected void ConvertToQuadPositions(int x, int y, out int xInQuad, out int yInQuad)
            {
                xInQuad = x - quadBotLeft.x;
                yInQuad = y - quadBotLeft.y;
            }

            protected void ConvertFromQuadPositions(int xInQuad, int yInQuad, out int x, out int y)
            {
                x = xInQuad + quadBotLeft.x;
                y = yInQuad + quadBotLeft.y;
            }
        }
    }
}
