/*
 * Tests which side of a facet's plane a point lies on. The constructor expands the plane into an
 * affine function f(p) = _f0 + p.X·_fx + p.Y·_fy + p.Z·_fz once, so each IsVisibleFrom call costs
 * only a few multiplications. The static UseExactArithmetic flag is shared by all instances and
 * sends every test to Predicate.Orient3d_exact instead.
 */
using System;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// Orientation predicate that decides whether a facet is visible from a point.
    /// </summary>
    internal class OrientationPredicate
    {
        internal static bool UseExactArithmetic;

        private double _f0;
        private double _fx;
        private double _fy;
        private double _fz;
        private valtenia.VectorGeometry.Point pa;
        private valtenia.VectorGeometry.Point pb;
        private valtenia.VectorGeometry.Point pc;

        /// <summary>
        /// Standard Constructor.
        /// </summary>
        internal OrientationPredicate(Facet facet)
        {
            pa = facet.Vertex1.Point;
            pb = facet.Vertex2.Point;
            pc = facet.Vertex3.Point;
            double x1 = pa.X;
            double y1 = pa.Y;
            double z1 = pa.Z;
            double x2 = pb.X;
            double y2 = pb.Y;
            double z2 = pb.Z;
            double x3 = pc.X;
            double y3 = pc.Y;
            double z3 = pc.Z;
            // Example: vertices (0,0,0), (1,0,0), (0,1,0) give _f0 = 0, _fx = 0, _fy = 0 and _fz =
            // -1, so f(p) = -p.Z. That is zero on the facet's plane and negative, meaning visible,
            // for points with positive Z.
            _f0 = x1 * (y2 * z3 - z2 * y3) +
                   x2 * (z1 * y3 - y1 * z3) +
                   x3 * (y1 * z2 - z1 * y2);

            _fx = y1 * (z3 - z2) + y2 * (z1 - z3) + y3 * (z2 - z1);

            _fy = x1 * (z2 - z3) + x2 * (z3 - z1) + x3 * (z1 - z2);

            _fz = x1 * (y3 - y2) + x2 * (y1 - y3) + x3 * (y2 - y1);
        }

        internal bool IsVisibleFrom(valtenia.VectorGeometry.Point p)
        {
            if (UseExactArithmetic)
            {
                // The exact path ignores the cached coefficients but keeps the rule that a
                // negative value means visible.
                return Predicate.Orient3d_exact(pa, pb, pc, p) < 0;
            }
            double f_x_y_z = _f0 + (p.X * _fx) + (p.Y * _fy) + (p.Z * _fz);
            return f_x_y_z < 0;
        }
    }
}
