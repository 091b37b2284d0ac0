/*
 * Runs rotating-calipers sweeps over a 2D convex hull to find a minimum-area or minimum-perimeter
 * enclosing rectangle, the longest edge between caliper contact vertices, the largest and smallest
 * caliper heights, and the first rectangle that fits inside a given one. Each public method first
 * calls initializeCalipers, which copies the hull vertices twice into pointSet and records the
 * indices of the extreme X and Y vertices. These fields are shared by all methods and rebuilt on
 * every call. Each sweep then turns its caliper direction vectors by the smallest angle that lays
 * one caliper onto its next hull edge. It advances that caliper's vertex index and evaluates the
 * new position, repeating until the total rotation reaches pi.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using valtenia.ComputationalGeometry;
using valtenia.VectorGeometry;

namespace RotatingCalipers
{
    /// <summary>
    /// The constructor's LicenseManager.Validate call uses the provider named here and throws a
    /// LicenseException when no valid license is granted, so no instance is created without one.
    /// </summary>
    [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
    internal class CaliperSolver
    {
        /// <summary>
        /// Indices, into the hull vertex list, of the first vertex with the smallest or largest X
        /// or Y; initializeCalipers sets them, and ties keep the earliest index because its
        /// comparisons are strict.
        /// </summary>
        int minXIndex;
        int maxXIndex;
        int minYIndex;
        int maxYIndex;

        /// <summary>
        /// Hull vertices with Z set to 0, stored twice in a row, so index + 1 at the last vertex
        /// and indices past it still reach the right vertex; rebuilt at the start of every public
        /// method.
        /// </summary>
        PointSet pointSet;
        ConvexHull2d convexHull;

        /// <summary>
        /// Validates the license before storing the hull; nothing is computed from the hull until a
        /// solver method is called.
        /// </summary>
        internal CaliperSolver(ConvexHull2d cHull)
        {
            LicenseManager.Validate(typeof(CaliperSolver));
            convexHull = cHull;
        }

        internal ConvexHull2d GetHull()
        {
            return convexHull;
        }

        /// <summary>
        /// Replaces the hull; because every solver method starts with initializeCalipers, the next
        /// call sweeps the new hull with no further setup.
        /// </summary>
        internal void SetHull(ConvexHull2d cHull)
        {
            convexHull = cHull;
        }


        /// <summary>
        /// Returns the rectangle of smallest area among the caliper positions visited; a position
        /// is evaluated only after each rotation and index step.
        /// </summary>
        internal BoundingRectangle MinAreaBoundingRectangle()
        {
            initializeCalipers();
            // Four calipers: i starts at the lowest vertex with direction (-1, 0), k at the
            // highest with (1, 0), j at the leftmost with (0, 1) and m at the rightmost with (0,
            // -1).
            int i = minYIndex, k = maxYIndex;
            int j = minXIndex, m = maxXIndex;

            double angle = 0.0;
            double minArea = double.MaxValue;

            BoundingRectangle bRect = new BoundingRectangle();

            Vector3d lineVectorXMinus = new Vector3d(-1.0, 0.0, 0.0);
            Vector3d lineVectorXPlus = new Vector3d(1.0, 0.0, 0.0);
            Vector3d lineVectorYPlus = new Vector3d(0.0, 1.0, 0.0);
            Vector3d lineVectorYMinus = new Vector3d(0.0, -1.0, 0.0);

            // Every pass turns all four calipers by the same angle, so the pairs on i and k and on
            // j and m stay parallel and the two pairs stay perpendicular.
            while (angle < Math.PI)
            {
                // Edge leaving each contact vertex toward its successor; reading index + 1 depends
                // on the doubled pointSet.
                Vector3d edgeVectorXMinus = new Vector3d(pointSet[i + 1].X - pointSet[i].X, pointSet[i + 1].Y - pointSet[i].Y, 0.0);
                Vector3d edgeVectorXPlus = new Vector3d(pointSet[k + 1].X - pointSet[k].X, pointSet[k + 1].Y - pointSet[k].Y, 0.0);
                Vector3d edgeVectorYPlus = new Vector3d(pointSet[j + 1].X - pointSet[j].X, pointSet[j + 1].Y - pointSet[j].Y, 0.0);
                Vector3d edgeVectorYMinus = new Vector3d(pointSet[m + 1].X - pointSet[m].X, pointSet[m + 1].Y - pointSet[m].Y, 0.0);

                double angleX1 = Vector3d.Angle(lineVectorXMinus, edgeVectorXMinus);
                double angleX2 = Vector3d.Angle(lineVectorXPlus, edgeVectorXPlus);
                double angleY1 = Vector3d.Angle(lineVectorYPlus, edgeVectorYPlus);
                double angleY2 = Vector3d.Angle(lineVectorYMinus, edgeVectorYMinus);

                // The smallest of the four angles is the rotation after which the first caliper
                // lies flat on its next hull edge.
                double move = Math.Min(angleX1, Math.Min(angleX2, Math.Min(angleY1, angleY2)));

                // The same move is applied to all four vectors, so their right angles to one
                // another are kept.
                lineVectorXMinus = rotateVector(lineVectorXMinus, move);
                lineVectorXPlus = rotateVector(lineVectorXPlus, move);
                lineVectorYPlus = rotateVector(lineVectorYPlus, move);
                lineVectorYMinus = rotateVector(lineVectorYMinus, move);

                // Only the first caliper whose angle equals move advances; on a tie the others
                // stay put for this pass. Math.Min returns one of its arguments, so the throw is
                // reached only when an angle is NaN, which makes Math.Min return NaN and every
                // equality test false.
                if (angleX1 == move)
                    i++;
                else if (angleX2 == move)
                    k++;
                else if (angleY1 == move)
                    j++;
                else if (angleY2 == move)
                    m++;
                else
                    throw new ArithmeticException("Something went wrong!! Taking too long to find the Smallest Area Bounding Rectangle");

                // angle is the total rotation so far; the rectangle's orientation is stored as its
                // negation, matching the clockwise turn of rotateVector.
                angle = angle + move;

                // Support lines through the current contact points: l1 and l3 are the parallel
                // pair on i and k, l2 and l4 the parallel pair on j and m.
                Line l1 = new Line(pointSet[i], lineVectorXMinus);
                Line l2 = new Line(pointSet[j], lineVectorYPlus);
                Line l3 = new Line(pointSet[k], lineVectorXPlus);
                Line l4 = new Line(pointSet[m], lineVectorYMinus);

                // width is the gap between the lines on j and m, length the gap between those on i
                // and k; for example, width 3 and length 4 give area 12.
                double width = l2.DistanceTo(pointSet[m]);
                double length = l1.DistanceTo(pointSet[k]);
                double area = length * width;

                // Strict comparison keeps the earliest of equal areas.
                if (area < minArea)
                {
                    minArea = area;

                    // l1 meets l2 and l3 meets l4 at opposite corners, so the midpoint of the
                    // diagonal joining them is the rectangle's center.
                    Point p1 = l1.Intersect3d(l2);
                    Point p2 = l3.Intersect3d(l4);
                    Edge edge = new Edge(p1, p2);
                    Point center = edge.MidPoint;                    

                    bRect = new BoundingRectangle(width, length, center, -angle); 
                }
            }
            return bRect;
        }

        /// <summary>
        /// The same four-caliper sweep as MinAreaBoundingRectangle, but it keeps the smallest 2 *
        /// (length + width). For width 3 and length 4 that is 14, so a later 1 by 6 position
        /// (perimeter 14, area 6) does not replace it, because the comparison is strict.
        /// </summary>
        internal BoundingRectangle MinPerimeterBoundingRectangle()
        {
            initializeCalipers();
            int i = minYIndex, k = maxYIndex;
            int j = minXIndex, m = maxXIndex;

            double angle = 0.0;
            double minPerimeter = double.MaxValue;

            BoundingRectangle bRect = new BoundingRectangle();

            Vector3d lineVectorXMinus = new Vector3d(-1.0, 0.0, 0.0);
            Vector3d lineVectorXPlus = new Vector3d(1.0, 0.0, 0.0);
            Vector3d lineVectorYPlus = new Vector3d(0.0, 1.0, 0.0);
            Vector3d lineVectorYMinus = new Vector3d(0.0, -1.0, 0.0);

            while (angle < Math.PI)
            {
                Vector3d edgeVectorXMinus = new Vector3d(pointSet[i + 1].X - pointSet[i].X, pointSet[i + 1].Y - pointSet[i].Y, 0.0);
                Vector3d edgeVectorXPlus = new Vector3d(pointSet[k + 1].X - pointSet[k].X, pointSet[k + 1].Y - pointSet[k].Y, 0.0);
                Vector3d edgeVectorYPlus = new Vector3d(pointSet[j + 1].X - pointSet[j].X, pointSet[j + 1].Y - pointSet[j].Y, 0.0);
                Vector3d edgeVectorYMinus = new Vector3d(pointSet[m + 1].X - pointSet[m].X, pointSet[m + 1].Y - pointSet[m].Y, 0.0);

                double angleX1 = Vector3d.Angle(lineVectorXMinus, edgeVectorXMinus);
                double angleX2 = Vector3d.Angle(lineVectorXPlus, edgeVectorXPlus);
                double angleY1 = Vector3d.Angle(lineVectorYPlus, edgeVectorYPlus);
                double angleY2 = Vector3d.Angle(lineVectorYMinus, edgeVectorYMinus);

                double move = Math.Min(angleX1, Math.Min(angleX2, Math.Min(angleY1, angleY2)));

                lineVectorXMinus = rotateVector(lineVectorXMinus, move);
                lineVectorXPlus = rotateVector(lineVectorXPlus, move);
                lineVectorYPlus = rotateVector(lineVectorYPlus, move);
                lineVectorYMinus = rotateVector(lineVectorYMinus, move);

                if (angleX1 == move)
                    i++;
                else if (angleX2 == move)
                    k++;
                else if (angleY1 == move)
                    j++;
                else if (angleY2 == move)
                    m++;
                else
                    throw new ArithmeticException("Something went wrong!! Taking too long to find the Smallest Area Bounding Rectangle");

                angle = angle + move;

                Line l1 = new Line(pointSet[i], lineVectorXMinus);
                Line l2 = new Line(pointSet[j], lineVectorYPlus);
                Line l3 = new Line(pointSet[k], lineVectorXPlus);
                Line l4 = new Line(pointSet[m], lineVectorYMinus);

                double width = l2.DistanceTo(pointSet[m]);
                double length = l1.DistanceTo(pointSet[k]);
                double perimeter = 2 * (length + width);

                if (perimeter < minPerimeter)
                {
                    minPerimeter = perimeter;

                    Point p1 = l1.Intersect3d(l2);
                    Point p2 = l3.Intersect3d(l4);
                    Edge edge = new Edge(p1, p2);
                    Point center = edge.MidPoint;

                    // Built exactly as in MinAreaBoundingRectangle: center from the midpoint of
                    // opposite corners, orientation as the negated total rotation.
                    bRect = new BoundingRectangle(width, length, center, -angle);
                }
            }
            return bRect;
        }

        /// <summary>
        /// Tracks the longest edge among the two calipers' contact vertices and their successors.
        /// It starts from the lowest-to-highest vertex edge, so a result exists even when no
        /// candidate is longer.
        /// </summary>
        internal Edge FindDiameter()
        {
            initializeCalipers();
            // Two calipers on the lowest and highest vertices with opposite directions (-1, 0) and
            // (1, 0); turning both by the same move keeps them parallel.
            int i = minYIndex, j = maxYIndex;
            Edge edge = new Edge(pointSet[i], pointSet[j]);            
            double angle = 0.0;            
            double longestLength = edge.Length;
            Vector3d lineVectorXPlus = new Vector3d(-1.0, 0.0, 0.0);
            Vector3d lineVectorYPlus = new Vector3d(1.0, 0.0, 0.0);

            while (angle < Math.PI)
            {
                Vector3d edgeVectorXPlus = new Vector3d(pointSet[i + 1].X - pointSet[i].X, pointSet[i + 1].Y - pointSet[i].Y, 0.0);
                Vector3d edgeVectorYPlus = new Vector3d(pointSet[j + 1].X - pointSet[j].X, pointSet[j + 1].Y - pointSet[j].Y, 0.0);

                double angleX = Vector3d.Angle(lineVectorXPlus, edgeVectorXPlus);
                double angleY = Vector3d.Angle(lineVectorYPlus, edgeVectorYPlus);
                double move = Math.Min(angleX, angleY);

                lineVectorXPlus = rotateVector(lineVectorXPlus, move);
                lineVectorYPlus = rotateVector(lineVectorYPlus, move);
                                
                // A tie between the two angles advances j.
                if (angleX < angleY)
                    i++;
                else
                    j++;

                angle += move;

                // Candidates pair the current and next vertex of each caliper, four edges in all.
                // After sorting with Edge's own ordering, temp[3] is the last element, and it
                // replaces the best only if its Length is strictly greater.
                List<Edge> temp = new List<Edge>();
                temp.Add(new Edge(pointSet[i], pointSet[j]));
                temp.Add(new Edge(pointSet[i + 1], pointSet[j]));
                temp.Add(new Edge(pointSet[i], pointSet[j + 1]));
                temp.Add(new Edge(pointSet[i + 1], pointSet[j + 1]));
                temp.Sort();

                if (temp[3].Length > longestLength)
                {
                    edge = temp[3];
                    longestLength = edge.Length;
                }
            }

            return edge;
        }

        /// <summary>
        /// Returns the perpendicular from caliper j's contact vertex onto the line through caliper
        /// i's vertex, at the visited position where that distance is largest.
        /// </summary>
        internal Edge FindMaxWidthEdge()
        {
            initializeCalipers();

            Edge answer = new Edge();
            int i = minYIndex, j = maxYIndex;
            double angle = 0.0;
            // double.MinValue ensures the first evaluated position is always recorded.
            double tallestHeight = double.MinValue;

            Vector3d lineVectorXPlus = new Vector3d(-1.0, 0.0, 0.0);
            Vector3d lineVectorYPlus = new Vector3d(1.0, 0.0, 0.0);

            while (angle < Math.PI)
            {
                Vector3d edgeVectorXPlus = new Vector3d(pointSet[i + 1].X - pointSet[i].X, pointSet[i + 1].Y - pointSet[i].Y, 0.0);
                Vector3d edgeVectorYPlus = new Vector3d(pointSet[j + 1].X - pointSet[j].X, pointSet[j + 1].Y - pointSet[j].Y, 0.0);
                
                double angleX = Vector3d.Angle(lineVectorXPlus, edgeVectorXPlus);
                double angleY = Vector3d.Angle(lineVectorYPlus, edgeVectorYPlus);

                double move = Math.Min(angleX, angleY);

                lineVectorXPlus = rotateVector(lineVectorXPlus, move);
                lineVectorYPlus = rotateVector(lineVectorYPlus, move);
              
                if (angleX < angleY)
                    i++;
                else
                    j++;

                angle = angle + move;
                // Height is measured to the line through i in its current direction. The stored
                // best is answer.Length, the length of the perpendicular Edge, and later heights
                // are compared against it.
                Line line = new Line(pointSet[i], lineVectorXPlus);
                double height = line.DistanceTo(pointSet[j]);
                if (height > tallestHeight)
                {                   
                    answer = pointSet[j].PerpendicularOn(line);
                    tallestHeight = answer.Length;
                }
            }
            return answer;
        }

        /// <summary>
        /// Mirrors FindMaxWidthEdge but keeps the smallest height; starting from double.MaxValue
        /// means the first evaluated position is always recorded.
        /// </summary>
        internal Edge FindMinWidthEdge()
        {
            initializeCalipers();

            Edge answer = new Edge();
            int i = minYIndex, j = maxYIndex;
            double angle = 0.0;
            double narrowestHeight = double.MaxValue;

            Vector3d lineVectorXPlus = new Vector3d(-1.0, 0.0, 0.0);
            Vector3d lineVectorYPlus = new Vector3d(1.0, 0.0, 0.0);

            while (angle < Math.PI)
            {
                Vector3d edgeVectorXPlus = new Vector3d(pointSet[i + 1].X - pointSet[i].X, pointSet[i + 1].Y - pointSet[i].Y, 0.0);
                Vector3d edgeVectorYPlus = new Vector3d(pointSet[j + 1].X - pointSet[j].X, pointSet[j + 1].Y - pointSet[j].Y, 0.0);

                double angleX = Vector3d.Angle(lineVectorXPlus, edgeVectorXPlus);
                double angleY = Vector3d.Angle(lineVectorYPlus, edgeVectorYPlus);

                double move = Math.Min(angleX, angleY);

                lineVectorXPlus = rotateVector(lineVectorXPlus, move);
                lineVectorYPlus = rotateVector(lineVectorYPlus, move);

                if (angleX < angleY)
                    i++;
                else
                    j++;

                angle = angle + move;
                Line line = new Line(pointSet[i], lineVectorXPlus);
                double height = line.DistanceTo(pointSet[j]);
                // Strict comparison keeps the first of equal heights.
                if (height < narrowestHeight)
                {
                    answer = pointSet[j].PerpendicularOn(line);
                    narrowestHeight = answer.Length;
                }
            }
            return answer;
        }

        /// <summary>
        /// Runs the four-caliper sweep and returns, built as in MinAreaBoundingRectangle, the first
        /// position whose width is below bRect.Length and whose length is below bRect.Width;
        /// returns null if no visited position passes.
        /// </summary>
        internal BoundingRectangle FindFittingRectangle(BoundingRectangle bRect)
        {
            initializeCalipers();
            int i = minYIndex, k = maxYIndex;
            int j = minXIndex, m = maxXIndex;

            double angle = 0.0;

            BoundingRectangle rect = new BoundingRectangle();

            Vector3d lineVectorXMinus = new Vector3d(-1.0, 0.0, 0.0);
            Vector3d lineVectorXPlus = new Vector3d(1.0, 0.0, 0.0);
            Vector3d lineVectorYPlus = new Vector3d(0.0, 1.0, 0.0);
            Vector3d lineVectorYMinus = new Vector3d(0.0, -1.0, 0.0);

            while (angle < Math.PI)
            {
                Vector3d edgeVectorXMinus = new Vector3d(pointSet[i + 1].X - pointSet[i].X, pointSet[i + 1].Y - pointSet[i].Y, 0.0);
                Vector3d edgeVectorXPlus = new Vector3d(pointSet[k + 1].X - pointSet[k].X, pointSet[k + 1].Y - pointSet[k].Y, 0.0);
                Vector3d edgeVectorYPlus = new Vector3d(pointSet[j + 1].X - pointSet[j].X, pointSet[j + 1].Y - pointSet[j].Y, 0.0);
                Vector3d edgeVectorYMinus = new Vector3d(pointSet[m + 1].X - pointSet[m].X, pointSet[m + 1].Y - pointSet[m].Y, 0.0);

                double angleX1 = Vector3d.Angle(lineVectorXMinus, edgeVectorXMinus);
                double angleX2 = Vector3d.Angle(lineVectorXPlus, edgeVectorXPlus);
                double angleY1 = Vector3d.Angle(lineVectorYPlus, edgeVectorYPlus);
                double angleY2 = Vector3d.Angle(lineVectorYMinus, edgeVectorYMinus);

                double move = Math.Min(angleX1, Math.Min(angleX2, Math.Min(angleY1, angleY2)));

                lineVectorXMinus = rotateVector(lineVectorXMinus, move);
                lineVectorXPlus = rotateVector(lineVectorXPlus, move);
                lineVectorYPlus = rotateVector(lineVectorYPlus, move);
                lineVectorYMinus = rotateVector(lineVectorYMinus, move);

                if (angleX1 == move)
                    i++;
                else if (angleX2 == move)
                    k++;
                else if (angleY1 == move)
                    j++;
                else if (angleY2 == move)
                    m++;
                else
                    throw new ArithmeticException("Something went wrong!! Taking too long to find the Bounding Rectangle of minimum Width");

                angle = angle + move;

                Line l1 = new Line(pointSet[i], lineVectorXMinus);
                Line l2 = new Line(pointSet[j], lineVectorYPlus);
                Line l3 = new Line(pointSet[k], lineVectorXPlus);
                Line l4 = new Line(pointSet[m], lineVectorYMinus);

                // width is compared with bRect.Length and length with bRect.Width; for a bRect
                // with Width 5 and Length 4, a position with width 3 and length 4.5 passes.
                double width = l2.DistanceTo(pointSet[m]);
                double length = l1.DistanceTo(pointSet[k]);

                if (width < bRect.Length && length < bRect.Width)
                {
                    Point p1 = l1.Intersect3d(l2);
                    Point p2 = l3.Intersect3d(l4);
                    Edge edge = new Edge(p1, p2);
                    Point center = edge.MidPoint;
                    return new BoundingRectangle(width, length, center, -angle);
                }
            }
            return null;
        }

        /// <summary>
        /// Fills pointSet with every hull vertex twice, so hull A, B, C gives A, B, C, A, B, C. The
        /// extreme indices are taken from the first copy, so each is below Vertices.Count. This
        /// must run before any sweep reads pointSet or the index fields.
        /// </summary>
        private void initializeCalipers()
        {
            pointSet = new PointSet();
            for (int i = 0; i < convexHull.Vertices.Count; i++)
                pointSet.Add(new Point(convexHull.Vertices[i].X, convexHull.Vertices[i].Y, 0.0));
            for (int i = 0; i < convexHull.Vertices.Count; i++)
                pointSet.Add(new Point(convexHull.Vertices[i].X, convexHull.Vertices[i].Y, 0.0));
                       

            // These starting values let the first vertex set all four extremes.
            double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;

            for (int i = 0; i < convexHull.Vertices.Count; i++)
            {
                if (minY > convexHull.Vertices[i].Y)
                {
                    minY = convexHull.Vertices[i].Y;
                    minYIndex = i;
                }
                if (maxY < convexHull.Vertices[i].Y)
                {
                    maxY = convexHull.Vertices[i].Y;
                    maxYIndex = i;
                }
                if (minX > convexHull.Vertices[i].X)
                {
                    minX = convexHull.Vertices[i].X;
                    minXIndex = i;
                }
                if (maxX < convexHull.Vertices[i].X)
                {
                    maxX = convexHull.Vertices[i].X;
                    maxXIndex = i;
                }
            }
        }

        /// <summary>
        /// Rotates clockwise in a y-up XY plane by angle and sets Z to 0. With angle pi/2, (1, 0)
        /// becomes (0, -1) and (0, 1) becomes (1, 0); with angle 0 the X and Y parts are unchanged.
        /// </summary>
        private Vector3d rotateVector(Vector3d vector, double angle)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);

            double x = cos * vector.X + sin * vector.Y;
            double y = -sin * vector.X + cos * vector.Y;

            return new Vector3d(x, y, 0.0);
        }        
    }
}
