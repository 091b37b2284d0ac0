namespace valtenia.ComputationalGeometry {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using valtenia.VectorGeometry;

    // Class for IO with the Binary STL File format. The STL file format is the 
    // default in most 3D-printing environments.
    [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
    public class BinarySTL
    {
        /// <summary>
        /// Read fills Triangles and Colors in step, so index i of each refers to the same facet,
        /// and Write pairs them by that index.
        /// </summary>
        public List<Triangle> Triangles;
        public List<STLColor> Colors;
        public ColorEncoding ColorEncodingMethod;
        /// <summary>
        /// These flags are only ever set to true here, never back to false, so they stay set across
        /// later calls.
        /// </summary>
        public bool HasColors;
        public bool HasNegativeCoordinates;
        public bool HasInconsitentNormals;

        /// <summary>
        /// The counters only grow and accumulate across calls on the same instance.
        /// NumberOfDegenerateTriangles is incremented by both Read and Write.
        /// </summary>
        public int NumberOfDegenerateTriangles;
        public int NumberOfTrianglesWritten;
        public int NumberOfTrianglesRead;

        // Reads a Binary STL file from a path given by fileName.
        // Exceptions are thrown for I/O-related causes (file not found, access denied)
        // or for an invalid header record.
        // Triangles that cannot be constructed are counted as degenerate.
        public void Read(string fileName)
        {
            // open file; ASCII takes the header as 80 characters from 80 bytes, whatever they are
            using (BinaryReader r = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read), Encoding.ASCII))
            {
                // read the header
                StlHeader h = new StlHeader(r.ReadChars(80));

                // check if the header contains a color specification string
                if (h.HeaderText.ToUpper().Contains("COLORED"))
                    HasColors = true;

                // read the number of triangles in the file
                // (but it can be easily recovered by Triangles.Count)
                UInt32 numberTrianglesInFile = r.ReadUInt32();

                // grind
                bool read = true;
                // Each facet record is 50 bytes: twelve 4-byte floats and a 2-byte attribute. The
                // loop ends only when a read throws, normally EndOfStreamException at the end of
                // the file, so a trailing partial record is dropped.
                while (read)
                {
                    try
                    {
                        float x, y, z; // normal vector components
                        float x1, y1, z1; // vertex 1 components
                        float x2, y2, z2; // vertex 2 components
                        float x3, y3, z3; // vertex 3 components
                        UInt16 attributeByteCount; // vertex color components

                        // read in the bytes
                        x = r.ReadSingle();
                        y = r.ReadSingle();
                        z = r.ReadSingle();
                        x1 = r.ReadSingle();
                        y1 = r.ReadSingle();
                        z1 = r.ReadSingle();
                        x2 = r.ReadSingle();
                        y2 = r.ReadSingle();
                        z2 = r.ReadSingle();
                        x3 = r.ReadSingle();
                        y3 = r.ReadSingle();
                        z3 = r.ReadSingle();
                        attributeByteCount = r.ReadUInt16();

                        // if colors are specified, there is a value different from zero
                        // in attributeByteCount
                        if (attributeByteCount > 0)
                            HasColors = true;

                        // All 50 bytes of the record are consumed before this point, so a facet
                        // that fails here is skipped without losing alignment with the next
                        // record.
                        try
                        {
                            // try to compose the vector components into appropriate object types
                            Vector3d n = new Vector3d(x, y, z);
                            // If constructing the normal or the triangle throws, the facet counts
                            // as degenerate and neither list grows, so Triangles and Colors keep
                            // the same length.
                            Triangle t = new Triangle(new Point(x1, y1, z1), new Point(x2, y2, z2), new Point(x3, y3, z3), false);

                            // check if the triangle vertex coords are negative,
                            // which can be a valid STL representation, but is atypical
                            if (NegativeCoordinates(t))
                                HasNegativeCoordinates = true;

                            if (InconsistentNormals(t, n))
                                HasInconsitentNormals = true;

                            // if all was ok, push the triangle into the triangle list
                            Triangles.Add(t);
                            // The colour is decoded with the ColorEncodingMethod set at read time,
                            // because nothing read from the file selects the encoding.
                            Colors.Add(new STLColor(attributeByteCount, ColorEncodingMethod));
                            NumberOfTrianglesRead++;

                            continue;
                        }
                        catch { NumberOfDegenerateTriangles++; }

                    }
                    catch { read = false; }
                }
            }
        }

        // Writes a Binary STL file to the given path fileName.
        // Exceptions are thrown for I/O-related causes (access denied).
        // Note that the normal vectors of the triangles are re-normalized
        // before they are written.
        // Note that Colors is not checked for the ColorEncoding values. The values
        // are simply pushed to the stream without manipulation.
        // Note that in the case that Colors.Count < Triangles.Count, the Write
        // method writes a default color for all remaining triangles.
        public void Write(string fileName)
        {
            // StlHeader requires exactly 80 characters, so the text is padded. Being ASCII, the 80
            // characters also come out as 80 bytes through the BinaryWriter's default UTF-8
            // encoding.
            string headerString = "Colors Test File (c) 2014 valtenia.com".PadRight(80);
            StlHeader header = new StlHeader(headerString);

            UInt32 numTriangles = (uint)Triangles.Count;
            UInt32 numColors = (uint)Colors.Count;

            // FileMode.Create replaces any existing file at this path.
            using (BinaryWriter b = new BinaryWriter(File.Open(fileName, FileMode.Create)))
            {
                b.Write(header.HeaderChars);
                b.Write(numTriangles);

                for (int i = 0; i < Triangles.Count; i++)
                {
                    // Any exception for one facet is counted as degenerate, and the loop continues
                    // with the next facet.
                    try
                    {
                        Triangle t = Triangles[i];
                        Vector3d n = t.NormalVector.Normalize();
                        // Normal and coordinates are narrowed to float because each field of the
                        // record is a 32-bit single.
                        b.Write((float)n.X);
                        b.Write((float)n.Y);
                        b.Write((float)n.Z);
                        b.Write((float)t.Vertex1.X);
                        b.Write((float)t.Vertex1.Y);
                        b.Write((float)t.Vertex1.Z);
                        b.Write((float)t.Vertex2.X);
                        b.Write((float)t.Vertex2.Y);
                        b.Write((float)t.Vertex2.Z);
                        b.Write((float)t.Vertex3.X);
                        b.Write((float)t.Vertex3.Y);
                        b.Write((float)t.Vertex3.Z);

                        // numColors is uint and i is int, so both are compared as long. A shorter
                        // Colors list falls back to the default colour for the remaining facets,
                        // and a longer one has its extras ignored.
                        if (numColors > i)
                        {
                            // bytes[0] holds attribute bits 0–7 and bytes[1] holds bits 8–15.
                            // Writing them in this order gives the little-endian UInt16 that Read
                            // expects.
                            byte[] bytes = Colors[i].ToBytes(ColorEncodingMethod);
                            b.Write(bytes[0]);
                            b.Write(bytes[1]);
                        }
                        else
                        {
                            // The default colour is black with IsValid true, so bit 15 is set in
                            // either encoding.
                            byte[] bytes = (new STLColor()).ToBytes(ColorEncodingMethod);
                            b.Write(bytes[0]);
                            b.Write(bytes[1]);
                        }

                        NumberOfTrianglesWritten++;
                    }
                    catch { NumberOfDegenerateTriangles++; numTriangles--; }
                }

                // The facets left out are taken off the count in the header.
                b.Seek(80, SeekOrigin.Begin);
                b.Write(numTriangles);
            }
        }

        /// <summary>
        /// Returns true if any single component of any vertex is below zero. Zero does not count,
        /// and a NaN component never triggers it because comparisons with NaN are false.
        /// </summary>
        private bool NegativeCoordinates(Triangle t)
        {
            // check if the triangle vertex coords are negative, which can be a valid
            // STL representation, but is atypical
            if ((t.Vertex1.X < 0) || (t.Vertex1.Y < 0) || (t.Vertex1.Z < 0))
                return true;
            if ((t.Vertex2.X < 0) || (t.Vertex2.Y < 0) || (t.Vertex2.Z < 0))
                return true;
            if ((t.Vertex3.X < 0) || (t.Vertex3.Y < 0) || (t.Vertex3.Z < 0))
                return true;

            return false;
        }

        /// <summary>
        /// Returns true when the two normals differ after normalization or when normalization
        /// throws. It returns false only when they compare equal.
        /// </summary>
        private bool InconsistentNormals(Triangle t, Vector3d normalVector)
        {
            try
            {
                // Every exit path calls ResumeEpsilon, so the tolerance set here is restored even
                // when Normalize throws.
                Global.SuspendEpsilon(1e-6, 1e-6);

                if (t.NormalVector.Normalize() == normalVector.Normalize())
                {
                    Global.ResumeEpsilon();
                    return false;
                }
                else
                {
                    Global.ResumeEpsilon();
                    return true;
                }
            }
            catch
            {
                Global.ResumeEpsilon();
                return true;
            }
        }

        public BinarySTL()
        {
            // LicenseManager.Validate throws LicenseException before the lists exist when no valid
            // licence is granted.
            LicenseManager.Validate(typeof(BinarySTL));
            Triangles = new List<Triangle>();
            Colors = new List<STLColor>();
            // BGR is the encoding for both Read and Write unless the caller changes it first.
            ColorEncodingMethod = ColorEncoding.BGR;
        }

        // This type represents the STL header, which is a fixed, 80-byte length
        // record completely filled with characters.
        [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
        internal class StlHeader {
            internal String HeaderText;
            internal char[] HeaderChars;

            internal StlHeader(char[] c) {
                LicenseManager.Validate(typeof(StlHeader));
                HeaderText = "";
                HeaderChars = new char[80];
                // ReadChars returns fewer than 80 characters when the stream ends early, which
                // ends up here as an ArgumentException.
                if (c.Length != 80)
                    throw new ArgumentException("Stream could not be used to obtain proper header record."
                        + "STL header record was not 80 characters length.");
                // The caller's array is kept as is, not copied.
                HeaderChars = c;
                for (int i = 0; i < 80; i++)
                    HeaderText += c[i].ToString();
            }

            internal StlHeader(String s) {
                LicenseManager.Validate(typeof(StlHeader));
                HeaderText = "";
                HeaderChars = new char[80];
                char[] c = s.ToCharArray();
                if (c.Length != 80)
                    throw new ArgumentException("Given string could not be used as header record."
                        + "Bytes required: 80, bytes provided: " + c.Length);
                HeaderText = s;
                HeaderChars = c;
            }
        }

        // This type represents all STL types that deal with colors.
        // Color access is realized by bit twiddling.
        [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
        public class STLColor
        {
            public byte R;
            public byte G;
            public byte B;
            public byte A;
            public bool IsValid;

            public STLColor()
            {
                LicenseManager.Validate(typeof(STLColor));
                // Alpha is never stored in the file, so every instance is fully opaque. The
                // channels stay 0, making the parameterless colour black.
                A = 255;
                IsValid = true;
            }

            public STLColor(byte R, byte G, byte B)
            {
                LicenseManager.Validate(typeof(STLColor));
                A = 255;
                IsValid = true;
                this.R = R;
                this.G = G;
                this.B = B;
            }

            // Colors are encoded in a 16-bit UInt type. This UInt has the following
            // structure:

            // In the case of RGB:
            // Bit 0  : LSB -> R[0] 
            // Bit 1  :     -> R[1]
            // Bit 2  :     -> R[2]
            // Bit 3  :     -> R[3]
            // Bit 4  :     -> R[4]
            // Bit 5  :     -> G[0]
            // Bit 6  :     -> G[1]
            // Bit 7  :     -> G[2]
            // Bit 8  :     -> G[3]
            // Bit 9  :     -> G[4]
            // Bit 10 :     -> B[0]
            // Bit 11 :     -> B[1]
            // Bit 12 :     -> B[2]
            // Bit 13 :     -> B[3]
            // Bit 14 :     -> B[4]
            // Bit 15 : MSB -> Valid

            public STLColor(UInt16 colorAttribute, ColorEncoding colorEncodingMethod)
            {
                LicenseManager.Validate(typeof(STLColor));
                A = 255; // fully visible, 100% opaque
                IsValid = true;

                BitArray rawBits, rBits, gBits, bBits, validBit;

                // The UInt16 widens to int, so bits 16–31 of this 32-bit array are always zero and
                // only bits 0–15 are used below.
                rawBits = new BitArray(new int[] { colorAttribute });
                rBits = new BitArray(new bool[] { rawBits[0], rawBits[1], rawBits[2], rawBits[3], rawBits[4] });
                gBits = new BitArray(new bool[] { rawBits[5], rawBits[6], rawBits[7], rawBits[8], rawBits[9] });
                bBits = new BitArray(new bool[] { rawBits[10], rawBits[11], rawBits[12], rawBits[13], rawBits[14] });
                validBit = new BitArray(new bool[] { rawBits[15] });

                // Each CopyTo overwrites target[0] entirely, so reusing it carries no bits between
                // channels. Each channel ends up in 0–31, not scaled to 0–255.
                byte[] target = new byte[1];

                switch (colorEncodingMethod)
                {
                    // Any other encoding value leaves R, G and B at 0 and IsValid true.
                    default:
                        break;
                    case ColorEncoding.RGB:
                        rBits.CopyTo(target, 0);
                        R = target[0];
                        gBits.CopyTo(target, 0);
                        G = target[0];
                        bBits.CopyTo(target, 0);
                        B = target[0];
                        IsValid = validBit[0];
                        break;
                    // Take 0x7C00, which sets bits 10–14. RGB gives R=0, G=0, B=31 and BGR gives
                    // R=31, G=0, B=0; both give IsValid false, as bit 15 is clear.
                    case ColorEncoding.BGR:
                        bBits.CopyTo(target, 0);
                        R = target[0];
                        gBits.CopyTo(target, 0);
                        G = target[0];
                        rBits.CopyTo(target, 0);
                        B = target[0];
                        IsValid = validBit[0];
                        break;
                }
            }

            public byte[] ToBytes(ColorEncoding colorEncodingMethod)
            {
                BitArray rBits, gBits, bBits;
                byte[] result;

                // Only bits 0–4 of each channel are written. For example, R=255 becomes 31 and
                // R=32 becomes 0.
                rBits = new BitArray(new byte[] { R });
                gBits = new BitArray(new byte[] { G });
                bBits = new BitArray(new byte[] { B });

                // reversion of ColorEncoding / extraction
                BitArray rawBits = null;
                switch (colorEncodingMethod)
                {
                    case ColorEncoding.RGB:
                        rawBits = new BitArray(new bool[] {
                        rBits[0],
                        rBits[1],
                        rBits[2],
                        rBits[3],
                        rBits[4],
                        gBits[0],
                        gBits[1],
                        gBits[2],
                        gBits[3],
                        gBits[4],
                        bBits[0],
                        bBits[1],
                        bBits[2],
                        bBits[3],
                        bBits[4],
                        IsValid
                    });
                        break;
                    case ColorEncoding.BGR:
                        rawBits = new BitArray(new bool[] {
                        bBits[0],
                        bBits[1],
                        bBits[2],
                        bBits[3],
                        bBits[4],
                        gBits[0],
                        gBits[1],
                        gBits[2],
                        gBits[3],
                        gBits[4],
                        rBits[0],
                        rBits[1],
                        rBits[2],
                        rBits[3],
                        rBits[4],
                        IsValid
                    });
                        break;
                }

                // The 16 bits pack into two bytes, with attribute bit 0 as the lowest bit of
                // result[0]. An encoding other than RGB or BGR leaves rawBits null, so this CopyTo
                // throws.
                result = new byte[2];
                rawBits.CopyTo(result, 0);
                return result;
            }

            public override string ToString()
            {
                return "STLColor(R=" + R.ToString()
                    + ",G=" + G.ToString()
                    + ",B=" + B.ToString()
                    + ",A=" + A.ToString()
                    + "Valid=" + IsValid.ToString();
            }
        }

        // The STL file format specification provides two ways of representing
        // color information. This is laid down by the following enumeration type:
        public enum ColorEncoding
        {
            RGB,
            BGR
        }
    }
}
