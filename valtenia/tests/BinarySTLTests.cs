using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using valtenia.ComputationalGeometry;
using valtenia.VectorGeometry;
using Xunit;

namespace valtenia.Tests
{
    public class BinarySTLTests
    {
        private static Triangle T(double x, double y, double z)
        {
            return new Triangle(new Point(x, y, z), new Point(x + 1.5, y, z), new Point(x, y + 0.25, z + 2));
        }

        /// <summary>
        /// Writes one binary STL facet: 3 normal floats, 9 vertex floats and a 2-byte attribute, 50
        /// bytes in all.
        /// </summary>
        private static void WriteFacet(BinaryWriter w, float[] normal, float[] vertices, ushort attribute)
        {
            foreach (float f in normal) w.Write(f);
            foreach (float f in vertices) w.Write(f);
            w.Write(attribute);
        }

        [Fact]
        public void ReadTakesTheHeaderAndEachFacetWithItsFlags()
        {
            string path = Path.GetTempFileName();
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // é takes two bytes in UTF-8, so these 79 characters fill the 80 bytes.
                w.Write(Encoding.UTF8.GetBytes("COLORED by hand, café".PadRight(79)));
                // The facet count is a 4-byte unsigned integer following the 80-byte header.
                w.Write(2u);
                // The top bit of 0x801F marks the colour as valid, and the low five bits (0x1F =
                // 31) are expected back as red under RGB.
                WriteFacet(w, new float[] { 0, 0, 1 }, new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, 0x801F);
                // The x of -1 sets HasNegativeCoordinates. The winding gives the normal (0,0,1),
                // which disagrees with the stated (1,0,0).
                WriteFacet(w, new float[] { 1, 0, 0 }, new float[] { -1, 0, 0, 1, 0, 0, 0, 1, 0 }, 0);
            }

            BinarySTL stl = new BinarySTL();
            stl.ColorEncodingMethod = BinarySTL.ColorEncoding.RGB;
            stl.Read(path);

            Assert.True(stl.HasColors);
            Assert.Equal(2, stl.NumberOfTrianglesRead);
            Assert.Equal(new Point(1, 0, 0), stl.Triangles[0].Vertex2);
            Assert.Equal(31, stl.Colors[0].R);
            Assert.True(stl.Colors[0].IsValid);
            Assert.True(stl.HasNegativeCoordinates);
            Assert.True(stl.HasInconsitentNormals);
        }

        [Fact]
        public void ReadRefusesAFileShorterThanItsHeader()
        {
            string path = Path.GetTempFileName();
            // 40 bytes is shorter than the 80-byte header plus the 4-byte count.
            File.WriteAllBytes(path, new byte[40]);

            Assert.Throws<ArgumentException>(() => new BinarySTL().Read(path));
        }

        [Theory]
        [InlineData(BinarySTL.ColorEncoding.BGR)]
        [InlineData(BinarySTL.ColorEncoding.RGB)]
        public void WrittenFacetsAndColoursReadBackTheSame(BinarySTL.ColorEncoding encoding)
        {
            BinarySTL written = new BinarySTL();
            written.ColorEncodingMethod = encoding;
            written.Triangles.AddRange(new List<Triangle> { T(0, 0, 0), T(0.1, -2, 3), T(5, 5, 5) });
            // One colour short: the last facet gets the default colour.
            written.Colors.Add(new BinarySTL.STLColor(3, 17, 30));
            written.Colors.Add(new BinarySTL.STLColor(31, 0, 1));
            string path = Path.GetTempFileName();
            written.Write(path);

            BinarySTL read = new BinarySTL();
            read.ColorEncodingMethod = encoding;
            read.Read(path);

            Assert.Equal(3, read.NumberOfTrianglesRead);
            // Coordinates travel through 32-bit floats, so values like 0.1 come back only near the
            // written doubles and are compared with epsilons of 1e-6.
            Global.SuspendEpsilon(1e-6, 1e-6);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(written.Triangles[i].Vertex1, read.Triangles[i].Vertex1);
                Assert.Equal(written.Triangles[i].Vertex3, read.Triangles[i].Vertex3);
            }
            Global.ResumeEpsilon();
            Assert.False(read.HasInconsitentNormals);
            // All channel values here stay within 0..31, the five bits per channel that the
            // attribute holds.
            Assert.Equal(new byte[] { 3, 17, 30 }, new[] { read.Colors[0].R, read.Colors[0].G, read.Colors[0].B });
            Assert.Equal(new byte[] { 0, 0, 0 }, new[] { read.Colors[2].R, read.Colors[2].G, read.Colors[2].B });
            Assert.All(read.Colors, c => Assert.True(c.IsValid));
        }

        [Fact]
        public void WriteCountsAFacetWithoutAreaAndLeavesItOut()
        {
            BinarySTL written = new BinarySTL();
            Point p = new Point(1, 1, 1);
            // Two coincident vertices give the triangle zero area.
            written.Triangles.Add(new Triangle(p, p.DeepCopy(), new Point(2, 2, 2), false));
            written.Triangles.Add(T(0, 0, 0));
            string path = Path.GetTempFileName();
            written.Write(path);

            Assert.Equal(1, written.NumberOfDegenerateTriangles);
            Assert.Equal(1, written.NumberOfTrianglesWritten);
            // This is the 80-byte header, the 4-byte count and one 50-byte facet; the degenerate
            // triangle is counted but not written.
            Assert.Equal(80 + 4 + 50, new FileInfo(path).Length);
            Assert.Equal(1u, BitConverter.ToUInt32(File.ReadAllBytes(path), 80));
        }
    }
}
