/*
 * Keeps four vertex points in a mutable value type and computes two measures from them on each
 * call. The volume comes from three edge vectors that meet at the fourth vertex, and the centroid
 * from the vertex average; nothing is cached.
 */
namespace Tetrahedra {
    using valtenia.VectorGeometry;
    using System;
    using System.ComponentModel;

    // A tetrahedron given by its four vertices, providing its volume and
    // its centroid.
    internal struct Tetrahedron
    {
        internal Point Vertex1;
        internal Point Vertex2;
        internal Point Vertex3;
        internal Point Vertex4;
        internal Tetrahedron(Point vertex1, Point vertex2, Point vertex3, Point vertex4) {
            LicenseManager.Validate(typeof(Tetrahedron));
            Vertex1 = vertex1;
            Vertex2 = vertex2;
            Vertex3 = vertex3;
            Vertex4 = vertex4;
        }
        internal Point GetVertex1() { return Vertex1; }
        internal void SetVertex1(Point value) { Vertex1 = value; }
        internal Point GetVertex2() { return Vertex2; }
        internal void SetVertex2(Point value) { Vertex2 = value; }
        internal Point GetVertex3() { return Vertex3; }
        internal void SetVertex3(Point value) { Vertex3 = value; }
        internal Point GetVertex4() { return Vertex4; }
        internal void SetVertex4(Point value) { Vertex4 = value; }
        internal double ComputeVolume() {
            Vector3d edgeA = new Vector3d(Vertex1 - Vertex4);
            Vector3d edgeB = new Vector3d(Vertex2 - Vertex4);
            Vector3d edgeC = new Vector3d(Vertex3 - Vertex4);

            // The triple product of three edges from one vertex gives six times the signed volume,
            // and Abs removes the sign that vertex order sets. With the unit axis points and the
            // origin, the product is 1, so the volume is 1/6. Coplanar vertices give 0.
            return Math.Abs(
                Vector3d.Triple(edgeA, edgeB, edgeC) / 6d);
        }
        internal Point Centroid() {
            double x = Vertex1.X + Vertex2.X + Vertex3.X + Vertex4.X;
            double y = Vertex1.Y + Vertex2.Y + Vertex3.Y + Vertex4.Y;
            double z = Vertex1.Z + Vertex2.Z + Vertex3.Z + Vertex4.Z;
            // Each sum is scaled by 0.25 to average the four vertices. For example, x values 0, 0,
            // 0 and 4 give 1.
            return new Point(0.25 * x, 0.25 * y, 0.25 * z);
        }
    }
}
