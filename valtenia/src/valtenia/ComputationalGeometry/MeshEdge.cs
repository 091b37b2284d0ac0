using System.Collections.Generic;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// An edge of a <see cref="Mesh"/> between two mesh vertices. Two edges are equal when they
    /// join the same two vertices in either direction, as the two triangles on an edge walk it
    /// opposite ways.
    /// </summary>
    public class MeshEdge
    {
        /// <summary>
        /// Towards which vertex the edge collapses: the other one is deleted.
        /// </summary>
        public enum CollapseDirection
        {
            NotDefined,
            ToEndPoint,
            ToStartPoint
        }

        #region Data member
        private int _startIndex;
        private int _endIndex;
        private List<MeshTriangle> _adjacentTriangles = new List<MeshTriangle>();
        private CollapseDirection _direction = CollapseDirection.NotDefined;
        private double _collapseCost;
        #endregion

        public MeshEdge(int startIndex, int endIndex)
        {
            _startIndex = startIndex;
            _endIndex = endIndex;
        }

        #region Properties
        public int StartIndex
        {
            get { return _startIndex; }
        }

        public int EndIndex
        {
            get { return _endIndex; }
        }

        public List<MeshTriangle> AdjacentTriangles
        {
            get { return _adjacentTriangles; }
        }

        public CollapseDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public double CollapseCost
        {
            get { return _collapseCost; }
            set { _collapseCost = value; }
        }
        #endregion

        public bool HasVertex(int index)
        {
            return _startIndex == index || _endIndex == index;
        }

        public override bool Equals(object obj)
        {
            MeshEdge other = obj as MeshEdge;
            if (other == null) return false;
            return (_startIndex == other._startIndex && _endIndex == other._endIndex)
                || (_startIndex == other._endIndex && _endIndex == other._startIndex);
        }

        public override int GetHashCode()
        {
            // Symmetric, so an edge and its reverse hash alike.
            return _startIndex ^ _endIndex;
        }

        public override string ToString()
        {
            return "MeshEdge(" + _startIndex + ", " + _endIndex + ", " + _direction + ", cost " + _collapseCost + ")";
        }
    }
}
