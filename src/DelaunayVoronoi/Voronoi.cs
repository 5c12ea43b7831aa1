using System.Collections.Generic;

namespace DelaunayVoronoi
{
    /// <summary>
    /// Builds region-map edges as the dual of a triangle mesh; each shared triangle edge becomes
    /// one edge.
    /// </summary>
    public class Voronoi
    {
        public IEnumerable<Edge> GenerateEdgesFromDelaunay(IEnumerable<Triangle> triangulation)
        {
            // see http://en.wikipedia.org/wiki/Dual_polygon
            // Create a set of all edges in the (dual) Voronoi diagram based on adjacent triangles (duals of
            // corners) in the Delaunay triangulation.
            var edges = new HashSet<Edge>();
            // Every shared edge is seen from both triangles, so the set relies on Edge equality to
            // drop the reverse duplicate.
            foreach (var current in triangulation)
            {
                foreach (var neighbor in
                    current.TrianglesWithSharedEdge) // Here's the clever part - use the triangle dual's neighbours
                    // rather than those of the original triangulation.
                {
                    var voronoiEdge = new Edge(current.Circumcenter,
                        neighbor.Circumcenter); // our neighbors become edges of the new diagram
                    // the intersection points of triangle edges sharing an edge in the original triangulation
                    // becomes corners of the new diagram.
                    edges.Add(voronoiEdge);
                }
            }

            // Empty input yields an empty set; triangles without neighbours add nothing.
            return edges;
        }
    }
}
