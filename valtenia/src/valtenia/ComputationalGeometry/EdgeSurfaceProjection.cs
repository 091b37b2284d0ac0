/*
 * Projects 3D edges onto a triangulated surface along a given direction. Each edge is clipped to
 * every triangle it overlaps when seen along that direction, and each clipped piece is lifted onto
 * that triangle's plane. Project moves copies of the edges and triangles into a coordinate system
 * built from the direction and works in its local XY, with Z as height. It sorts the edges by
 * lower X then Y bound so that a binary search can narrow the candidates for each triangle. Each
 * candidate goes to one of three clipping helpers, chosen by where its endpoints lie relative to
 * the triangle. Pieces are deduplicated on a float-rounded copy, moved back to global coordinates
 * and returned, and the counter fields record what the latest call skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using valtenia.VectorGeometry;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// The counters are instance fields that every Project call resets and then fills, so their
    /// values describe only the most recent call on this instance.
    /// </summary>
    [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
    public class EdgeSurfaceProjection
    {
        /// <summary>
        /// Triangles skipped because their normal, in projection coordinates, has an absolute Z
        /// below Global.AbsoluteEpsilon; such triangles have no usable area in local XY.
        /// </summary>
        private int perpendicularTriangles = 0;
        public int PerpendicularTriangles
        {
            get { return perpendicularTriangles; }
        }

        /// <summary>
        /// Edges dropped before the triangle loop because their endpoints lie closer than
        /// Global.AbsoluteEpsilon in projection XY, so the edge runs along the projection
        /// direction.
        /// </summary>
        private int parallelEdges = 0;
        public int ParallelEdges
        {
            get { return parallelEdges; }
        }

        /// <summary>
        /// Counts triangles, not edges: an exception anywhere in a triangle's candidate loop
        /// abandons all its remaining candidates, and the pieces already added for that triangle
        /// stay in the result.
        /// </summary>
        private int failedProjections = 0;
        public int FailedProjections
        {
            get { return failedProjections; }
        }

        /// <summary>
        /// Clipped pieces whose 3D length after lifting is below Global.AbsoluteEpsilon; they are
        /// counted whether or not EliminateZeroLengthEdges drops them.
        /// </summary>
        private int zeroLengthEdges = 0;
        public int ZeroLengthEdges
        {
            get { return zeroLengthEdges; }
        }

        /// <summary>
        /// When true, pieces counted as zero-length are discarded. When false, they are still
        /// deduplicated and can appear in the result.
        /// </summary>
        private bool eliminateZeroLengthEdges = false;
        public bool EliminateZeroLengthEdges
        {
            get { return eliminateZeroLengthEdges; }
            set { eliminateZeroLengthEdges = value; }
        }

        /// <summary>
        /// LicenseManager.Validate throws a LicenseException when the provider grants no license,
        /// so construction fails instead of yielding an instance.
        /// </summary>
        public EdgeSurfaceProjection()
        {
            LicenseManager.Validate(typeof(EdgeSurfaceProjection));
        }

        /// <summary>
        /// Neither input list is changed, because edges and triangles are deep-copied before being
        /// transformed. Results are ordered by triangle, then by the sorted edge order, and empty
        /// inputs give an empty list.
        /// </summary>
        public List<Edge> Project(List<Edge> edges, List<Triangle> surface, Vector3d projectionDirection)
        {
            UniqueEdgeMap existing = new UniqueEdgeMap();
            List<Edge> results = new List<Edge>();
            perpendicularTriangles = 0;
            parallelEdges = 0;
            failedProjections = 0;
            zeroLengthEdges = 0;
            // The system is rebuilt on every call from a plane through the origin and the
            // projection direction.
            CoordinateSystem projectionSystem = new CoordinateSystem(new Plane(new Point(0, 0, 0), projectionDirection));
            // A direction with zero X and Y, including the zero vector, falls back to the global
            // system. So (0,0,1) and (0,0,-1) project identically.
            if (projectionDirection.X == 0 && projectionDirection.Y == 0)
            {
                projectionSystem = CoordinateSystem.Global();
            }
            CoordinateTransformator globalToProjection = new CoordinateTransformator(CoordinateSystem.Global(), projectionSystem);
            // The inverse is used only at the end, to move accepted pieces back to global
            // coordinates.
            CoordinateTransformator projectionToGlobal = globalToProjection.GetInverseTransformation();
            List<BoundedEdge> preparedEdges = new List<BoundedEdge>();
            // Ends up as the widest X extent of any input edge, including edges later dropped as
            // parallel, since it is updated before that skip. With no edges it stays
            // double.MinValue, but then nothing is searched.
            double maximumX = double.MinValue;
            for (int i = 0; i < edges.Count; i++)
            {
                // The BoundedEdge constructor takes its bounds from the untransformed copy, so
                // UpdateBounds must run after the in-place transform.
                BoundedEdge preparedEdge = new BoundedEdge(edges[i].DeepCopy());
                globalToProjection.Transform(preparedEdge.Edge);
                double deltaX = preparedEdge.Edge.StartPoint.X - preparedEdge.Edge.EndPoint.X;
                double deltaY = preparedEdge.Edge.StartPoint.Y - preparedEdge.Edge.EndPoint.Y;
                double euclidianDistance2d = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                if (Math.Abs(deltaX) > maximumX) maximumX = Math.Abs(deltaX);
                // For example, an edge from (0,0,0) to (0,0,5) in projection coordinates has a 2D
                // distance of 0 and is counted here.
                if (euclidianDistance2d < Global.AbsoluteEpsilon)
                {
                    parallelEdges++;
                    continue;
                }
                preparedEdge.UpdateBounds();
                preparedEdges.Add(preparedEdge);
            }
            // The list must be sorted with the same MinX-then-MinY ordering that the binary
            // searches below use, or the bounds they return are meaningless.
            preparedEdges.Sort(new MinXYComparer());
            for (int i = 0; i < surface.Count; i++)
            {
                Triangle triangle = surface[i].DeepCopy();
                globalToProjection.Transform(triangle);
                // Only triangles that pass this test reach the Z computation, whose plane formula
                // needs a non-degenerate XY shadow.
                if (Math.Abs(triangle.NormalVector.Z) < Global.AbsoluteEpsilon)
                {
                    perpendicularTriangles++;
                    continue;
                }
                // Bounding box of the triangle in projection XY, used both for the search keys and
                // for the box rejection tests.
                double env_xmin = triangle.MinimumX;
                double env_xmax = triangle.MaximumX;
                double env_ymin = triangle.MinimumY;
                double env_ymax = triangle.MaximumY;
                // The upper key sits at (env_xmax, env_ymax) in MinX, then MinY order. Edges from
                // upperBound onward start to the right of the triangle's box, or at its right edge
                // above its top, so the loop never visits them.
                BoundedEdge preparedSearchEdgeOne = new BoundedEdge(new Edge(new Point(env_xmax, env_ymax, 0), new Point(env_xmax + 1, env_ymax, 0)));
                int upperBound = preparedEdges.BinarySearch(preparedSearchEdgeOne, new MinXYComparer());
                // When the key is absent, List.BinarySearch returns the bitwise complement of the
                // insertion index, which turns back into an index here.
                if (upperBound < 0) upperBound = ~upperBound;
                // The lower key sits maximumX left of the box. An edge with smaller MinX ends
                // before env_xmin, since MaxX is at most MinX plus maximumX. Example: xmin 10 and
                // widest edge 4 give key 6, and an edge starting at 5 ends at 9 or less.
                BoundedEdge preparedSearchEdgeTwo = new BoundedEdge(new Edge(new Point(env_xmin - maximumX, env_ymax, 0), new Point(env_xmin - maximumX + 1, env_ymax, 0)));
                int lowerBound = preparedEdges.BinarySearch(preparedSearchEdgeTwo, new MinXYComparer());
                if (lowerBound < 0) lowerBound = ~lowerBound;
                // The try encloses the whole candidate loop, so one failure ends the processing of
                // this triangle rather than of a single edge.
                try
                {
                    for (int j = lowerBound; j < upperBound; j++)
                    {
                        BoundedEdge preparedEdge = preparedEdges[j];
                        // The range only limits MinX on the right and indirectly on the left, so
                        // these four tests drop edges whose box misses the triangle's box in X or
                        // Y.
                        if (preparedEdge.MinX > env_xmax) continue;
                        if (preparedEdge.MinY > env_ymax) continue;
                        if (preparedEdge.MaxX < env_xmin) continue;
                        if (preparedEdge.MaxY < env_ymin) continue;
                        Edge edge = preparedEdge.Edge;
                        // Both locations use the exact 2D predicate on local XY, which ignores
                        // height.
                        double startPointLocation = Predicate.InTriangle2dArbitraryExact(triangle.Vertex1, triangle.Vertex2, triangle.Vertex3, edge.StartPoint);
                        double endPointLocation = Predicate.InTriangle2dArbitraryExact(triangle.Vertex1, triangle.Vertex2, triangle.Vertex3, edge.EndPoint);
                        Edge localSegment = new Edge();

                        // If either location is NaN, the edge contributes nothing for this
                        // triangle.
                        if (!double.IsNaN(endPointLocation) && !double.IsNaN(startPointLocation))
                        {
                            if (endPointLocation == 1 && startPointLocation == 1)
                            {
                                //Wow, how great. Startpoint and endpoint are inside the triangle. Just take it as it is.
                                localSegment = edge;
                            }
                            else if (startPointLocation == 1 && endPointLocation == 0)
                            {
                                //Startpoint is inside, endpoint is in the boundary of the triangle. Just take it as it is.
                                localSegment = edge;
                            }
                            else if (startPointLocation == 0 && endPointLocation == 1)
                            {
                                //Startpoint is in the boundary of the triangle, endpoint is inside the triangle. Just take it as it is.
                                localSegment = edge;
                            }
                            else if (startPointLocation == 0 && endPointLocation == 0)
                            {
                                //Both points are located on the boundary of the triangle. Take it as it it is.
                                localSegment = edge;
                            }
                            else if (startPointLocation == -1 && endPointLocation == 1)
                            {
                                //Endpoint is inside, Startpoint is outside. Intersects one side of the triangle.
                                localSegment = CalculateLocalSegmentWithOneIntersectionPoint(edge, triangle, edge.EndPoint);
                            }
                            else if (startPointLocation == 1 && endPointLocation == -1)
                            {
                                //Startpoint is inside, Endpoint is outside. Intersects one side of the triangle.
                                localSegment = CalculateLocalSegmentWithOneIntersectionPoint(edge, triangle, edge.StartPoint);
                            }
                            else if (startPointLocation == 0 && endPointLocation == -1)
                            {
                                //Startpoint is on the boundary, endpoint is outside. Intersects one side of the triangle.
                                localSegment = CalculateLocalSegmentWithOnePointInsideTriangle(edge, triangle, edge.StartPoint);
                            }
                            else if (startPointLocation == -1 && endPointLocation == 0)
                            {
                                //Endpoint is on the boundary of the triangle, Startpoint is outside. Intersects one side of the triangle.
                                localSegment = CalculateLocalSegmentWithOnePointInsideTriangle(edge, triangle, edge.EndPoint);
                            }
                            else if (startPointLocation == -1 && endPointLocation == -1)
                            {
                                //Both points are outside. Either no Intersection or Intersection with two points.
                                localSegment = CalculateLocalSegmentWithNoPointInsideTriangle(edge, triangle);
                            }
                            // The helpers return null when the edge gives no piece to keep for
                            // this triangle.
                            if (localSegment != null)
                            {
                                // The copy is required because localSegment may be the shared
                                // prepared edge, reused for later triangles, or one of the
                                // triangle's own sides, and writing Z into either would change
                                // them.
                                Edge projectedSegment = localSegment.DeepCopy();
                                // Each endpoint takes the height of the triangle's plane at its
                                // local X and Y, which lifts the flat piece onto the surface.
                                projectedSegment.StartPoint.Z = CalculateTriangleLocationZ(triangle, projectedSegment.StartPoint);
                                projectedSegment.EndPoint.Z = CalculateTriangleLocationZ(triangle, projectedSegment.EndPoint);
                                // The length is measured in 3D after lifting, so a piece that is
                                // short in XY but steep is not counted.
                                if (projectedSegment.Length < Global.AbsoluteEpsilon)
                                {
                                    zeroLengthEdges++;
                                    if (eliminateZeroLengthEdges)
                                        continue;
                                }
                                // The key is a separate copy, ordered by SwapSort and rounded to
                                // float per coordinate. Pieces from neighbouring triangles that
                                // round to the same floats therefore share one key, while
                                // projectedSegment keeps full double precision.
                                Edge precisionReductedEdge = projectedSegment.DeepCopy();
                                precisionReductedEdge.SwapSort();
                                precisionReductedEdge.StartPoint.X = (float)precisionReductedEdge.StartPoint.X;
                                precisionReductedEdge.StartPoint.Y = (float)precisionReductedEdge.StartPoint.Y;
                                precisionReductedEdge.StartPoint.Z = (float)precisionReductedEdge.StartPoint.Z;
                                precisionReductedEdge.EndPoint.X = (float)precisionReductedEdge.EndPoint.X;
                                precisionReductedEdge.EndPoint.Y = (float)precisionReductedEdge.EndPoint.Y;
                                precisionReductedEdge.EndPoint.Z = (float)precisionReductedEdge.EndPoint.Z;
                                // Keys are compared in projection coordinates. Only the first
                                // piece with a given key is moved back to global coordinates and
                                // returned.
                                if (!existing.ContainsKey(precisionReductedEdge))
                                {
                                    existing.AddIfAbsent(precisionReductedEdge, null);
                                    projectionToGlobal.Transform(projectedSegment);
                                    results.Add(projectedSegment);
                                }
                            }
                        }

                    }
                }
                catch
                {
                    // Any exception type is swallowed here; the helpers' messages are lost and
                    // only this counter records the failure.
                    failedProjections++;
                }
            }
            return results;
        }

        /// <summary>
        /// Called with the endpoint strictly inside the triangle while the other one is outside.
        /// Sides are tried in order, and the first side rated 1 or 0 by IntersectsExact decides the
        /// piece, which runs from the inside point to where the edge leaves.
        /// </summary>
        private Edge CalculateLocalSegmentWithOneIntersectionPoint(Edge edge, Triangle triangle, Point pointInTriangle)
        {
            List<Edge> triangleEdges = triangle.Edges;
            for (int j = 0; j < 3; j++)
            {
                double location = Predicate.IntersectsExact(edge, triangleEdges[j]);
                if (location == 1)
                {
                    try
                    {
                        Point intersectionPoint = CalculateIntersectionPoint(edge, triangleEdges[j]);
                        // A null point means the line intersections could not be formed, and the
                        // overlap of the two segments is used instead.
                        if (intersectionPoint != null) return new Edge(pointInTriangle, intersectionPoint);

                        else return CalculateIntersectionEdge(edge, triangleEdges[j]);

                    }
                    catch (Exception e)
                    {
                        // Only the inner message is kept, in the text of the new exception.
                        throw new ArithmeticException("valtenia: You should have seen that coming: Code 0x02:" + e.Message);
                    }
                }
                else if (location == 0)
                {
                    // For a rating of 0, the piece ends at whichever endpoint of the side lies on
                    // the edge's line, with the side's start point checked first.
                    if (Predicate.Orient2d_exact(edge.StartPoint, edge.EndPoint, triangleEdges[j].StartPoint) == 0)
                    {
                        return new Edge(pointInTriangle, triangleEdges[j].StartPoint);
                    }
                    else if (Predicate.Orient2d_exact(edge.StartPoint, edge.EndPoint, triangleEdges[j].EndPoint) == 0)
                    {
                        return new Edge(pointInTriangle, triangleEdges[j].EndPoint);
                    }
                    else
                    {
                        throw new ArithmeticException("valtenia: Everything crashed and went wild: Code 0x03: Something is really really really wrong.");
                    }
                }
            }
            // Reached when no side is rated 1 or 0; Project counts the resulting exception as a
            // failed triangle.
            throw new NotImplementedException("valtenia: You just passed the border: Code 0x04: Should never be reached in non-malicious behaviours.");
        }

        /// <summary>
        /// Called with one endpoint on the boundary and the other outside. Each side is rated by
        /// IntersectsExact and tallied by result: -1 as different, 1 as cross, 0 as identical, 2 as
        /// other and NaN as parallel. Any other value throws.
        /// </summary>
        private Edge CalculateLocalSegmentWithOnePointInsideTriangle(Edge edge, Triangle triangle, Point pointOnBoundary)
        {
            List<Edge> triangleEdges = triangle.Edges;
            List<Edge> crossLines = new List<Edge>();
            List<Edge> parallelLines = new List<Edge>();
            int crossCount = 0;
            int parallelCount = 0;
            int differentCount = 0;
            int identicalCount = 0;
            int otherCount = 0;
            for (int i = 0; i < 3; i++)
            {
                double location = Predicate.IntersectsExact(edge, triangleEdges[i]);
                if (location == -1)
                {
                    differentCount++;
                }
                else if (location == 1)
                {
                    crossLines.Add(triangleEdges[i]);
                }
                else if (location == 0)
                {
                    identicalCount++;
                }
                else if (location == 2)
                {
                    otherCount++;
                }
                else if (Double.IsNaN(location))
                {
                    parallelLines.Add(triangleEdges[i]);
                }
                else
                {
                    throw new NotImplementedException("valtenia: I saw this coming (NOT!): Code 0x05: " + location);
                }
                // Refreshed on every pass, so after the loop these equal the list sizes.
                crossCount = crossLines.Count;
                parallelCount = parallelLines.Count;
            }
            bool isConditionFullfilled = false;
            // Only the count combinations below are accepted. Any other throws with the counts in
            // the order different, identical, cross, other, parallel: three "different" sides give
            // "-3 -0 -0 -0 -0 -" followed by the triangle.
            if (differentCount == 1 && identicalCount == 1 && crossCount == 1)
            {
                isConditionFullfilled = true;
            }
            else if (differentCount == 2 && identicalCount == 1)
            {
                isConditionFullfilled = true;
            }
            else if (differentCount == 1 && otherCount == 2)
            {
                isConditionFullfilled = true;
            }
            else if (crossCount == 1 && otherCount == 2)
            {
                isConditionFullfilled = true;
            }
            else if (parallelCount == 1 && differentCount == 1 && otherCount == 1)
            {
                isConditionFullfilled = true;
            }
            else if (parallelCount == 1 && differentCount == 1 && identicalCount == 1)
            {
                isConditionFullfilled = true;
            }
            else if (parallelCount == 1 && identicalCount == 1 && otherCount == 1)
            {
                isConditionFullfilled = true;
            }
            else if (identicalCount == 3)
            {
                isConditionFullfilled = true;
            }
            if (!isConditionFullfilled)
            {
                throw new NotImplementedException("valtenia: Impossible Intersection: Code 0x06: -" + differentCount + 
                    " -" + identicalCount + " -" + crossCount + " -" + otherCount + " -" + parallelCount + " -" + triangle);
            }
            Point start;
            // A single crossing side gives the piece from the boundary point to the crossing, or
            // the overlap with that side if no point can be formed.
            if (crossLines.Count == 1)
            {
                try
                {
                    start = CalculateIntersectionPoint(edge, crossLines[0]);
                    if (start == null)
                    {
                        return CalculateIntersectionEdge(edge, crossLines[0]);
                    }
                    else return new Edge(pointOnBoundary, start);
                }
                catch (Exception e)
                {
                    throw new ArithmeticException("valtenia: Crazy crashed: Code 0x07: " + e.Message);
                }
            }
            else
            {
                // One parallel side with one side rated identical: the piece is the overlap of the
                // edge with the parallel side, which may be null.
                if (parallelLines.Count == 1 && identicalCount == 1)
                {
                    return CalculateIntersectionEdge(edge, parallelLines[0]);
                }
                else
                {
                    // All three sides rated identical: the piece ends at the first vertex, in
                    // Vertices order, that lies on the edge's line.
                    if (identicalCount == 3)
                    {
                        PointSet vertices = triangle.Vertices;
                        for (int i = 0; i < 3; i++)
                        {
                            if (Predicate.Orient2d_exact(edge.StartPoint, edge.EndPoint, vertices[i]) == 0)
                            {
                                return new Edge(pointOnBoundary, vertices[i]);
                            }
                        }
                        throw new ArithmeticException("valtenia: This should absolutely surely never happen. Make sure you did the math again: Code 0x08.");
                    }
                    else
                    {
                        // The remaining accepted combinations yield no piece, and Project skips
                        // the null.
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Called when both endpoints are outside. Sides are tallied exactly as in the boundary
        /// case, and another set of count combinations is accepted; any other throws with the same
        /// message layout.
        /// </summary>
        private Edge CalculateLocalSegmentWithNoPointInsideTriangle(Edge edge, Triangle triangle)
        {
            List<Edge> triangleEdges = triangle.Edges;
            List<Edge> crossLines = new List<Edge>();
            List<Edge> parallelLines = new List<Edge>();
            int crossCount = 0;
            int parallelCount = 0;
            int differentCount = 0;
            int identicalCount = 0;
            int otherCount = 0;
            for (int i = 0; i < 3; i++)
            {
                double location = Predicate.IntersectsExact(edge, triangleEdges[i]);
                if (location == -1)
                {
                    differentCount++;
                }
                else if (location == 1)
                {
                    crossLines.Add(triangleEdges[i]);
                }
                else if (location == 0)
                {
                    identicalCount++;
                }
                else if (location == 2)
                {
                    otherCount++;
                }
                else if (Double.IsNaN(location))
                {
                    parallelLines.Add(triangleEdges[i]);
                }
                else
                {
                    throw new NotImplementedException("valtenia: I saw this coming (NOT!): Code 0x09: " + location);
                }
                crossCount = crossLines.Count;
                parallelCount = parallelLines.Count;
            }
            bool isConditionFullfilled = false;
            if (differentCount == 1 && crossCount == 2)
            {
                isConditionFullfilled = true;
            }
            else if (crossCount == 1 && identicalCount == 2)
            {
                isConditionFullfilled = true;
            }
            else if (differentCount == 1 && identicalCount == 2)
            {
                isConditionFullfilled = true;
            }
            else if (parallelCount == 1 && differentCount == 2)
            {
                isConditionFullfilled = true;
            }
            else if (parallelCount == 1 && identicalCount == 2)
            {
                isConditionFullfilled = true;
            }
            else if (differentCount == 3)
            {
                isConditionFullfilled = true;
            }
            if (!isConditionFullfilled)
            {
                throw new NotImplementedException("valtenia: Impossible Intersection: Code 0x0A: -" + differentCount +
                    " -" + identicalCount + " -" + crossCount + " -" + otherCount + " -" + parallelCount + " -" + triangle);
            }
            Point start, end;
            // Two crossing sides give the segment between the two crossings. If either crossing
            // cannot be formed, the overlap with that side is returned instead.
            if (crossLines.Count == 2)
            {
                try
                {
                    start = CalculateIntersectionPoint(edge, crossLines[0]);
                    if (start == null)
                    {
                        return CalculateIntersectionEdge(edge, crossLines[0]);
                    }
                    end = CalculateIntersectionPoint(edge, crossLines[1]);
                    if (end == null)
                    {
                        return CalculateIntersectionEdge(edge, crossLines[1]);
                    }
                    else return new Edge(start, end);
                }
                catch (Exception e)
                {
                    throw new ArithmeticException("valtenia: Crazy crashed: Code 0x0B: " + e.Message);
                }
            }
            else
            {
                // This returns the triangle's own side object, not a copy. Project deep-copies
                // before setting Z, so the triangle stays unchanged.
                if (parallelLines.Count == 1 && identicalCount == 2)
                {
                    return parallelLines[0];
                }
                else
                {
                    // One crossing with two sides rated identical: the piece runs from the
                    // crossing to the first vertex, in Vertices order, on the edge's line.
                    if (crossLines.Count == 1)
                    {
                        try
                        {
                            start = CalculateIntersectionPoint(edge, crossLines[0]);
                            if (start == null)
                            {
                                return CalculateIntersectionEdge(edge, crossLines[0]);
                            }
                        }
                        catch
                        {
                            // This bare catch drops the original message, unlike the handler for
                            // the two-crossing case.
                            throw new ArithmeticException("valtenia: Crazy crashed: Code 0x0C.");
                        }
                        PointSet vertices = triangle.Vertices;
                        for (int i = 0; i < 3; i++)
                        {
                            if (Predicate.Orient2d_exact(edge.StartPoint, edge.EndPoint, vertices[i]) == 0)
                            {
                                return new Edge(start, vertices[i]);
                            }
                        }
                        throw new ArithmeticException("valtenia: This should absolutely surely never happen. Make sure you did the math again: Code 0x0D.");
                    }
                    else
                    {
                        // Three "different" sides, or one parallel side with two "different" ones,
                        // yield no piece.
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Forms all four pairings of each line with the other line, in both directions. Averaging
        /// them makes the result the same whichever way each edge is oriented, because reversing an
        /// edge only swaps which pairing is which. If any pairing gives null, the whole result is
        /// null.
        /// </summary>
        private Point CalculateIntersectionPoint(Edge a, Edge b)
        {
            Line lineAStart = a.ToLine();
            Line lineBStart = b.ToLine();
            Line lineAEnd = lineAStart.Invert();
            Line lineBEnd = lineBStart.Invert();
            Point intersectionALtoBL = lineAStart.IntersectXY(lineBStart);
            Point intersectionALtoBR = lineAStart.IntersectXY(lineBEnd);
            Point intersectionARtoBL = lineAEnd.IntersectXY(lineBStart);
            Point intersectionARtoBR = lineAEnd.IntersectXY(lineBEnd);
            if (intersectionALtoBL == null ||
                intersectionALtoBR == null ||
                intersectionARtoBL == null ||
                intersectionARtoBR == null)
            {
                return null;
            }
            else return 0.25 * (intersectionALtoBL + intersectionALtoBR + intersectionARtoBL + intersectionARtoBR);
        }

        /// <summary>
        /// Collects at most two overlap points: first b's endpoints lying in a's stripe, then a's
        /// endpoints in b's stripe, and it stops as soon as two are found. Example: a from (0,0) to
        /// (2,0) and b from (1,0) to (3,0) give (1,0), then (2,0).
        /// </summary>
        private Edge CalculateIntersectionEdge(Edge a, Edge b)
        {
            List<Point> points = new List<Point>();
            double aStartLocation = CalculateLocationIn(a, b.StartPoint);
            // A NaN location fails the >= 0 test, so a point measured against a zero-length edge
            // is never added.
            if (aStartLocation >= 0) points.Add(b.StartPoint);
            double aEndLocation = CalculateLocationIn(a, b.EndPoint);
            if (aEndLocation >= 0) points.Add(b.EndPoint);
            if (points.Count == 2) return new Edge(points[0], points[1]);

            double bStartLocation = CalculateLocationIn(b, a.StartPoint);
            if (bStartLocation >= 0) points.Add(a.StartPoint);
            if (points.Count == 2) return new Edge(points[0], points[1]);

            double bEndLocation = CalculateLocationIn(b, a.EndPoint);
            if (bEndLocation >= 0) points.Add(a.EndPoint);
            if (points.Count == 2) return new Edge(points[0], points[1]);

            // No overlap points give null. Exactly one point, which is a mere touch, is rejected
            // by throwing.
            if (points.Count == 0) return null;
            throw new ArithmeticException("valtenia: Locations do not match: Code 0x0E");
        }

        /// <summary>
        /// Tests only whether p lies between the two lines through the edge's endpoints that are
        /// perpendicular to it. Whether p is on the edge's own line is left to the caller. Returns
        /// 1 strictly between, 0 on one end line, -1 beyond either end, and NaN for a degenerate
        /// edge.
        /// </summary>
        private double CalculateLocationIn(Edge lineAsStripe, Point p)
        {
            Point a = lineAsStripe.StartPoint;
            Point b = lineAsStripe.EndPoint;
            double deltaX = b.X - a.X;
            double deltaY = b.Y - a.Y;
            // s and e lie on the perpendiculars through a and b, on opposite sides. For a=(0,0),
            // b=(1,0), s is (0,-1) and e is (1,1): with the usual counter-clockwise-positive
            // signs, p=(0.5,0) gives 1 and 1, while p=(2,0) gives 1 and -1.
            Point s = new Point(a.X + deltaY, a.Y - deltaX, 0);
            Point e = new Point(b.X - deltaY, b.Y + deltaX, 0);
            double loc0 = Math.Sign(Predicate.Orient2d_exact(a, s, p));
            double loc1 = Math.Sign(Predicate.Orient2d_exact(b, e, p));
            if (loc0 == -1 && loc1 == 1)
            {
                return -1;
            }
            else if (loc0 == 1 && loc1 == -1)
            {
                return -1;
            }
            else if (loc0 == 1 && loc1 == 1)
            {
                return 1;
            }
            else if (loc0 == 0 && loc1 == 1)
            {
                return 0;
            }
            else if (loc0 == 1 && loc1 == 0)
            {
                return 0;
            }
            else if (loc0 == 0 && loc1 == 0)
            {
                // Both signs are 0 only when start and end coincide, because the two
                // perpendiculars are distinct parallel lines otherwise.
                return double.NaN;
            }
            // Any other sign pair, such as -1 and -1, is rejected by throwing.
            throw new ArithmeticException("valtenia: Calcualtion of line, line location did not work: Code 0x0F");
        }

        /// <summary>
        /// Returns the height of the triangle's plane at p's X and Y. Cramer's rule gives the
        /// plane's X and Y slopes from the two sides at vertex 1. Example: vertices (0,0,0),
        /// (1,0,2) and (0,1,3) give a denominator of 1 and slopes of 2 and 3, so p=(0.5,0.5) gets
        /// 1+1.5=2.5.
        /// </summary>
        private double CalculateTriangleLocationZ(Triangle triangle, Point p)
        {
            Point a = triangle.Vertex1;
            Point b = triangle.Vertex2;
            Point c = triangle.Vertex3;
            double deltaXb = b.X - a.X;
            double deltaYb = b.Y - a.Y;
            double deltaZb = b.Z - a.Z;
            double deltaXc = c.X - a.X;
            double deltaYc = c.Y - a.Y;
            double deltaZc = c.Z - a.Z;
            double deltaXp = p.X - a.X;
            double deltaYp = p.Y - a.Y;
            double denominator = deltaXb * deltaYc - deltaYb * deltaXc;
            // The denominator is twice the signed area of the triangle's XY shadow. The threshold
            // is the smallest positive double, so only a practically zero area returns NaN.
            if (Math.Abs(denominator) < double.Epsilon) return double.NaN;
            double lambdaOne = deltaXp * (deltaZb * deltaYc - deltaYb * deltaZc) / denominator;
            double lambdaTwo = deltaYp * (deltaXb * deltaZc - deltaZb * deltaXc) / denominator;
            return (lambdaOne + lambdaTwo + a.Z);
        }

        /// <summary>
        /// Keys are compared by the default comparer for Edge, so that ordering decides which
        /// rounded edges count as equal. Project stores null as every value.
        /// </summary>
        [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
        private class UniqueEdgeMap : SortedDictionary<Edge, BoundedEdge>
        {
            /// <summary>
            /// Counts the AddIfAbsent calls whose key was already present.
            /// </summary>
            private int duplicateCount;

            internal void AddIfAbsent(Edge edge, BoundedEdge boundedEdge)
            {
                if (ContainsKey(edge))
                {
                    duplicateCount++;
                    return;
                }
                Add(edge, boundedEdge);
            }
        }

        /// <summary>
        /// Orders by MinX, breaking ties by MinY: (2,5) comes before (2,7), which comes before
        /// (3,0). Project builds a new instance for the sort and for each search, and each
        /// construction runs license validation.
        /// </summary>
        [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
        private class MinXYComparer : IComparer<BoundedEdge>
        {
            public MinXYComparer()
            {
                LicenseManager.Validate(typeof(MinXYComparer));
            }

            int IComparer<BoundedEdge>.Compare(BoundedEdge firstItem, BoundedEdge secondItem)
            {
                if (firstItem.MinX == secondItem.MinX)
                {
                    return (firstItem.MinY.CompareTo(secondItem.MinY));
                }
                else return firstItem.MinX.CompareTo(secondItem.MinX);
            }
        }

        /// <summary>
        /// The same ordering on the upper bounds: MaxX first, then MaxY.
        /// </summary>
        [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
        private class MaxXYComparer : IComparer<BoundedEdge>
        {
            public MaxXYComparer()
            {
                LicenseManager.Validate(typeof(MaxXYComparer));
            }

            int IComparer<BoundedEdge>.Compare(BoundedEdge firstItem, BoundedEdge secondItem)
            {
                if (firstItem.MaxX == secondItem.MaxX)
                {
                    return (firstItem.MaxY.CompareTo(secondItem.MaxY));
                }
                else return firstItem.MaxX.CompareTo(secondItem.MaxX);
            }
        }

        /// <summary>
        /// Pairs an edge reference, not a copy, with its cached XY bounds. The bounds do not follow
        /// later changes to the edge until UpdateBounds is called, and search keys rely on the
        /// constructor's values directly.
        /// </summary>
        [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
        private class BoundedEdge
        {
            internal Edge Edge;
            internal double MinX, MaxX, MinY, MaxY;
            internal BoundedEdge(Edge edge)
            {
                LicenseManager.Validate(typeof(BoundedEdge));
                MinX = double.NaN;
                MaxX = double.NaN;
                MinY = double.NaN;
                MaxY = double.NaN;
                Edge = edge;
                MinX = Math.Min(Edge.StartPoint.X, Edge.EndPoint.X);
                MaxX = Math.Max(Edge.StartPoint.X, Edge.EndPoint.X);
                MinY = Math.Min(Edge.StartPoint.Y, Edge.EndPoint.Y);
                MaxY = Math.Max(Edge.StartPoint.Y, Edge.EndPoint.Y);
            }

            /// <summary>
            /// Must be called after the wrapped edge is transformed in place, since the sort and
            /// the box tests read these fields.
            /// </summary>
            internal void UpdateBounds()
            {
                MinX = Math.Min(Edge.StartPoint.X, Edge.EndPoint.X);
                MaxX = Math.Max(Edge.StartPoint.X, Edge.EndPoint.X);
                MinY = Math.Min(Edge.StartPoint.Y, Edge.EndPoint.Y);
                MaxY = Math.Max(Edge.StartPoint.Y, Edge.EndPoint.Y);
            }
        }
    }
}
