/*
 * Models a ray as a start point plus a direction vector and tests it against an Edge in the
 * xy-plane, reading only X and Y. Intersect returns the crossing point or null. Intersects and
 * IntersectsX return a bool and report endpoint or boundary contact through a ref flag.
 * IntersectsExact turns the ray into a long finite segment for Predicate.IntersectsExact, and
 * RandomRay builds a ray already flattened to z = 0.
 */
using System;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// A Ray is a Line that has a start point and goes to infinity.
    /// </summary>
    internal class Ray
    {
        private valtenia.VectorGeometry.Point _startPoint;
        private valtenia.VectorGeometry.Vector3d _d;

        /// <summary>
        /// Standard Constructor.
        /// </summary>
        internal Ray()
        {
        }

        internal Ray(valtenia.VectorGeometry.Point startPoint, valtenia.VectorGeometry.Vector3d directionVector)
        {
            _startPoint = startPoint;
            _d = directionVector;
        }

        /// <summary>
        /// Sets Z to zero on both the random direction and the start point, so the ray lies in the
        /// xy-plane that the edge tests use.
        /// </summary>
        internal static Ray RandomRay(valtenia.VectorGeometry.Point startPoint)
        {
            valtenia.VectorGeometry.Vector3d v = valtenia.VectorGeometry.Vector3d.RandomVector();
            v.Z = 0;
            v.Normalize();
            return new Ray(new valtenia.VectorGeometry.Point(startPoint.X, startPoint.Y, 0), v);
        }

        /// <summary>
        /// Gets the ray's start <see cref="valtenia.VectorGeometry.Point"/>.
        /// </summary>
        internal valtenia.VectorGeometry.Point StartPoint
        {
            get
            {
                return _startPoint;
            }
            set
            {
                _startPoint = value;
            }
        }

        /// <summary>
        /// Gets the ray's direction <see cref="valtenia.VectorGeometry.Vector3d"/>.
        /// </summary>
        internal valtenia.VectorGeometry.Vector3d DirectionVector
        {
            get
            {
                return _d;
            }
            set
            {
                _d = value;
            }
        }

        /// <summary>
        /// Performs this <see cref="Ray"/>'s <see cref="Edge"/> 
        /// intersection test. If this ray  is intersected by the specified 
        /// <see cref="Edge"/>, the <see cref="Point"/> of the 
        /// intersection is returned; otherwise returns null.
        /// </summary>
        /// <param name="e">The specified <see cref="Edge"/> to
        /// test intersection against this <see cref="Ray"/>.</param>
        internal valtenia.VectorGeometry.Point Intersect(valtenia.VectorGeometry.Edge e)
        {
            // Solves p1 + ua·(p2 - p1) = p3 + ub·(p4 - p3) with p2 = start + 1000·d, so ua counts
            // units of 1000·d. Only ua < 0, a crossing behind the start, is rejected, which leaves
            // the ray unbounded ahead.
            double p1x = _startPoint.X;
            double p1y = _startPoint.Y;
            double p2x = p1x + (1000 * _d.X);
            double p2y = p1y + (1000 * _d.Y);
            double p3x = e.StartPoint.X;
            double p3y = e.StartPoint.Y;
            double p4x = e.EndPoint.X;
            double p4y = e.EndPoint.Y;
            double denom = (p4y - p3y) * (p2x - p1x) - (p4x - p3x) * (p2y - p1y);
            // A zero denominator means the ray and the edge are parallel or collinear.
            // double.Epsilon is the smallest positive double, so only an exactly zero or subnormal
            // denominator is caught here.
            if (Math.Abs(denom) < double.Epsilon)
            {
                return null;
            }
            double numera = (p4x - p3x) * (p1y - p3y) - (p4y - p3y) * (p1x - p3x);
            double ua = numera / denom;
            if (ua < 0)
            {
                return null;
            }
            double numerb = (p2x - p1x) * (p1y - p3y) - (p2y - p1y) * (p1x - p3x);
            double ub = numerb / denom;
            if (ub < 0 || ub > 1)
            {
                return null;
            }
            // Example: start (0,0), d = (1,0), edge (5,-1)-(5,1). Then denom = 2000, numera = 10,
            // ua = 0.005, numerb = 1000 and ub = 0.5, which gives the point (5, 0, 0).
            double ix = p1x + (ua * (p2x - p1x));
            double iy = p1y + (ua * (p2y - p1y));
            return new valtenia.VectorGeometry.Point(ix, iy, 0);
        }

        internal bool Intersects(valtenia.VectorGeometry.Edge e, ref bool isStartOrEndPoint)
        {
            // The flag is set below whenever an edge endpoint is collinear with the ray's line,
            // whether ahead of or behind the start, and it stays set even when the method returns
            // false.
            isStartOrEndPoint = false;
            double p1x = _startPoint.X;
            double p1y = _startPoint.Y;
            // The second point is start + d here rather than Intersect's 1000·d; only the sign of
            // ua matters, so the scale does not change the answer.
            double p2x = p1x + (_d.X);
            double p2y = p1y + (_d.Y);
            double p3x = e.StartPoint.X;
            double p3y = e.StartPoint.Y;
            double p4x = e.EndPoint.X;
            double p4y = e.EndPoint.Y;
            int orient1 = Math.Sign(Predicate.Orient2d_exact(
                new valtenia.VectorGeometry.Point(p1x, p1y, 0),
                new valtenia.VectorGeometry.Point(p2x, p2y, 0),
                new valtenia.VectorGeometry.Point(p3x, p3y, 0)));
            //Point in edge
            if (orient1 == 0)
            {
                isStartOrEndPoint = true;
            }
            int orient2 = Math.Sign(Predicate.Orient2d_exact(
                new valtenia.VectorGeometry.Point(p1x, p1y, 0),
                new valtenia.VectorGeometry.Point(p2x, p2y, 0),
                new valtenia.VectorGeometry.Point(p4x, p4y, 0)));
            //Point in edge
            if (orient2 == 0)
            {
                isStartOrEndPoint = true;
            }
            // Equal signs mean both endpoints lie strictly on one side of the ray's line, or both
            // lie on it; neither case counts as a crossing.
            if (orient1 == orient2)
            {
                return false;
            }
            double denom = (p4y - p3y) * (p2x - p1x) - (p4x - p3x) * (p2y - p1y);
            if (Math.Abs(denom) < double.Epsilon)
            {
                return false;
            }
            double numera = (p4x - p3x) * (p1y - p3y) - (p4y - p3y) * (p1x - p3x);
            double ua = numera / denom;
            if (ua < 0)
            {
                return false;
            }
            return true;
        }

        internal bool IntersectsX(valtenia.VectorGeometry.Edge e, ref bool isStartOrEndPoint)
        {
            // The direction vector is not used. The tested ray runs from the start point toward
            // negative X, with 1e-9 as the tolerance for contact.
            isStartOrEndPoint = false;
            double qx = _startPoint.X;
            double qy = _startPoint.Y;
            double p1x = e.StartPoint.X;
            double p1y = e.StartPoint.Y;
            double p2x = e.EndPoint.X;
            double p2y = e.EndPoint.Y;
           //point on boundary
            if ((Math.Abs(p1y - qy) < 1e-9) || (Math.Abs(p2y - qy) < 1e-9))
            {
               isStartOrEndPoint = true;
            }
            // An edge entirely above or entirely below qy cannot meet the horizontal ray.
            // Endpoints exactly at qy fall through to the later checks.
            if (p1y > qy && p2y > qy)
            {
                return false;
            }
            if (p1y < qy && p2y < qy)
            {
                return false;
            }
            if (p1x > qx && p2x > qx)
            {
                return false;
            }
            if (p1x < qx && p2x < qx)
            {
                return true;
            }
            double dx = p2x - p1x;
            double dy = p2y - p1y;
            // A near-horizontal edge that reaches this point lies along qy and spans the start's
            // X, so it counts both as a crossing and as contact.
            if (Math.Abs(dy) < 1e-9)
            {
                isStartOrEndPoint = true;
                return true;
            }
            // test is qx minus the edge's X at height qy. Example: q = (0,0) and edge
            // (-3,-1)-(1,1) give dx = 4, dy = 2 and test = 0 + 3 - 2·1 = 1 > 0, a crossing at x =
            // -1. The edge (-1,-1)-(1,1) gives test = 0, which is flagged and returned as false.
            double test = qx - p1x - ((dx / dy) * (qy - p1y));
            if (Math.Abs(test) < 1e-9)
            {
                isStartOrEndPoint = true;
            }
            return (test > 0);
        }

        internal double IntersectsExact(valtenia.VectorGeometry.Edge e)
        {
            // max is the distance to the farther edge endpoint, so every point of the edge lies
            // within max of the start. A segment of length 10·max along the normalized direction
            // therefore reaches past any place where the ray could meet the edge.
            double max = Math.Max(_startPoint.DistanceTo(e.StartPoint), StartPoint.DistanceTo(e.EndPoint));
            valtenia.VectorGeometry.Point p = _startPoint + (10 * max * _d.Normalize().ToPoint());
            return Predicate.IntersectsExact(e, new valtenia.VectorGeometry.Edge(_startPoint, p));
        }
    }
}
