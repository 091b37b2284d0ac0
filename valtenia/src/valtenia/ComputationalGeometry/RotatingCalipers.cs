/*
 * Runs rotating calipers over a 2D convex hull. Initialize copies the hull's vertices twice into
 * points and finds the lowest, highest, leftmost and rightmost vertices. Each public method starts
 * two or four axis-parallel calipers at those vertices and turns them together clockwise until the
 * total turn reaches π. At each step the caliper closest to lying along its next hull edge sets
 * the turn and its slider advances. Distances between the support lines then yield an area,
 * perimeter, diameter, width or first fit.
 */
using System;
using System.Collections.Generic;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// Rotating calipers over a 2d convex hull. They calculate the 
    /// MINIMUM AREA and MINIMUM PERIMETER ENCLOSING RECTANGLE, 
    /// the DIAMETER and the MINIMUM and MAXIMUM WIDTH of the hull, 
    /// and whether the hull fits into a given rectangle.
    /// </summary>
    internal class RotatingCalipers
    {
        /// <summary>
        /// Positions in hull.Vertices of the extreme vertices, which each slider starts from; they
        /// are written by Initialize.
        /// </summary>
        private int minXIndex, maxXIndex, minYIndex, maxYIndex;
        /// <summary>
        /// Holds the hull's vertices listed twice in a row, so slider and slider + 1 can run past
        /// the last vertex without wrapping the index.
        /// </summary>
        private valtenia.VectorGeometry.PointSet points;
        private ConvexHull2d hull;

        internal RotatingCalipers(ConvexHull2d hull)
        {
            this.hull = hull;
        }

        internal ConvexHull2d ConvexHull
        {
            get { return hull; }
            set { hull = value; }
        }

        /// <summary>
        /// Sweeps four calipers and, after each turn, measures the rectangle they bound: dist1 is
        /// the gap between the parallel calipers 3 and 4, and dist2 is the gap between calipers 1
        /// and 2. The smallest product dist1·dist2 is kept.
        /// </summary>
        internal BoundingRectangle MinimumAreaEnclosingRectangle()
        {
            Initialize();
            // Each slider indexes points and advances by one whenever its caliper swings onto the
            // next hull edge.
            int slider1 = minYIndex;
            int slider2 = maxYIndex;
            int slider3 = minXIndex;
            int slider4 = maxXIndex;
            double currentAngle = 0;
            double theta = double.MaxValue;
            BoundingRectangle rectangle = new BoundingRectangle();
            // c1 to c4 start at the min-Y, max-Y, min-X and max-X vertices. c1 and c2 point in
            // opposite directions, as do c3 and c4, so each pair stays parallel under the shared
            // rotation.
            valtenia.VectorGeometry.Vector3d c1 = new valtenia.VectorGeometry.Vector3d(-1, 0, 0);
            valtenia.VectorGeometry.Vector3d c2 = new valtenia.VectorGeometry.Vector3d(1, 0, 0);
            valtenia.VectorGeometry.Vector3d c3 = new valtenia.VectorGeometry.Vector3d(0, 1, 0);
            valtenia.VectorGeometry.Vector3d c4 = new valtenia.VectorGeometry.Vector3d(0, -1, 0); 
            // The body runs at least once, since currentAngle starts at 0. Stopping after half a
            // turn is enough because by then opposite calipers have traded directions.
            while (currentAngle < Math.PI)
            {
                valtenia.VectorGeometry.Vector3d edge1 = new valtenia.VectorGeometry.Vector3d(
                    points[slider1 + 1].X - points[slider1].X,
                    points[slider1 + 1].Y - points[slider1].Y, 0);
                valtenia.VectorGeometry.Vector3d edge2 = new valtenia.VectorGeometry.Vector3d(
                                       points[slider2 + 1].X - points[slider2].X,
                                       points[slider2 + 1].Y - points[slider2].Y, 0);
                valtenia.VectorGeometry.Vector3d edge3 = new valtenia.VectorGeometry.Vector3d(
                                      points[slider3 + 1].X - points[slider3].X,
                                      points[slider3 + 1].Y - points[slider3].Y, 0);
                valtenia.VectorGeometry.Vector3d edge4 = new valtenia.VectorGeometry.Vector3d(
                                      points[slider4 + 1].X - points[slider4].X,
                                      points[slider4 + 1].Y - points[slider4].Y, 0);
                double alpha1 = valtenia.VectorGeometry.Vector3d.Angle(c1, edge1);
                double alpha2 = valtenia.VectorGeometry.Vector3d.Angle(c2, edge2);
                double alpha3 = valtenia.VectorGeometry.Vector3d.Angle(c3, edge3);
                double alpha4 = valtenia.VectorGeometry.Vector3d.Angle(c4, edge4);
                // The smallest angle is how far all calipers can turn together before one of them
                // lies flush along its next hull edge.
                double current = Math.Min(alpha1, Math.Min(alpha2, Math.Min(alpha3, alpha4)));
                c1 = Rotate(c1, current);
                c2 = Rotate(c2, current);
                c3 = Rotate(c3, current);
                c4 = Rotate(c4, current);
                // Only the first caliper whose angle equals the minimum advances, and a tied
                // caliper is left aligned with its edge for the next pass. current is one of the
                // four values, so the else branch is reached only when an angle is NaN, because
                // Math.Min then returns NaN and NaN equals nothing.
                if (alpha1 == current)
                {
                    slider1++;
                }
                else if (alpha2 == current)
                {
                    slider2++;
                }
                else if (alpha3 == current)
                {
                    slider3++;
                }
                else if (alpha4 == current)
                {
                    slider4++;
                }
                else
                {
                    throw new ArithmeticException("Rotating caliper floating point arithmetic error.");
                }
                currentAngle += current;
                valtenia.VectorGeometry.Line line1 = new valtenia.VectorGeometry.Line(points[slider1], c1);
                valtenia.VectorGeometry.Line line2 = new valtenia.VectorGeometry.Line(points[slider2], c2);
                valtenia.VectorGeometry.Line line3 = new valtenia.VectorGeometry.Line(points[slider3], c3);
                valtenia.VectorGeometry.Line line4 = new valtenia.VectorGeometry.Line(points[slider4], c4);
                double dist1 = line3.DistanceTo(points[slider4]);
                double dist2 = line1.DistanceTo(points[slider2]);
                double area = dist2 * dist1;
                // The strict comparison keeps the first of several equal areas.
                if (area < theta)
                {
                    theta = area;
                    // The centre is the midpoint of the diagonal from corner line1∩line3 to corner
                    // line2∩line4. The rotation is passed as -currentAngle, the summed clockwise
                    // turn with its sign flipped.
                    valtenia.VectorGeometry.Point midPoint = new valtenia.VectorGeometry.Edge(
                        line1.Intersect3d(line3),
                        line2.Intersect3d(line4)).MidPoint;
                    rectangle = new BoundingRectangle(dist1, dist2, midPoint, -currentAngle);
                }
            }
            return rectangle;
        }

        /// <summary>
        /// Uses the same sweep as MinimumAreaEnclosingRectangle; only the score changes, to
        /// 2·(dist1 + dist2).
        /// </summary>
        internal BoundingRectangle MinimumPerimeterEnclosingRectangle()
        {
            Initialize();
            int slider1 = minYIndex;
            int slider2 = maxYIndex;
            int slider3 = minXIndex;
            int slider4 = maxXIndex;
            double currentAngle = 0;
            double theta = double.MaxValue;
            BoundingRectangle rectangle = new BoundingRectangle();
            valtenia.VectorGeometry.Vector3d c1 = new valtenia.VectorGeometry.Vector3d(-1, 0, 0);
            valtenia.VectorGeometry.Vector3d c2 = new valtenia.VectorGeometry.Vector3d(1, 0, 0);
            valtenia.VectorGeometry.Vector3d c3 = new valtenia.VectorGeometry.Vector3d(0, 1, 0);
            valtenia.VectorGeometry.Vector3d c4 = new valtenia.VectorGeometry.Vector3d(0, -1, 0);
            while (currentAngle < Math.PI)
            {
                valtenia.VectorGeometry.Vector3d edge1 = new valtenia.VectorGeometry.Vector3d(
                    points[slider1 + 1].X - points[slider1].X,
                    points[slider1 + 1].Y - points[slider1].Y, 0);
                valtenia.VectorGeometry.Vector3d edge2 = new valtenia.VectorGeometry.Vector3d(
                                       points[slider2 + 1].X - points[slider2].X,
                                       points[slider2 + 1].Y - points[slider2].Y, 0);
                valtenia.VectorGeometry.Vector3d edge3 = new valtenia.VectorGeometry.Vector3d(
                                      points[slider3 + 1].X - points[slider3].X,
                                      points[slider3 + 1].Y - points[slider3].Y, 0);
                valtenia.VectorGeometry.Vector3d edge4 = new valtenia.VectorGeometry.Vector3d(
                                      points[slider4 + 1].X - points[slider4].X,
                                      points[slider4 + 1].Y - points[slider4].Y, 0);
                double alpha1 = valtenia.VectorGeometry.Vector3d.Angle(c1, edge1);
                double alpha2 = valtenia.VectorGeometry.Vector3d.Angle(c2, edge2);
                double alpha3 = valtenia.VectorGeometry.Vector3d.Angle(c3, edge3);
                double alpha4 = valtenia.VectorGeometry.Vector3d.Angle(c4, edge4);
                double current = Math.Min(alpha1, Math.Min(alpha2, Math.Min(alpha3, alpha4)));
                c1 = Rotate(c1, current);
                c2 = Rotate(c2, current);
                c3 = Rotate(c3, current);
                c4 = Rotate(c4, current);
                if (alpha1 == current)
                {
                    slider1++;
                }
                else if (alpha2 == current)
                {
                    slider2++;
                }
                else if (alpha3 == current)
                {
                    slider3++;
                }
                else if (alpha4 == current)
                {
                    slider4++;
                }
                else
                {
                    throw new ArithmeticException("Rotating caliper floating point arithmetic error.");
                }
                currentAngle += current;
                valtenia.VectorGeometry.Line line1 = new valtenia.VectorGeometry.Line(points[slider1], c1);
                valtenia.VectorGeometry.Line line2 = new valtenia.VectorGeometry.Line(points[slider2], c2);
                valtenia.VectorGeometry.Line line3 = new valtenia.VectorGeometry.Line(points[slider3], c3);
                valtenia.VectorGeometry.Line line4 = new valtenia.VectorGeometry.Line(points[slider4], c4);
                // Example: for the hull (0,0), (0,2), (4,2), (4,0), the first turn is 0 because
                // edge (0,2)-(4,2) already lies along c2. Line3 is then x = 0 and line1 is y = 0,
                // so dist1 = 4, dist2 = 2 and the perimeter is 12.
                double dist1 = line3.DistanceTo(points[slider4]);
                double dist2 = line1.DistanceTo(points[slider2]);
                double perimeter = 2.0 * (dist2 + dist1);
                if (perimeter < theta)
                {
                    theta = perimeter;
                    valtenia.VectorGeometry.Point midPoint = new valtenia.VectorGeometry.Edge(
                        line1.Intersect3d(line3),
                        line2.Intersect3d(line4)).MidPoint;
                    rectangle = new BoundingRectangle(dist1, dist2, midPoint, -currentAngle);
                }
            }
            return rectangle;
        }

        /// <summary>
        /// Uses only the min-Y and max-Y calipers, an antipodal pair, and starts from the edge
        /// joining those two vertices. After each turn it tries the four pairings of the sliders'
        /// current and next vertices.
        /// </summary>
        internal valtenia.VectorGeometry.Edge Diameter()
        {
            Initialize();
            int slider1 = minYIndex;
            int slider2 = maxYIndex;
            valtenia.VectorGeometry.Edge edge =
                new valtenia.VectorGeometry.Edge(points[slider1], points[slider2]);
            double currentAngle = 0;
            // max starts at the initial edge's length, so that edge is returned if no later
            // candidate is longer.
            double max = edge.Length;
            valtenia.VectorGeometry.Vector3d c1 = new valtenia.VectorGeometry.Vector3d(-1, 0, 0);
            valtenia.VectorGeometry.Vector3d c2 = new valtenia.VectorGeometry.Vector3d(1, 0, 0);
            while (currentAngle < Math.PI)
            {
                valtenia.VectorGeometry.Vector3d edge1 = new valtenia.VectorGeometry.Vector3d(
                    points[slider1 + 1].X - points[slider1].X,
                    points[slider1 + 1].Y - points[slider1].Y, 0);
                valtenia.VectorGeometry.Vector3d edge2 = new valtenia.VectorGeometry.Vector3d(
                    points[slider2 + 1].X - points[slider2].X,
                    points[slider2 + 1].Y - points[slider2].Y, 0);
                double alpha1 = valtenia.VectorGeometry.Vector3d.Angle(c1, edge1);
                double alpha2 = valtenia.VectorGeometry.Vector3d.Angle(c2, edge2);
                double current = Math.Min(alpha1, alpha2);
                c1 = Rotate(c1, current);
                c2 = Rotate(c2, current);
                // A tie between the two angles advances slider2.
                if (alpha1 < alpha2)
                {
                    slider1++;
                }
                else
                {
                    slider2++;
                }
                currentAngle += current;
                List<valtenia.VectorGeometry.Edge> edges =
                    new List<valtenia.VectorGeometry.Edge>();
                edges.Add(new valtenia.VectorGeometry.Edge(points[slider1], points[slider2]));
                edges.Add(new valtenia.VectorGeometry.Edge(points[slider1 + 1], points[slider2]));
                edges.Add(new valtenia.VectorGeometry.Edge(points[slider1], points[slider2 + 1]));
                edges.Add(new valtenia.VectorGeometry.Edge(points[slider1 + 1], points[slider2 + 1]));
                // After Sort, the last of the four candidates is compared by Length against the
                // best so far and replaces it only if it is strictly longer.
                edges.Sort();
                if (edges[3].Length > max)
                {
                    edge = edges[3];
                    max = edge.Length;
                }
            }
            return edge;
        }

        /// <summary>
        /// Uses a two-caliper sweep like Diameter. After each turn it measures the distance from
        /// the slider2 vertex to the line through slider1 along c1, keeps the largest, and returns
        /// it as the segment from PerpendicularOn.
        /// </summary>
        internal valtenia.VectorGeometry.Edge MaximumWidth()
        {
            Initialize();
            valtenia.VectorGeometry.Edge edge = new valtenia.VectorGeometry.Edge();
            int slider1 = minYIndex;
            int slider2 = maxYIndex;
            double currentAngle = 0;
            // double.MinValue is the most negative double, so the first measured distance replaces
            // it.
            double max = double.MinValue;
            valtenia.VectorGeometry.Vector3d c1 = new valtenia.VectorGeometry.Vector3d(-1, 0, 0);
            valtenia.VectorGeometry.Vector3d c2 = new valtenia.VectorGeometry.Vector3d(1, 0, 0);
            while (currentAngle < Math.PI)
            {
                valtenia.VectorGeometry.Vector3d edge1 = new valtenia.VectorGeometry.Vector3d(
                    points[slider1 + 1].X - points[slider1].X,
                    points[slider1 + 1].Y - points[slider1].Y, 0);
                valtenia.VectorGeometry.Vector3d edge2 = new valtenia.VectorGeometry.Vector3d(
                                       points[slider2 + 1].X - points[slider2].X,
                                       points[slider2 + 1].Y - points[slider2].Y, 0);
                double alpha1 = valtenia.VectorGeometry.Vector3d.Angle(c1, edge1);
                double alpha2 = valtenia.VectorGeometry.Vector3d.Angle(c2, edge2);
                double current = Math.Min(alpha1, alpha2);
                c1 = Rotate(c1, current);
                c2 = Rotate(c2, current);
                if (alpha1 < alpha2)
                {
                    slider1++;
                }
                else
                {
                    slider2++;
                }
                currentAngle += current;
                valtenia.VectorGeometry.Line line 
                    = new valtenia.VectorGeometry.Line(points[slider1], c1);
                double dist = line.DistanceTo(points[slider2]);
                if (dist > max)
                {
                    edge = points[slider2].PerpendicularOn(
                        new valtenia.VectorGeometry.Line(points[slider1], c1));
                    max = edge.Length;
                }
            }
            return edge;
        }

        /// <summary>
        /// Mirrors MaximumWidth but keeps the smallest distance, starting from double.MaxValue.
        /// </summary>
        internal valtenia.VectorGeometry.Edge MinimumWidth()
        {
            Initialize();
            valtenia.VectorGeometry.Edge edge = new valtenia.VectorGeometry.Edge();
            int slider1 = minYIndex;
            int slider2 = maxYIndex;
            double currentAngle = 0;
            double min = double.MaxValue;
            valtenia.VectorGeometry.Vector3d c1 = new valtenia.VectorGeometry.Vector3d(-1, 0, 0);
            valtenia.VectorGeometry.Vector3d c2 = new valtenia.VectorGeometry.Vector3d(1, 0, 0);
            while (currentAngle < Math.PI)
            {
                valtenia.VectorGeometry.Vector3d edge1 = new valtenia.VectorGeometry.Vector3d(
                    points[slider1 + 1].X - points[slider1].X,
                    points[slider1 + 1].Y - points[slider1].Y, 0);
                valtenia.VectorGeometry.Vector3d edge2 = new valtenia.VectorGeometry.Vector3d(
                                       points[slider2 + 1].X - points[slider2].X,
                                       points[slider2 + 1].Y - points[slider2].Y, 0);
                double alpha1 = valtenia.VectorGeometry.Vector3d.Angle(c1, edge1);
                double alpha2 = valtenia.VectorGeometry.Vector3d.Angle(c2, edge2);
                double current = Math.Min(alpha1, alpha2);
                c1 = Rotate(c1, current);
                c2 = Rotate(c2, current);
                if (alpha1 < alpha2)
                {
                    slider1++;
                }
                else
                {
                    slider2++;
                }
                currentAngle += current;
                valtenia.VectorGeometry.Line line 
                    = new valtenia.VectorGeometry.Line(points[slider1], c1);
                double dist = line.DistanceTo(points[slider2]);
                if (dist < min)
                {
                    edge = points[slider2].PerpendicularOn(
                        new valtenia.VectorGeometry.Line(points[slider1], c1));
                    min = edge.Length;
                }
            }
            return edge;
        }

        /// <summary>
        /// Uses the same four-caliper sweep as the enclosing-rectangle methods but stops at the
        /// first position where dist1 &lt; container.Length and dist2 &lt; container.Width, both
        /// strictly. It returns null if no position visited fits.
        /// </summary>
        internal BoundingRectangle FitsInto(BoundingRectangle container)
        {
            Initialize();
            int slider1 = minYIndex;
            int slider2 = maxYIndex;
            int slider3 = minXIndex;
            int slider4 = maxXIndex;
            double currentAngle = 0;
            valtenia.VectorGeometry.Vector3d c1 = new valtenia.VectorGeometry.Vector3d(-1, 0, 0);
            valtenia.VectorGeometry.Vector3d c2 = new valtenia.VectorGeometry.Vector3d(1, 0, 0);
            valtenia.VectorGeometry.Vector3d c3 = new valtenia.VectorGeometry.Vector3d(0, 1, 0);
            valtenia.VectorGeometry.Vector3d c4 = new valtenia.VectorGeometry.Vector3d(0, -1, 0);
            while (currentAngle < Math.PI)
            {
                valtenia.VectorGeometry.Vector3d edge1 = new valtenia.VectorGeometry.Vector3d(
                    points[slider1 + 1].X - points[slider1].X,
                    points[slider1 + 1].Y - points[slider1].Y, 0);
                valtenia.VectorGeometry.Vector3d edge2 = new valtenia.VectorGeometry.Vector3d(
                                       points[slider2 + 1].X - points[slider2].X,
                                       points[slider2 + 1].Y - points[slider2].Y, 0);
                valtenia.VectorGeometry.Vector3d edge3 = new valtenia.VectorGeometry.Vector3d(
                                      points[slider3 + 1].X - points[slider3].X,
                                      points[slider3 + 1].Y - points[slider3].Y, 0);
                valtenia.VectorGeometry.Vector3d edge4 = new valtenia.VectorGeometry.Vector3d(
                                      points[slider4 + 1].X - points[slider4].X,
                                      points[slider4 + 1].Y - points[slider4].Y, 0);
                double alpha1 = valtenia.VectorGeometry.Vector3d.Angle(c1, edge1);
                double alpha2 = valtenia.VectorGeometry.Vector3d.Angle(c2, edge2);
                double alpha3 = valtenia.VectorGeometry.Vector3d.Angle(c3, edge3);
                double alpha4 = valtenia.VectorGeometry.Vector3d.Angle(c4, edge4);
                double current = Math.Min(alpha1, Math.Min(alpha2, Math.Min(alpha3, alpha4)));
                c1 = Rotate(c1, current);
                c2 = Rotate(c2, current);
                c3 = Rotate(c3, current);
                c4 = Rotate(c4, current);
                if (alpha1 == current)
                {
                    slider1++;
                }
                else if (alpha2 == current)
                {
                    slider2++;
                }
                else if (alpha3 == current)
                {
                    slider3++;
                }
                else if (alpha4 == current)
                {
                    slider4++;
                }
                else
                {
                    throw new ArithmeticException("Rotating caliper floating point arithmetic error.");
                }
                currentAngle += current;
                valtenia.VectorGeometry.Line line1 = new valtenia.VectorGeometry.Line(points[slider1], c1);
                valtenia.VectorGeometry.Line line2 = new valtenia.VectorGeometry.Line(points[slider2], c2);
                valtenia.VectorGeometry.Line line3 = new valtenia.VectorGeometry.Line(points[slider3], c3);
                valtenia.VectorGeometry.Line line4 = new valtenia.VectorGeometry.Line(points[slider4], c4);
                double dist1 = line3.DistanceTo(points[slider4]);
                double dist2 = line1.DistanceTo(points[slider2]);
                // Only this pairing of sides is tested. A clockwise turn of π/2 carries c1 onto
                // c3's starting direction, so over the π sweep the hull is measured with its sides
                // in both roles.
                if (dist1 < container.Length && dist2 < container.Width)
                {
                    valtenia.VectorGeometry.Point midPoint = new valtenia.VectorGeometry.Edge(
                        line1.Intersect3d(line3),
                        line2.Intersect3d(line4)).MidPoint;
                    // Returning at once makes the result the first fitting orientation met, not
                    // the tightest one.
                    return new BoundingRectangle(dist1, dist2, midPoint, -currentAngle);
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds points and the extreme indices from hull on every call, so assigning ConvexHull
        /// between calls takes effect; Z is set to 0.
        /// </summary>
        private void Initialize()
        {
            points = new valtenia.VectorGeometry.PointSet();
            for (int i = 0; i < hull.Vertices.Count; i++)
            {
                points.Add(new valtenia.VectorGeometry.Point(
                    hull.Vertices[i].X, hull.Vertices[i].Y, 0));
            }
            for (int i = 0; i < hull.Vertices.Count; i++)
            {
                points.Add(new valtenia.VectorGeometry.Point(
                    hull.Vertices[i].X, hull.Vertices[i].Y, 0));
            }
            // The extremes start at opposite ends of the double range so the first vertex sets all
            // four. Strict comparisons keep the earliest index among equal coordinates.
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            for (int i = 0; i < hull.Vertices.Count; i++)
            {
                if (minY > hull.Vertices[i].Y)
                {
                    minY = hull.Vertices[i].Y;
                    minYIndex = i;
                }
                if (maxY < hull.Vertices[i].Y)
                {
                    maxY = hull.Vertices[i].Y;
                    maxYIndex = i;
                }
                if (minX > hull.Vertices[i].X)
                {
                    minX = hull.Vertices[i].X;
                    minXIndex = i;
                }
                if (maxX < hull.Vertices[i].X)
                {
                    maxX = hull.Vertices[i].X;
                    maxXIndex = i;
                }
            }
        }

        /// <summary>
        /// Turns the caliper clockwise by radian. For example, (1, 0) turned by π/2 gives (cos·1,
        /// -sin·1) = (0, -1).
        /// </summary>
        private valtenia.VectorGeometry.Vector3d Rotate(
            valtenia.VectorGeometry.Vector3d caliper, double radian)
        {
            double dx = Math.Cos(radian) * caliper.X + Math.Sin(radian) * caliper.Y;
            double dy = -Math.Sin(radian) * caliper.X + Math.Cos(radian) * caliper.Y;
            return new valtenia.VectorGeometry.Vector3d(dx, dy, 0);
        }
    }
}
