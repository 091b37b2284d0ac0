using System.Collections.Generic;
using valtenia.VectorGeometry;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// A vertex of a <see cref="Mesh"/>: its position and the triangles that use it.
    /// </summary>
    public class MeshVertex
    {
        #region Data member
        private Point _position;
        private List<MeshTriangle> _incidentTriangles = new List<MeshTriangle>();
        /// <summary>
        /// Set once the mesh deleted the vertex; its index stays taken.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// A preserved vertex is never deleted by a mesh reduction.
        /// </summary>
        private bool _preserveVertex;
        #endregion

        public MeshVertex(Point position)
        {
            _position = position;
        }

        #region Properties
        public Point Position
        {
            get { return _position; }
        }

        public List<MeshTriangle> IncidentTriangles
        {
            get { return _incidentTriangles; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
            set { _isDisposed = value; }
        }
        #endregion

        public void SetPreserveVertex(bool preserveVertex)
        {
            _preserveVertex = preserveVertex;
        }

        public bool GetPreserveVertex()
        {
            return _preserveVertex;
        }
    }
}
