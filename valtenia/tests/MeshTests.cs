using System;
using System.Collections.Generic;
using valtenia.ComputationalGeometry;
using valtenia.VectorGeometry;
using Xunit;

namespace valtenia.Tests
{
    public class MeshTests
    {
        private static Point P(double x, double y, double z)
        {
            return new Point(x, y, z);
        }

        /// <summary>
        /// A grid of unit squares, each split into two triangles wound counter-clockwise seen from
        /// above, with z given per column.
        /// </summary>
        private static List<Triangle> Grid(int columns, int rows, double[] zOfColumn)
        {
            List<Triangle> triangles = new List<Triangle>();
            for (int x = 0; x < columns; x++)
                for (int y = 0; y < rows; y++)
                {
                    // Neighbouring columns read the same z entry, so squares share their edge
                    // vertices; zOfColumn needs columns + 1 entries.
                    Point a = P(x, y, zOfColumn[x]), b = P(x + 1, y, zOfColumn[x + 1]);
                    Point c = P(x + 1, y + 1, zOfColumn[x + 1]), d = P(x, y + 1, zOfColumn[x]);
                    triangles.Add(new Triangle(a, b, c));
                    // These copies are separate objects that equal a and c only by coordinates, so
                    // BuildMesh has to unite them by position.
                    triangles.Add(new Triangle(a.DeepCopy(), c.DeepCopy(), d));
                }
            return triangles;
        }

        private static int IndexOf(Mesh mesh, Point p)
        {
            // Matches by epsilon equality and gives -1 when no vertex lies at p.
            return mesh.MeshVertices.FindIndex(v => v.Position == p);
        }

        [Fact]
        public void BuildMeshUnitesRoundedPointsStoresRepeatsOnceAndLeavesOutDegenerateTriangles()
        {
            // A fresh list is built for each BuildMesh call, so both builds start from the same
            // input.
            Func<List<Triangle>> soup = () => new List<Triangle>
            {
                new Triangle(P(0, 0, 0), P(1, 0, 0), P(0, 1, 0)),
                new Triangle(P(0.0000001, 0, 0), P(1, 0.0000002, 0), P(0, 1, 0), false),
                new Triangle(P(0, 0, 0), P(1, 0, 0), P(1.0000001, 0, 0), false)
            };
            Mesh mesh = new Mesh();
            // At 6 decimals, 0.0000001 and 0.0000002 round to 0 and 1.0000001 rounds to 1. The
            // second triangle then repeats the first, and the third loses its area.
            mesh.BuildMesh(soup(), 6, false);

            Assert.Equal(3, mesh.GetActiveMeshVertices().Count);
            Assert.Single(mesh.MeshTriangles);
            Assert.Equal(3, mesh.GetMeshBoundaryEdges().Count);
            // V - E + F = 3 - 3 + 1 = 1.
            Assert.Equal(1, mesh.EulerCharacteristic());
            Assert.True(mesh.IsMeshConsistent());
            Assert.Equal(3, mesh.ConvertValidVerticesToPointSet().Count);
            Assert.Equal(3, mesh.ConvertBoundariesToEdgeList().Count);
            Triangle only = mesh.ConvertMeshToTriangleList()[0];
            Assert.Equal(new Vector3d(0, 0, 1), only.NormalVector);

            // With true the repeated triangle stays as a second copy; the degenerate one is still
            // left out.
            mesh.BuildMesh(soup(), 6, true);
            Assert.Equal(2, mesh.MeshTriangles.Count);
        }

        [Fact]
        public void ReduceMeshCollapsesToTheCountAndKeepsPreservedBoundaries()
        {
            Mesh mesh = new Mesh();
            // 16 unit squares give 25 vertices, 56 edges, 32 triangles and 16 boundary edges.
            mesh.BuildMesh(Grid(4, 4, new double[] { 0, 0, 0, 0, 0 }), 6, false);
            // Copied before the reduction so that the later lookups use the original positions.
            List<Point> boundary = mesh.ConvertBoundariesToEdgeList().ConvertAll(e => e.StartPoint.DeepCopy());

            mesh.ReduceMesh(26, true);

            Assert.True(mesh.MeshTriangles.Count <= 26);
            Assert.True(mesh.IsMeshConsistent());
            foreach (Point p in boundary)
            {
                Assert.False(mesh.MeshVertices[IndexOf(mesh, p)].IsDisposed);
            }
            // With the boundary preserved, its 16 edges stay as they were.
            Assert.Equal(16, mesh.GetMeshBoundaryEdges().Count);

            // Once every edge touches a boundary vertex, none can go and the reduction stops short.
            mesh.ReduceMesh(1, true);
            Assert.True(mesh.MeshTriangles.Count > 1);
            Assert.Equal(16, mesh.GetMeshBoundaryEdges().Count);
        }

        [Fact]
        public void CollapsingATetrahedronMakesATriangleTwiceWhichDeleteMultipleTrianglesTakesOut()
        {
            Point a = P(0, 0, 0), b = P(1, 0, 0), c = P(0, 1, 0), d = P(0, 0, 1);
            Mesh mesh = new Mesh();
            mesh.BuildMesh(new List<Triangle> { new Triangle(a, c, b), new Triangle(a, b, d), new Triangle(b, c, d), new Triangle(c, a, d) }, 6, false);

            // A closed tetrahedron cannot come down to one triangle; it ends with the same three
            // vertices forming a triangle twice.
            mesh.ReduceMesh(1, false);
            Assert.True(mesh.IsMeshConsistent());

            List<MeshTriangle> multiple = mesh.DeleteMultipleTriangles();
            MeshTriangle twice = Assert.Single(multiple);
            Assert.Equal(2, twice.GetMultiplicity());
            foreach (MeshEdge edge in twice.MeshEdges)
            {
                Assert.DoesNotContain(twice, edge.AdjacentTriangles);
            }
        }

        [Fact]
        public void TheCollapseCostDeletesTheFlatVertexAtNoCostRatherThanTheCreaseVertex()
        {
            // Flat in z = 0 up to the crease at x = 2, rising beyond it.
            Mesh mesh = new Mesh();
            // (1,1,0) has only neighbours in z = 0, while (2,1,0) sits on the crease where the
            // column at x = 3 rises to z = 1.
            mesh.BuildMesh(Grid(3, 2, new double[] { 0, 0, 0, 1 }), 6, false);
            int flat = IndexOf(mesh, P(1, 1, 0));
            int crease = IndexOf(mesh, P(2, 1, 0));

            // With as many triangles to keep as there are, every cost is computed and nothing collapses.
            mesh.ReduceMesh(mesh.MeshTriangles.Count, false);

            // MeshEdges is looked up by a key built from the two vertex indices.
            MeshEdge edge = mesh.MeshEdges[new MeshEdge(flat, crease)];
            // The direction names the end that is kept, so the deleted vertex is the other one.
            int deleted = edge.Direction == MeshEdge.CollapseDirection.ToEndPoint ? edge.StartIndex : edge.EndIndex;
            Assert.Equal(flat, deleted);
            Assert.Equal(0, edge.CollapseCost);
        }

        [Fact]
        public void DeleteVertexRefusesAVertexAlreadyDisposed()
        {
            Mesh mesh = new Mesh();
            // One square gives two triangles over four vertices.
            mesh.BuildMesh(Grid(1, 1, new double[] { 0, 0 }), 6, false);

            mesh.DeleteVertex(0);

            Assert.True(mesh.MeshVertices[0].IsDisposed);
            Assert.Throws<ArgumentException>(() => mesh.DeleteVertex(0));
        }
    }
}
