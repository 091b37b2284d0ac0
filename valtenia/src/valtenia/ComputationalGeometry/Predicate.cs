using System;
using System.Numerics;
using RobustPredicates;
using valtenia.VectorGeometry;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// Robust geometric predicates. Each first evaluates in floating point and trusts the sign when
    /// the result exceeds the error bound of <see cref="PredicateBounds"/>; otherwise it evaluates
    /// exactly, the coordinates turned into integers of one common power-of-two scale.
    /// </summary>
    internal static class Predicate
    {
        static Predicate()
        {
            if (!PredicateBounds.IsInitialized)
                PredicateBounds.ComputeErrorBounds();
        }

        /// <summary>
        /// Positive when a, b and c run counter-clockwise in XY, negative when clockwise, zero when
        /// collinear; twice the signed area of the triangle.
        /// </summary>
        internal static double Orient2d_exact(Point a, Point b, Point c)
        {
            double detLeft = (a.X - c.X) * (b.Y - c.Y);
            double detRight = (a.Y - c.Y) * (b.X - c.X);
            double det = detLeft - detRight;
            double errorBound = PredicateBounds.Orient2dBoundA * (Math.Abs(detLeft) + Math.Abs(detRight));
            if (Math.Abs(det) > errorBound || double.IsNaN(det) || double.IsInfinity(det))
                return det;

            int scale;
            BigInteger[] v = ToCommonScale(new double[] { a.X, a.Y, b.X, b.Y, c.X, c.Y }, out scale);
            BigInteger exact = (v[0] - v[4]) * (v[3] - v[5]) - (v[1] - v[5]) * (v[2] - v[4]);
            return ToDouble(exact, 2 * scale);
        }

        /// <summary>
        /// det[a-d; b-d; c-d]: positive when d lies below the plane through a, b and c, where they
        /// run counter-clockwise seen from above; six times the signed volume of the tetrahedron.
        /// </summary>
        internal static double Orient3d_exact(Point a, Point b, Point c, Point d)
        {
            double adx = a.X - d.X, ady = a.Y - d.Y, adz = a.Z - d.Z;
            double bdx = b.X - d.X, bdy = b.Y - d.Y, bdz = b.Z - d.Z;
            double cdx = c.X - d.X, cdy = c.Y - d.Y, cdz = c.Z - d.Z;
            double bdxcdy = bdx * cdy, cdxbdy = cdx * bdy;
            double cdxady = cdx * ady, adxcdy = adx * cdy;
            double adxbdy = adx * bdy, bdxady = bdx * ady;
            double det = adz * (bdxcdy - cdxbdy) + bdz * (cdxady - adxcdy) + cdz * (adxbdy - bdxady);
            double permanent = (Math.Abs(bdxcdy) + Math.Abs(cdxbdy)) * Math.Abs(adz)
                + (Math.Abs(cdxady) + Math.Abs(adxcdy)) * Math.Abs(bdz)
                + (Math.Abs(adxbdy) + Math.Abs(bdxady)) * Math.Abs(cdz);
            if (Math.Abs(det) > PredicateBounds.Orient3dBoundA * permanent || double.IsNaN(det) || double.IsInfinity(det))
                return det;

            int scale;
            BigInteger[] v = ToCommonScale(new double[] { a.X, a.Y, a.Z, b.X, b.Y, b.Z, c.X, c.Y, c.Z, d.X, d.Y, d.Z }, out scale);
            BigInteger eadx = v[0] - v[9], eady = v[1] - v[10], eadz = v[2] - v[11];
            BigInteger ebdx = v[3] - v[9], ebdy = v[4] - v[10], ebdz = v[5] - v[11];
            BigInteger ecdx = v[6] - v[9], ecdy = v[7] - v[10], ecdz = v[8] - v[11];
            BigInteger exact = eadz * (ebdx * ecdy - ecdx * ebdy) + ebdz * (ecdx * eady - eadx * ecdy) + ecdz * (eadx * ebdy - ebdx * eady);
            return ToDouble(exact, 3 * scale);
        }

        /// <summary>
        /// Locates p against the triangle a, b, c in XY, of either orientation: 1 inside, 0 on its
        /// boundary, -1 outside; NaN when a, b and c are collinear.
        /// </summary>
        internal static double InTriangle2dArbitraryExact(Point a, Point b, Point c, Point p)
        {
            int orientation = Math.Sign(Orient2d_exact(a, b, c));
            if (orientation == 0) return double.NaN;
            int side1 = orientation * Math.Sign(Orient2d_exact(a, b, p));
            int side2 = orientation * Math.Sign(Orient2d_exact(b, c, p));
            int side3 = orientation * Math.Sign(Orient2d_exact(c, a, p));
            if (side1 < 0 || side2 < 0 || side3 < 0) return -1;
            if (side1 == 0 || side2 == 0 || side3 == 0) return 0;
            return 1;
        }

        /// <summary>
        /// Classifies how two segments meet in XY: -1 they do not, 1 they cross properly, 2 they
        /// meet at an endpoint of each, 0 an endpoint of one lies inside the other; NaN when all
        /// four endpoints are collinear, whether the segments overlap or not.
        /// </summary>
        internal static double IntersectsExact(Edge a, Edge b)
        {
            int bStartSide = Math.Sign(Orient2d_exact(a.StartPoint, a.EndPoint, b.StartPoint));
            int bEndSide = Math.Sign(Orient2d_exact(a.StartPoint, a.EndPoint, b.EndPoint));
            int aStartSide = Math.Sign(Orient2d_exact(b.StartPoint, b.EndPoint, a.StartPoint));
            int aEndSide = Math.Sign(Orient2d_exact(b.StartPoint, b.EndPoint, a.EndPoint));
            if (bStartSide == 0 && bEndSide == 0 && aStartSide == 0 && aEndSide == 0) return double.NaN;
            // One segment lies wholly on one side of the other's line.
            if (bStartSide * bEndSide > 0 || aStartSide * aEndSide > 0) return -1;
            if (bStartSide != 0 && bEndSide != 0 && aStartSide != 0 && aEndSide != 0) return 1;
            // An endpoint of each on the other's line: the lines meet in one point, which both are.
            if ((bStartSide == 0 || bEndSide == 0) && (aStartSide == 0 || aEndSide == 0)) return 2;
            return 0;
        }

        /// <summary>
        /// Turns finite doubles into integers scaled by one power of two, 2^scale, so that their
        /// sums and products are exact.
        /// </summary>
        private static BigInteger[] ToCommonScale(double[] values, out int scale)
        {
            long[] mantissas = new long[values.Length];
            int[] exponents = new int[values.Length];
            scale = 0;
            for (int i = 0; i < values.Length; i++)
            {
                // A double is mantissa * 2^(exponent - 1075), the mantissa holding the hidden bit
                // unless the number is subnormal.
                long bits = BitConverter.DoubleToInt64Bits(values[i]);
                int exponent = (int)((bits >> 52) & 0x7FF);
                long mantissa = bits & 0xFFFFFFFFFFFFFL;
                if (exponent == 0) exponent = 1;
                else mantissa |= 1L << 52;
                mantissas[i] = bits < 0 ? -mantissa : mantissa;
                exponents[i] = exponent - 1075;
                if (mantissa != 0) scale = Math.Max(scale, -exponents[i]);
            }
            BigInteger[] result = new BigInteger[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = mantissas[i] == 0 ? BigInteger.Zero : new BigInteger(mantissas[i]) << (exponents[i] + scale);
            }
            return result;
        }

        /// <summary>
        /// The nearest double to value / 2^scale. A value too small for a double keeps its sign.
        /// </summary>
        private static double ToDouble(BigInteger value, int scale)
        {
            if (value.IsZero) return 0;
            // Keep the leading bits only; the byte length bounds the bit length from above.
            int excess = Math.Max(0, value.ToByteArray().Length * 8 - 64);
            double leading = (double)(value >> excess);
            int exponent = excess - scale;
            double result = leading * Math.Pow(2, exponent / 2) * Math.Pow(2, exponent - exponent / 2);
            return result == 0 ? value.Sign * double.Epsilon : result;
        }
    }
}
