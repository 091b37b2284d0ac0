using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using valtenia.VectorGeometry;

namespace valtenia.ComputationalGeometry {
/**
 <summary>Read off file.
 * Format: 
 * A file in the simplest version of the OFF format describing a polyhedron looks like this:
<example>
OFF  
# cube.off  
# A cube  
8 6 12    
  1.0  0.0  1.414
  0.0  1.0  1.414  
 -1.0  0.0  1.414
  0.0 -1.0  1.414
  1.0  0.0 -1.414
  0.0  1.0 -1.414
 -1.0  0.0 -1.414
  0.0 -1.0 -1.414
4  0 1 2 3      
4  7 6 5 4       
4  0 4 5 1       
4  1 5 6 2  
4  2 6 7 3      
4  3 7 4 0 

</example>
 *<p> The first line of the file simply contains the keyword "OFF" in upper case. The second line contains the number of vertices, faces, and edges contained in the following data, except parts that extend on the following lines like the vertex coordinates. A comment line begins with a hash symbol "#". 
 *</p>The third part of every OFF file is a list of the vertex coordinates for the points of the enclosed polyhedron, with one point per line. The first line after the vertex list describes a single face of a polyhedron with the listed vertices. Each vertex is indicated by the number of its position in the vertex list, starting from zero for the first position. The example above lists eight vertices, six faces, and twelve edges. The convention in the file format is to have the vertices listed in counter-clockwise order when viewed from outside, although this convention is not always observed.
</summary>
 */

    [LicenseProvider(typeof(global::LicenseProviders.MeshLicenseProvider))]
    public class OFFReader
    {
        public List<Triangle> Triangles;
        public int NumberOfPoints;
        public int NumberOfFaces;
        public int NumberOfDegenerateFaces;
        public int NumberOfValidFaces;

        public OFFReader()
        {
            LicenseManager.Validate(typeof(OFFReader));
            Triangles = new List<Triangle>();
        }

        public void Read(string infile)
        {
            List<Point> vertices = new List<Point>();
         
            List<List<int>> tempFaces = new List<List<int>>();
            using (StreamReader sr = new StreamReader(infile))
            {
                int row = 0;
                while (sr.Peek() >= 0)
                {
                    string line = sr.ReadLine();
                    // Comment and blank lines never advance row, so the header, counts, vertices
                    // and faces are numbered by content lines only.
                    if (!line.StartsWith("#") && !(line.Trim() == ""))   // Skip comment lines and blank lines.
                    {
                        string[] temp = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (row == 0)
                        {
                            // The tag check is case-insensitive after trimming, so "off" passes;
                            // any other first content line stops the read with an exception.
                            if (line.Trim().ToUpper() != "OFF") throw new Exception("This is not an off file."); // 1st line is a tag.
                        }
                        else if (row == 1)
                        {
                            NumberOfPoints = Convert.ToInt32(temp[0]);
                            // Only the vertex and face counts are kept; the edge count on this
                            // line is ignored.
                            NumberOfFaces = Convert.ToInt32(temp[1]);
                        }
                        else if ((row >=2)&&(row<(NumberOfPoints+2)))                  // Read all points first, then the faces.
                        {
                            double x = Convert.ToDouble(temp[0], CultureInfo.InvariantCulture);
                            double y = Convert.ToDouble(temp[1], CultureInfo.InvariantCulture);
                            double z = Convert.ToDouble(temp[2], CultureInfo.InvariantCulture);
                            vertices.Add(new Point(x, y, z));
                        }
                        else if((row >= (NumberOfPoints + 2))&&(row<(NumberOfPoints+NumberOfFaces+2)))
                        {                   // Each face row starts with its number of vertices, followed by the vertex indices.
                            int numberOfVerticesInFace = Convert.ToInt32(temp[0]);
                            List<int> faceVerticesIndices = new List<int>();
                            // Indices past the stated count on a face row are ignored; a row with
                            // fewer entries throws IndexOutOfRangeException from the reader
                            // itself.
                            for (int i = 0; i < numberOfVerticesInFace; i++)
                            {
                                faceVerticesIndices.Add(Convert.ToInt32(temp[1+i]));
                            }
                            tempFaces.Add(faceVerticesIndices);
                        }
                        row++;
                    }
                }
            }   // End of using.
            // Triangles and counters are reset on each call, so they describe the last file read.
            Triangles = new List<Triangle>();
            NumberOfValidFaces = 0;
            NumberOfDegenerateFaces = 0;
            for (int i = 0; i < tempFaces.Count; i++)
            {                                                       // Faces that cannot be triangulated are counted as degenerate.
                // Any exception from Triangulate, including an index out of range of the vertex
                // list, counts the face as degenerate instead of stopping the read.
                try
                {
                    // Valid faces add one triangle for a triangle face and two for a quad, so
                    // Triangles.Count can exceed NumberOfValidFaces.
                    Triangles.AddRange(Triangulate(tempFaces[i], vertices));     // This returns one or two triangles.
                    NumberOfValidFaces++;
                }
                catch
                {
                    NumberOfDegenerateFaces++;                  
                }
            }
        }
        /// <summary>
        /// This is a non-recursive triangulation.
        /// </summary>
        /// <param name="faceIndices"> the points in right-hand orientation.</param>
        /// <returns> A List of one or two triangles for the face.</returns>
        
        private List<Triangle> Triangulate(List<int> faceIndices, List<Point> points)
        {
            List<Triangle> tri = new List<Triangle>();
           
            if (faceIndices.Count == 3)                                        // Triangle face.
            {
                Point v0 = points[faceIndices[0]];
                Point v1 = points[faceIndices[1]];
                Point v2 = points[faceIndices[2]];
                tri.Add(new Triangle(v0, v1, v2));
                return tri;
            }
            else if (faceIndices.Count == 4)                               // Quadralateral 
            {
                Point v0 = points[faceIndices[0]];
                Point v1 = points[faceIndices[1]];
                Point v2 = points[faceIndices[2]];
                Point v3 = points[faceIndices[3]];
                // The quad is split along the diagonal v0 to v2; both triangles keep the face's
                // vertex order, so the winding is preserved.
                tri.Add(new Triangle(v0,v1,v2)); 
                tri.Add(new Triangle(v0, v2, v3)); 
                return tri;
            }

            else throw new NotImplementedException("Faces with " + faceIndices.Count + " not implemented." +
                " Landed that along with edge index triagulation when stopped development in 2002."+
                Environment.NewLine +
                "Currently only Faces with 3 or 4 Faces are triangulated.");            
        }
    }
}
