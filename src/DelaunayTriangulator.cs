/*
 * Turns sets of grid points into connection graphs and into the tiles along segments. GetDelaunay
 * triangulates the points and returns each triangle edge once, normalized with Sort so a segment
 * compares equal in either direction. GetMST picks a tree out of such a graph, growing from a
 * random node by the shortest edge to a node not yet reached. GetLineGrids rasterizes one segment
 * into a caller-owned set, optionally thickened by repeating it at shifted offsets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
    public class DelaunayTriangulator
    {
        private GridPosition mapSize;
        
        public DelaunayTriangulator(GridPosition mapSize)
        {
            this.mapSize = mapSize;
        }

        public HashSet<GridLine> GetDelaunay(IEnumerable<GridPosition> positions, int sizeX, int sizeY)
        {
            var points = new List<DelaunayVoronoi.Point>(positions.Select(
                pos => new DelaunayVoronoi.Point(pos.x, pos.y)));
            // Two points make no triangle without a helper corner: their one line is the graph.
            if (points.Count == 2)
                return new HashSet<GridLine> { new GridLine(positions.First(), positions.Last()).Sort() };
            
            var delaunay = new DelaunayVoronoi.Delaunay();
            delaunay.GeneratePoints(0, sizeX, sizeY);
            var triangles = delaunay.BowyerWatson(points);

            var UniqueEdges = new HashSet<GridLine>();
            foreach (var t in triangles)
            {
                // Drops any triangle with a vertex outside 1..size-1 on either axis, so none of
                // its edges appear; kept vertices are rounded back to grid tiles before forming
                // edges.
                if(t.Vertices.Any(p => p.X < 1 || p.Y < 1 || p.X > mapSize.x-1 || p.Y > mapSize.y-1))
                    continue;
                for (int i = 0; i < t.Vertices.Length; i++)
                {
                    var v1 = t.Vertices[i];
                    var v2 = t.Vertices[(i + 1) % t.Vertices.Length];
                    var posA = new GridPosition(Mathf.RoundToInt((float)v1.X), Mathf.RoundToInt((float)v1.Y));
                    var posB = new GridPosition(Mathf.RoundToInt((float)v2.X), Mathf.RoundToInt((float)v2.Y));
                    UniqueEdges.Add(new GridLine(posA, posB).Sort());
                }
            }

            return UniqueEdges;
        }

        /// <summary>
        /// Prim's method over squared distances: each round scans the neighbors of every reached
        /// node and adds the shortest edge to an unreached node, keeping the first one found on
        /// ties. Example: from (0,0) with neighbors (3,0) at 9 and (1,2) at 5, (1,2) is reached
        /// first. A disconnected graph leaves no edge to add; this is logged and ends the loop with
        /// only the start node's component.
        /// </summary>
        public HashSet<GridLine> GetMST(HashSet<GridLine> graph)
        {
            var result = new HashSet<GridLine>();
            
            var allPositions = new HashSet<GridPosition>();
            var lines = new Dictionary<GridPosition, HashSet<GridPosition>>();
            foreach (var line in graph)
            {
                allPositions.Add(line.a);
                allPositions.Add(line.b);
                
                lines.GetOrAddNew(line.a).Add(line.b);
                lines.GetOrAddNew(line.b).Add(line.a);
            }

            var foundGraph = new Dictionary<GridPosition, HashSet<GridPosition>>();
            var startPos = allPositions.GetRandomElement<GridPosition>();
            foundGraph.GetOrAddNew(startPos);
            allPositions.Remove(startPos);
            
            while (allPositions.Count > 0)
            {
                var closest = float.MaxValue;
                GridLine closestLine = null;
                foreach (var nodeA in foundGraph.Keys)
                {
                    foreach (var nodeB in lines.GetOrAddNew(nodeA))
                    {
                        if(foundGraph.ContainsKey(nodeB))
                            continue;
                        var dist = MapUtils.GetDistanceSquared(nodeA, nodeB);
                        if (dist >= closest)
                            continue;
                        closestLine = new GridLine(nodeA, nodeB);
                        closest = dist;
                    }
                }
                
                if (closestLine == null)
                {
                    Utils.LogException("Couldn't find an edge to add. This shouldn't happen");
                    break;
                }

                // closestLine.a is always a reached node, so its entry exists; each tree edge is
                // stored once, from the reached node to the new node.
                foundGraph[closestLine.a].Add(closestLine.b);
                foundGraph.GetOrAddNew(closestLine.b);

                allPositions.Remove(closestLine.b);
            }
            
            foreach (var node in foundGraph)
            {
                foreach (var destination in node.Value)
                {
                    result.Add(new GridLine(node.Key,destination).Sort());
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// Offsets run from -width/2 to (width-1)/2 with integer division: width 1 gives offset 0
        /// only, width 2 gives -1..0 (four lines), and width 3 gives -1..1 (nine lines). A shifted
        /// copy with either end outside the map is skipped.
        /// </summary>
        public void GetLineGrids(GridPosition src, GridPosition dst, HashSet<GridPosition> result, int width)
        {
            var startDim = -width / 2;
            var endDim = (width - 1) / 2;
            for (int xi = startDim; xi <= endDim; xi++)
            {
                for (int yi = startDim; yi <= endDim; yi++)
                {
                    var srcAdjusted = new GridPosition(src.x + xi, src.y + yi);
                    var dstAdjusted = new GridPosition(dst.x + xi, dst.y + yi);
                    if (!MapUtils.IsInBounds(srcAdjusted, mapSize) || !MapUtils.IsInBounds(dstAdjusted, mapSize))
                        continue;
                    GetLineGrids(new GridPosition(src.x + xi, src.y + yi), new GridPosition(dst.x + xi, dst.y + yi), result);
                }
            }
        }

        public void GetLineGrids(GridPosition src, GridPosition dst, HashSet<GridPosition> result)
        {
            // Walks the longer axis so no column of a steep line is skipped. Steep lines are
            // swapped into x/y and swapped back when tiles are added, and the endpoints are
            // ordered so x rises.
            var transpose = Mathf.Abs(dst.x - src.x) < Mathf.Abs(dst.y - src.y);
            if (transpose)
            {
                src = new GridPosition(src.y, src.x);
                dst = new GridPosition(dst.y, dst.x);
            }

            if (src.x > dst.x)
            {
                var tmp = src;
                src = dst;
                dst = tmp;
            }
            
            float dy = dst.y - src.y;
            float dx = dst.x - src.x;
            float delta = dy / dx;

            // Samples at half steps between columns and adds the tiles on both sides at the
            // rounded y. Example: (0,0) to (4,2) has slope 0.5; xf = 0.5 gives y 0.25 and tiles
            // (0,0) and (1,0), and xf = 3.5 gives y 1.75 and tiles (3,2) and (4,2), so both ends
            // are included. Equal endpoints run no step and add nothing.
            for (var xf = src.x + 0.5f; xf < dst.x; xf++)
            {
                var yf = (xf - src.x) * delta + src.y;
                if (transpose)
                {
                    result.Add(new GridPosition(Mathf.RoundToInt(yf), Mathf.FloorToInt(xf)));
                    result.Add(new GridPosition(Mathf.RoundToInt(yf), Mathf.CeilToInt(xf)));
                }
                else
                {
                    result.Add(new GridPosition(Mathf.FloorToInt(xf), Mathf.RoundToInt(yf)));
                    result.Add(new GridPosition(Mathf.CeilToInt(xf), Mathf.RoundToInt(yf)));
                }
            }
        }
    }
}
