using System;
using System.Collections.Generic;
using valtenia.ComputationalGeometry;
using valtenia.VectorGeometry;
using Xunit;

namespace valtenia.Tests
{
    public class ProjectionTests
    {
        private static Point P(double x, double y, double z)
        {
            return new Point(x, y, z);
        }

        [Fact]
        public void ComputeCircleGivesTheSmallestCircleHoldingEveryPoint()
        {
            // (0,0)-(2,0) is a diameter: centre (1,0), radius 1, and (1, 0.5) lies inside.
            Circle diameter = new SmallestEnclosingCircle(new PointSet { P(0, 0, 0), P(2, 0, 0), P(1, 0.5, 0) }).ComputeCircle();
            Assert.Equal(P(1, 0, 0), diameter.Center);
            Assert.Equal(1, diameter.Radius, 9);

            // An acute triangle with points inside: its circumcircle, centre (1, 0.75) and radius 1.25.
            PointSet acute = new PointSet { P(1, 0.5, 0), P(0, 0, 0), P(0.5, 0.2, 0), P(2, 0, 0), P(1, 2, 0), P(1.2, 1, 0) };
            // Check: the centre (1,k) is as far from (0,0) as from (1,2) when 1 + k² = (2 - k)²,
            // so k = 0.75 and r = sqrt(1 + 0.5625) = 1.25.
            Circle circumcircle = new SmallestEnclosingCircle(acute).ComputeCircle();
            Assert.Equal(P(1, 0.75, 0), circumcircle.Center);
            Assert.Equal(1.25, circumcircle.Radius, 9);

            // ThrowsAny also accepts subclasses of ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => new SmallestEnclosingCircle(new PointSet { P(0, 0, 0) }).ComputeCircle());
        }

        /// <summary>
        /// The square [0,2]x[0,1] on the plane z = x, split along its diagonal from (0,0) to (2,1).
        /// </summary>
        private static List<Triangle> Surface()
        {
            return new List<Triangle>
            {
                new Triangle(P(0, 0, 0), P(2, 0, 2), P(2, 1, 2)),
                new Triangle(P(0, 0, 0), P(2, 1, 2), P(0, 1, 0))
            };
        }

        private static void AssertPieces(List<Edge> pieces, params Edge[] expected)
        {
            Assert.Equal(expected.Length, pieces.Count);
            // A tight epsilon of 1e-9, so the pieces must match the expected points closely.
            Global.SuspendEpsilon(1e-9, 0);
            foreach (Edge e in expected)
            {
                // A piece may come out in either direction.
                Assert.Contains(pieces, p => (p.StartPoint == e.StartPoint && p.EndPoint == e.EndPoint) || (p.StartPoint == e.EndPoint && p.EndPoint == e.StartPoint));
            }
            Global.ResumeEpsilon();
        }

        [Fact]
        public void ProjectClipsEachEdgeToEachTriangleAndTakesItsHeights()
        {
            EdgeSurfaceProjection projection = new EdgeSurfaceProjection();
            // Across x in [0, 2] the first edge crosses the diagonal at x = 1, giving two pieces.
            // The second edge runs along the projection direction.
            List<Edge> edges = new List<Edge> { new Edge(P(-1, 0.5, 5), P(3, 0.5, 5)), new Edge(P(1, 0.5, 0), P(1, 0.5, 7)) };

            List<Edge> pieces = projection.Project(edges, Surface(), new Vector3d(0, 0, 1));

            AssertPieces(pieces, new Edge(P(0, 0.5, 0), P(1, 0.5, 1)), new Edge(P(1, 0.5, 1), P(2, 0.5, 2)));
            // The edge along the direction gives no piece and is counted as parallel.
            Assert.Equal(1, projection.ParallelEdges);
            Assert.Equal(0, projection.FailedProjections);
            Assert.Equal(P(-1, 0.5, 5), edges[0].StartPoint);
        }

        [Fact]
        public void ADirectionOffTheZAxisGivesTheSamePiecesTurned()
        {
            // Turns the scene so that Z falls on the direction (1, 0, 1).
            CoordinateSystem turned = new CoordinateSystem(new Plane(P(0, 0, 0), new Vector3d(1, 0, 1)));
            CoordinateTransformator toWorld = new CoordinateTransformator(turned, CoordinateSystem.Global());
            List<Triangle> surface = Surface();
            // Surface, edge and expected pieces all undergo the same transformation, so the
            // expected pieces are those of the previous test, turned.
            surface.ForEach(toWorld.Transform);
            Edge edge = new Edge(P(-1, 0.5, 5), P(3, 0.5, 5));
            toWorld.Transform(edge);
            Edge first = new Edge(P(0, 0.5, 0), P(1, 0.5, 1)), second = new Edge(P(1, 0.5, 1), P(2, 0.5, 2));
            toWorld.Transform(first);
            toWorld.Transform(second);

            EdgeSurfaceProjection projection = new EdgeSurfaceProjection();
            // The direction need not be of unit length here.
            List<Edge> pieces = projection.Project(new List<Edge> { edge }, surface, new Vector3d(1, 0, 1));

            AssertPieces(pieces, first, second);
        }

        [Fact]
        public void InTriangle2dArbitraryExactLocatesAPointAgainstATriangleOfEitherOrientation()
        {
            Point a = P(0, 0, 0), b = P(4, 0, 0), c = P(0, 4, 0);

            // z is not used, so a point at z = 9 still lies inside.
            Assert.Equal(1, Predicate.InTriangle2dArbitraryExact(a, b, c, P(1, 1, 9)));
            Assert.Equal(1, Predicate.InTriangle2dArbitraryExact(a, c, b, P(1, 1, 0)));
            Assert.Equal(0, Predicate.InTriangle2dArbitraryExact(a, b, c, P(2, 2, 0)));
            // 1 means inside, 0 means on an edge or vertex such as b, and -1 means outside, for
            // either winding.
            Assert.Equal(0, Predicate.InTriangle2dArbitraryExact(a, c, b, P(4, 0, 0)));
            Assert.Equal(-1, Predicate.InTriangle2dArbitraryExact(a, b, c, P(3, 3, 0)));
            Assert.Equal(-1, Predicate.InTriangle2dArbitraryExact(a, c, b, P(-1, 1, 0)));
            // a, b and (8,0,0) are collinear, so the triangle has no area and the result is NaN.
            Assert.True(double.IsNaN(Predicate.InTriangle2dArbitraryExact(a, b, P(8, 0, 0), P(1, 1, 0))));
        }
    }
}
