using System;
using System.Collections.Generic;
using valtenia.ComputationalGeometry;
using valtenia.VectorGeometry;
using Xunit;

namespace valtenia.Tests
{
    public class PolylineTests
    {
        private static Edge E(double x1, double y1, double x2, double y2)
        {
            return new Edge(new Point(x1, y1, 0), new Point(x2, y2, 0));
        }

        /// <summary>
        /// The closed path through the given XY points, in their order.
        /// </summary>
        private static Polyline Closed(params double[] xy)
        {
            Polyline polyline = new Polyline();
            for (int i = 0; i < xy.Length; i += 2)
            {
                // Wraps to the first point so the last edge closes the path; with three points, i
                // = 4 gives next = 0.
                int next = (i + 2) % xy.Length;
                polyline.Add(E(xy[i], xy[i + 1], xy[next], xy[next + 1]));
            }
            return polyline;
        }

        private static void AssertChained(Polyline polyline)
        {
            for (int i = 0; i + 1 < polyline.Count; i++)
            {
                Assert.Equal(polyline[i].EndPoint, polyline[i + 1].StartPoint);
            }
        }

        [Fact]
        public void UnorderedSegmentsChainIntoOrientedPolylines()
        {
            // The edges are unordered and some run backwards. At 6 decimals (0, 2.0000001) rounds
            // to (0, 2) and meets the edge at (0, 2).
            List<Edge> square = new List<Edge> { E(2, 2, 2, 0), E(0, 0, 2, 0), E(0, 2, 2, 2), E(0, 0, 0, 2.0000001) };
            int zeroLength = 0;

            List<Polyline> polylines = Polyline.ConstructFromUnorderedSegments(square, 6, ref zeroLength, true);

            Polyline only = Assert.Single(polylines);
            Assert.Equal(4, only.Count);
            Assert.True(only.IsClosed());
            AssertChained(only);
            Assert.Equal(0, zeroLength);

            // This gives the chains (0,0)-(1,0)-(1,1) and (5,5)-(6,5)-(7,6). The segment
            // (6,5)-(6,5) has no length and is only counted.
            List<Edge> twoChains = new List<Edge> { E(1, 0, 0, 0), E(5, 5, 6, 5), E(1, 0, 1, 1), E(6, 5, 6, 5), E(7, 6, 6, 5) };
            polylines = Polyline.ConstructFromUnorderedSegments(twoChains, 6, ref zeroLength, true);

            Assert.Equal(2, polylines.Count);
            Assert.Equal(1, zeroLength);
            Assert.All(polylines, p => { Assert.Equal(2, p.Count); Assert.False(p.IsClosed()); AssertChained(p); });
        }

        [Fact]
        public void ContainsCountsRayCrossingsAndLeavesTheBoundaryOut()
        {
            // A vertex at (5,1) lies on the +X ray from (1,1), so that ray is retried in another direction.
            Polyline pentagon = Closed(0, 0, 4, 0, 5, 1, 4, 2, 0, 2);

            Assert.True(pentagon.Contains(new Point(1, 1, 0)));
            Assert.False(pentagon.Contains(new Point(-1, 1, 0)));
            // (2,0) lies on an edge and (4,2) is a vertex; boundary points count as outside.
            Assert.False(pentagon.Contains(new Point(2, 0, 0)));
            Assert.False(pentagon.Contains(new Point(4, 2, 0)));
            Assert.True(pentagon.Contains(Closed(1, 0.5, 3, 0.5, 3, 1.5)));
            // This triangle reaches x = 6, beyond the pentagon.
            Assert.False(pentagon.Contains(Closed(1, 0.5, 6, 0.5, 3, 1.5)));

            Polyline open = Closed(0, 0, 4, 0, 4, 2);
            // Removing the closing edge leaves an open path, for which Contains throws.
            open.RemoveAt(2);
            Assert.Throws<Exception>(() => open.Contains(new Point(1, 1, 0)));
        }

        [Fact]
        public void SimplifyDropsTheVerticesNearTheChordInPathOrder()
        {
            Polyline path = new Polyline();
            // The points before (3,0) lie within 0.01 of the chord (0,0)-(3,0). On the chord from
            // (3,0) to (3.01,4), y = 2 gives x = 3.005, so (3,2) is about 0.005 off. Both are
            // inside the tolerance of 0.05.
            double[] xy = { 0, 0, 1, 0.01, 2, -0.01, 3, 0, 3, 2, 3.01, 4 };
            for (int i = 0; i + 2 < xy.Length; i += 2)
            {
                path.Add(E(xy[i], xy[i + 1], xy[i + 2], xy[i + 3]));
            }

            Polyline simple = path.Simplify(0.05);

            Assert.Equal(2, simple.Count);
            Assert.Equal(new Point(0, 0, 0), simple[0].StartPoint);
            Assert.Equal(new Point(3, 0, 0), simple[0].EndPoint);
            Assert.Equal(new Point(3.01, 4, 0), simple[1].EndPoint);
        }

        [Fact]
        public void IntersectsExactClassifiesHowTwoSegmentsMeet()
        {
            Edge diagonal = E(0, 0, 2, 2);

            Assert.Equal(1, Predicate.IntersectsExact(diagonal, E(0, 2, 2, 0)));
            Assert.Equal(-1, Predicate.IntersectsExact(diagonal, E(3, 0, 3, 5)));
            // On y = 0 the diagonal only reaches (0,0), which lies outside x in [1, 5].
            Assert.Equal(-1, Predicate.IntersectsExact(diagonal, E(1, 0, 5, 0)));
            Assert.Equal(2, Predicate.IntersectsExact(diagonal, E(2, 2, 3, 0)));
            // 0 means an endpoint lies inside the other segment, in either argument order; 2 means
            // a shared endpoint.
            Assert.Equal(0, Predicate.IntersectsExact(diagonal, E(1, 1, 3, 0)));
            Assert.Equal(0, Predicate.IntersectsExact(E(1, 1, 3, 0), diagonal));
            // Collinear segments give NaN whether they overlap or not.
            Assert.True(double.IsNaN(Predicate.IntersectsExact(diagonal, E(1, 1, 5, 5))));
            Assert.True(double.IsNaN(Predicate.IntersectsExact(diagonal, E(3, 3, 5, 5))));
            // Just off the line, where the plain floating-point determinant comes out zero.
            Assert.True(Predicate.Orient2d_exact(new Point(0.500000000000007, 0.5000000000000108, 0), new Point(12, 12, 0), new Point(24, 24, 0)) > 0);
        }
    }
}
