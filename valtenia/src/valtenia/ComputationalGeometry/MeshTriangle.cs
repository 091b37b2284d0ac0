using System;
using valtenia.VectorGeometry;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// A triangle of a <see cref="Mesh"/>, given by the indices of its three mesh vertices. Two
    /// triangles are equal when they hold the same three indices, in whatever order.
    /// </summary>
    public class MeshTriangle
    {
        #region Data member
        private int[] _meshVertexIndices;
        private MeshEdge[] _meshEdges = new MeshEdge[3];
        private Vector3d _normalVector;
        /// <summary>
        /// How often the triangle was added to a <see cref="MeshTriangleList"/>.
        /// </summary>
        private int _multiplicity = 1;
        private int _derivationLevel;
        #endregion

        public MeshTriangle(int index1, int index2, int index3)
        {
            _meshVertexIndices = new int[] { index1, index2, index3 };
        }

        #region Properties
        public int[] MeshVertexIndices
        {
            get { return _meshVertexIndices; }
        }

        /// <summary>
        /// The edges from vertex 1 to 2, 2 to 3 and 3 to 1.
        /// </summary>
        public MeshEdge[] MeshEdges
        {
            get { return _meshEdges; }
        }

        public Vector3d NormalVector
        {
            get { return _normalVector; }
            set { _normalVector = value; }
        }
        #endregion

        /// <summary>
        /// True when two of the indices are equal.
        /// </summary>
        public bool IsDegenerate()
        {
            return _meshVertexIndices[0] == _meshVertexIndices[1]
                || _meshVertexIndices[1] == _meshVertexIndices[2]
                || _meshVertexIndices[2] == _meshVertexIndices[0];
        }

        public bool HasVertex(int index)
        {
            return Array.IndexOf(_meshVertexIndices, index) >= 0;
        }

        public int GetMultiplicity()
        {
            return _multiplicity;
        }

        internal void IncreaseMultiplicity()
        {
            _multiplicity++;
        }

        public void SetDerivationLevel(int derivationLevel)
        {
            _derivationLevel = derivationLevel;
        }

        private int[] SortedIndices()
        {
            int[] sorted = (int[])_meshVertexIndices.Clone();
            Array.Sort(sorted);
            return sorted;
        }

        public override bool Equals(object obj)
        {
            MeshTriangle other = obj as MeshTriangle;
            if (other == null) return false;
            int[] mine = SortedIndices();
            int[] others = other.SortedIndices();
            return mine[0] == others[0] && mine[1] == others[1] && mine[2] == others[2];
        }

        public override int GetHashCode()
        {
            int[] sorted = SortedIndices();
            return (sorted[0] * 397 ^ sorted[1]) * 397 ^ sorted[2];
        }
    }
}
