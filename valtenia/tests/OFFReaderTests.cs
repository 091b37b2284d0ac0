using System;
using System.Globalization;
using System.IO;
using System.Threading;
using valtenia.ComputationalGeometry;
using Xunit;

// The epsilons of valtenia.VectorGeometry.Global are one setting for the process, which BuildMesh
// and the tests suspend and resume, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace valtenia.Tests
{
    public class OFFReaderTests
    {
        /// <summary>
        /// The cube of OFFReader's doc comment.
        /// </summary>
        internal const string Cube = "OFF\n# cube.off\n# A cube\n8 6 12\n"
            + " 1.0  0.0  1.414\n 0.0  1.0  1.414\n-1.0  0.0  1.414\n 0.0 -1.0  1.414\n"
            + " 1.0  0.0 -1.414\n 0.0  1.0 -1.414\n-1.0  0.0 -1.414\n 0.0 -1.0 -1.414\n"
            + "4  0 1 2 3\n4  7 6 5 4\n4  0 4 5 1\n4  1 5 6 2\n4  2 6 7 3\n4  3 7 4 0\n";

        internal static string WriteTemp(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void TheExamplesPathReadsTheCubeIntoAClosedMesh()
        {
            OFFReader reader = new OFFReader();
            // The file's decimal points hold in a culture whose decimal separator is a comma.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // Restoring in finally keeps a failed read from leaving later code under de-DE.
            try { reader.Read(WriteTemp(Cube)); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal(6, reader.NumberOfValidFaces);
            Assert.Equal(12, reader.Triangles.Count);
            // The parsed text yields the same double as the literal 1.414, so exact comparison
            // holds.
            Assert.Equal(1.414, reader.Triangles[0].Vertex1.Z);

            Mesh mesh = new Mesh();
            mesh.BuildMesh(reader.Triangles, 6, false);
            Assert.Equal(8, mesh.GetActiveMeshVertices().Count);
            Assert.Equal(12, mesh.MeshTriangles.Count);
            Assert.Equal(18, mesh.MeshEdges.Count);
            Assert.Empty(mesh.GetMeshBoundaryEdges());
            Assert.Equal(2, mesh.EulerCharacteristic());
        }

        [Fact]
        public void AFaceOfMoreThanFourVerticesIsCountedAsDegenerate()
        {
            OFFReader reader = new OFFReader();
            // 5 vertices and 2 faces. The triangle is kept, while the five-vertex face becomes no
            // triangles and is counted as degenerate.
            reader.Read(WriteTemp("OFF\n5 2 0\n0 0 0\n1 0 0\n1 1 0\n0 1 0\n-1 1 0\n3 0 1 2\n5 0 1 2 3 4\n"));

            Assert.Equal(1, reader.NumberOfValidFaces);
            Assert.Equal(1, reader.NumberOfDegenerateFaces);
            Assert.Single(reader.Triangles);
        }

        [Fact]
        public void AFileThatDoesNotBeginWithOffIsRefused()
        {
            // Assert.Throws demands exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => new OFFReader().Read(WriteTemp("PLY\n3 1 0\n")));
        }
    }
}
