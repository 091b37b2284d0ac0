/*
 * Polyline is an ordered list of edges with point- and polyline-containment tests, a builder that
 * chains loose edges into polylines, and vertex simplification. Containment uses ray crossing
 * parity, restarting with a random ray direction when a ray cannot be judged. The builder rounds
 * edges and indexes them by endpoint in a static map that the two walk helpers read. The helpers
 * mark edges OUT as they are used, so each edge ends up in at most one polyline. Simplify rebuilds
 * its result through that builder.
 */
using System;
using System.Collections.Generic;
using RayCrossingCounter = App.Visibility.Ray;

using System.ComponentModel;

using valtenia.VectorGeometry;

namespace valtenia.ComputationalGeometry {
    [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
    public class Polyline : List<Edge> {
        /// <summary>
        /// Construction checks the license first; LicenseManager.Validate throws LicenseException
        /// when no valid license is granted.
        /// </summary>
        public Polyline() : base() {
            LicenseManager.Validate(typeof(Polyline));
        }

        /// <summary>
        /// Closed means the first edge starts where the last edge ends. Polylines with fewer than
        /// three edges are never treated as closed, so a two-edge loop returns false.
        /// </summary>
        public bool IsClosed() {
            if (Count < 3) {
                return false;
            }
            if (this[0].StartPoint == this[this.Count - 1].EndPoint) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns Count + 1 points: every start point plus the final end point. A closed polyline
        /// therefore lists its first point twice. At least one edge is needed because the last edge
        /// is read directly.
        /// </summary>
        public PointSet GetVertices() {
            PointSet vertices = new PointSet();
            for (int i = 0; i < Count; i++) {
                vertices.Add(this[i].StartPoint);
            }
            vertices.Add(this[Count - 1].EndPoint);
            return vertices;
        }
        /// <summary>
        /// Casts a ray from p and applies the even-odd rule: an odd number of crossings means
        /// inside. For example, a point inside a square whose +x ray crosses only the right side
        /// gets 1 crossing and returns true. Points lying on an edge count as outside.
        /// IntersectsExact results other than 0, 1 and 2 add nothing.
        /// </summary>
        public bool Contains(Point p) {
            if (!IsClosed()) {
                throw new Exception(ErrorMessages.StringTable.Get(4540));
            }
            int intersections = 0;
            int badRays = 0;
            RayCrossingCounter ray = new RayCrossingCounter(p, new Vector3d(1, 0, 0));
            for (int i = 0; i < Count; i++) {
                double r = ray.IntersectsExact(this[i]);
                // IntersectsExact result 1 counts a crossing and 2 ends the test with false; 0 either
                // puts p on the edge or forces a new ray.
                if (r == 1) {
                    intersections++;
                }
                else if (r == 2) {
                    return false;
                }
                else if (r == 0) {
                    if (this[i].Contains(p)) {
                        return false;
                    }
                    // Restarting at i = -1 makes the for loop resume at edge 0, and intersections
                    // resets so counts from the abandoned ray are discarded. After more than ten
                    // bad rays the test gives up with an exception.
                    ray.SetDirection(Vector3d.RandomVector());
                    i = -1;
                    intersections = 0;
                    badRays++;
                    if (badRays > 10) {
                        throw new ArithmeticException(ErrorMessages.StringTable.Get(4640));
                    }
                }
            }
            if ((intersections & 1) == 0) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True only if every vertex of polyline is strictly inside this and every vertex of this
        /// is outside polyline. Each vertex runs the same ray test as Contains(Point).
        /// </summary>
        public bool Contains(Polyline polyline) {
            if (!IsClosed()) {
                throw new Exception(ErrorMessages.StringTable.Get(4692));
            }
            if (!polyline.IsClosed()) {
                throw new Exception(ErrorMessages.StringTable.Get(4792));
            }
            PointSet verts = polyline.GetVertices();
            for (int v = 0; v < verts.Count; v++) {
                Point p = verts[v];
                int intersections = 0;
                int badRays = 0;
                RayCrossingCounter ray = new RayCrossingCounter(p, new Vector3d(1, 0, 0));
                for (int i = 0; i < Count; i++) {
                    double r = ray.IntersectsExact(this[i]);
                    if (r == 1) {
                        intersections++;
                    }
                    else if (r == 2) {
                        return false;
                    }
                    else if (r == 0) {
                        if (this[i].Contains(p)) {
                            return false;
                        }
                        ray.SetDirection(Vector3d.RandomVector());
                        i = -1;
                        intersections = 0;
                        badRays++;
                        if (badRays > 10) {
                            throw new ArithmeticException(ErrorMessages.StringTable.Get(4892));
                        }
                    }
                }
                if ((intersections & 1) == 0) {
                    return false;
                }
            }
            // The reverse pass is needed because the first pass alone would accept a polyline that
            // wraps around this one. Here an odd crossing count means the vertex lies inside
            // polyline, which fails the test.
            PointSet verts2 = GetVertices();
            for (int v = 0; v < verts2.Count; v++) {
                Point p = verts2[v];
                int intersections = 0;
                int badRays = 0;
                RayCrossingCounter ray = new RayCrossingCounter(p, new Vector3d(1, 0, 0));
                for (int i = 0; i < polyline.Count; i++) {
                    double r = ray.IntersectsExact(polyline[i]);
                    if (r == 1) {
                        intersections++;
                    }
                    else if (r == 2) {
                        return false;
                    }
                    else if (r == 0) {
                        if (polyline[i].Contains(p)) {
                            return false;
                        }
                        ray.SetDirection(Vector3d.RandomVector());
                        i = -1;
                        intersections = 0;
                        badRays++;
                        if (badRays > 10) {
                            throw new ArithmeticException(ErrorMessages.StringTable.Get(4944));
                        }
                    }
                }
                if ((intersections & 1) != 0) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Endpoint lookup shared with removeOrientedCycleGoingIn and removeOrientedCycleGoingOut.
        /// Each ConstructFromUnorderedSegments call replaces it, so the helpers only work during
        /// such a call.
        /// </summary>
        private static EndpointEdgeMap unorderedEdgesStarts = new EndpointEdgeMap();
        /// <summary>
        /// Given a bunch of unordered segments, this method constructs one or more polylines out of them. 
        /// The polyline may be a closed one.
        /// </summary>
        public static List<Polyline> ConstructFromUnorderedSegments(
            List<Edge> unorderedEdges,
            int relevantDecimals,
            ref int zeroLength,
            bool eliminateZeroLengthSegments) {
            List<Polyline> polylines_rv = new List<Polyline>();
            // Rounding comes first so that endpoints differing only beyond relevantDecimals share
            // one map key and link up.
            unorderedEdgesStarts = new EndpointEdgeMap();
            for (int e = 0; e < unorderedEdges.Count; e++) {
                Edge edge = unorderedEdges[e];
                edge.Round(relevantDecimals);
                unorderedEdgesStarts.AddEdge(edge);
            }
            for (int e = 0; e < unorderedEdges.Count; e++) {
                // Only edges still marked IN start a new polyline. Edges consumed by an earlier
                // walk were set to OUT by the helpers and are skipped.
                if (unorderedEdges[e].Status == Edge.EdgeStatus.IN) {
                    Polyline polyline = new Polyline();
                    List<Edge> edgsIn = removeOrientedCycleGoingIn(unorderedEdges[e]);
                    polyline.AddRange(edgsIn);
                    // The backward walk set this edge to OUT, so it is set back to IN here to let
                    // the forward walk start from it.
                    polyline.Add(unorderedEdges[e]);
                    unorderedEdges[e].Status = Edge.EdgeStatus.IN;
                    List<Edge> edgsOut = removeOrientedCycleGoingOut(unorderedEdges[e]);
                    polyline.AddRange(edgsOut);
                    // For example, relevantDecimals = 3 gives 0.001; edges shorter than that count
                    // as zero length. zeroLength accumulates across all polylines and also across
                    // calls, because it is passed by ref.
                    double truncationAmount = Math.Pow(10, -relevantDecimals);
                    if (polyline.Count == 1 && polyline[0].Length < truncationAmount) {
                        zeroLength += 1;
                        if (eliminateZeroLengthSegments) {
                            continue;
                        }
                    }
                    // Walks backward from the second-to-last edge. A short edge is removed and the
                    // next edge's start is moved to its start, which keeps the chain connected.
                    // The last edge is never removed here; only the single-edge case above handles
                    // it.
                    for (int edge = polyline.Count - 2; edge >= 0; edge--) {
                        if (polyline[edge].Length < truncationAmount) {
                            if (eliminateZeroLengthSegments) {
                                polyline[edge + 1].StartPoint = polyline[edge].StartPoint;
                                polyline.RemoveAt(edge);
                            }
                            zeroLength += 1;
                        }
                    }
                    if (polyline.Count >= 0) {
                        polylines_rv.Add(polyline);
                    }
                }
            }
            return polylines_rv;
        }

        /// <summary>
        /// Simplifies the polyline by dropping the vertices that lie within epsilon of the
        /// segment spanning them.
        /// </summary>
        public Polyline Simplify(double epsilon) {
            // Greedy window: k is the last kept vertex and w grows while every vertex between k
            // and k+w+1 lies within epsilon of the chord. For example, with (0,0), (1,0.01), (2,0)
            // and epsilon 0.1, the middle point fits, w becomes 2 and the result keeps only the
            // two ends.
            List<Point> vertices = GetVertices().ToList();
            if (vertices.Count < 3) {
                // With fewer than three vertices, this same instance is returned rather than a
                // copy.
                return this;
            }
            List<Point> result = new List<Point>();
            result.Add(vertices[0]);
            int k = 0, w = 1;
            while (k < vertices.Count) {
                bool allWithinEpsilon = true;
                while (allWithinEpsilon) {
                    Edge e = new Edge(vertices[k], vertices[k + w + 1]);
                    for (int i = k + 1; i < k + w + 1; i++) {
                        if (vertices[i].DistanceTo(e) > epsilon) {
                            allWithinEpsilon = false;
                            // The first vertex too far from the chord ends the window. The anchor
                            // moves to the last vertex that still fit, and that vertex is kept.
                            k = k + w;
                            w = 1;
                            result.Add(vertices[k]);
                            break;
                        }
                    }
                    if (allWithinEpsilon) {
                        w++;
                    }
                    // Once the window reaches the last vertex, the kept points are joined into
                    // edges. A closing edge is added if the source was closed. The edges are
                    // rebuilt at 15 decimals with zero-length edges removed, and only the first
                    // resulting polyline is returned.
                    if (k + w == vertices.Count - 1) {
                        result.Add(vertices[vertices.Count - 1]);
                        List<Edge> newEdges = new List<Edge>();
                        for (int r = 0; r < result.Count - 1; r++) {
                            newEdges.Add(new Edge(result[r], result[r + 1]));
                        }
                        if (IsClosed()) {
                            newEdges.Add(new Edge(result[result.Count - 1], result[0]));
                        }
                        int i = 0;
                        return Polyline.ConstructFromUnorderedSegments(newEdges, 15, ref i, true)[0];
                    }
                }
            }
            throw new Exception(ErrorMessages.StringTable.Get(5004));
        }
        /// <summary>
        /// Finds a cycle in a polyline or a closed path that may belong to it. Starting in an Edge e, this
        /// method finds the cycle going in.
        /// </summary>
        /// <param name="e">Edge with which we start the cycle</param>
        private static List<Edge> removeOrientedCycleGoingIn(Edge e) {
            List<Edge> edges_rv = new List<Edge>();
            Edge actual = e;
            while (actual.Status == Edge.EdgeStatus.IN) {
                actual.Status = Edge.EdgeStatus.OUT;
                List<Edge> incomingAtStart = unorderedEdgesStarts[actual.StartPoint];
                if (incomingAtStart.Count == 0) { throw new Exception(ErrorMessages.StringTable.Get(5082)); }
                if (incomingAtStart.Count == 1) {
                    edges_rv.Add(actual);
                    break;
                }
                bool pathFound = false;
                for (int i = 0; i < incomingAtStart.Count; i++) {
                    Edge next = incomingAtStart[i];
                    if (next.Status == Edge.EdgeStatus.IN && next != actual) {
                        if (actual.StartPoint == next.StartPoint) {
                            next.SwapPoints();
                        }
                        edges_rv.Add(actual);
                        actual = next;
                        pathFound = true;
                        break;
                    }
                }
                if (!pathFound) {
                    edges_rv.Add(actual);
                    break;
                }
            }
            // Index 0 holds e itself, which the caller adds separately. Reversing puts the edges
            // in path order leading into e.
            if (edges_rv.Count > 0) {
                edges_rv.RemoveAt(0);
            }
            edges_rv.Reverse();
            return edges_rv;
        }
        /// <summary>
        /// Similar as removeOrientedCycleGoingIn, but this time we follow the edges going out at the end point.
        /// </summary>
        private static List<Edge> removeOrientedCycleGoingOut(Edge e) {
            List<Edge> edges_rv = new List<Edge>();
            Edge actual = e;
            while (actual.Status == Edge.EdgeStatus.IN) {
                actual.Status = Edge.EdgeStatus.OUT;
                List<Edge> incomingAtEnd = unorderedEdgesStarts[actual.EndPoint];
                if (incomingAtEnd.Count == 0) { throw new Exception(ErrorMessages.StringTable.Get(5122)); }
                if (incomingAtEnd.Count == 1) {
                    edges_rv.Add(actual);
                    break;
                }
                bool pathFound = false;
                for (int i = 0; i < incomingAtEnd.Count; i++) {
                    Edge next = incomingAtEnd[i];
                    if (next.Status == Edge.EdgeStatus.IN && next != actual) {
                        if (actual.EndPoint == next.EndPoint) {
                            next.SwapPoints();
                        }
                        edges_rv.Add(actual);
                        actual = next;
                        pathFound = true;
                        break;
                    }
                }
                if (!pathFound) {
                    edges_rv.Add(actual);
                    break;
                }
            }
            if (edges_rv.Count > 0) {
                edges_rv.RemoveAt(0);
            }
            return edges_rv;
        }
    }
}
