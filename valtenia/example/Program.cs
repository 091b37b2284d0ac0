/*
 * Picks a reader by the file's extension, builds a Mesh from its triangles and prints the mesh's
 * counts and Euler characteristic. Main returns 2 for a wrong argument count, 1 when a licence
 * check throws LicenseException, and 0 on success; any other exception leaves Main uncaught.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using valtenia.ComputationalGeometry;
using valtenia.VectorGeometry;

namespace valtenia.Example
{
    /// <summary>
    /// Reads the triangles of a .stl or .off file, builds a <see cref="Mesh"/> of them and prints
    /// its figures. The library's classes are licensed: without a licence the run stops at the
    /// check.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: MeshInfo.exe FILE.stl|FILE.off");
                return 2;
            }
            try
            {
                List<Triangle> triangles;
                // Only a case-insensitive .off ending selects the OFF reader; every other name,
                // whatever its extension, is read as binary STL.
                if (args[0].EndsWith(".off", StringComparison.OrdinalIgnoreCase))
                {
                    OFFReader reader = new OFFReader();
                    reader.Read(args[0]);
                    // OFFReader counts faces it cannot triangulate as degenerate instead of
                    // failing, so these triangles may cover fewer faces than the file lists.
                    triangles = reader.Triangles;
                }
                else
                {
                    BinarySTL stl = new BinarySTL();
                    stl.Read(args[0]);
                    triangles = stl.Triangles;
                }
                Mesh mesh = new Mesh();
                mesh.BuildMesh(triangles, 6, false);
                Console.WriteLine("Vertices:       " + mesh.GetActiveMeshVertices().Count);
                Console.WriteLine("Triangles:      " + mesh.MeshTriangles.Count);
                Console.WriteLine("Edges:          " + mesh.MeshEdges.Count);
                Console.WriteLine("Boundary edges: " + mesh.GetMeshBoundaryEdges().Count);
                Console.WriteLine("Euler characteristic: " + mesh.EulerCharacteristic());
                return 0;
            }
            catch (LicenseException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
