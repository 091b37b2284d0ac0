using valtenia.VectorGeometry;
using System.Collections.Generic;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// Triangular hull face. Neighbour slot i shares the edge opposite vertex i+1, as the
    /// HorizonEdge methods pair them. The conflict list holds vertices that can see this face.
    /// </summary>
    internal class Facet
    {
        // Private Variables and Fields
        private Vertex _vertex1;
        private Vertex _vertex2;
        private Vertex _vertex3;
        private Facet[] _neighbours = new Facet[3];
        private List<Vertex> _pConflict = new List<Vertex>();

        private bool _isValid = true;

        internal Facet() { }
        internal Facet(Vertex vertex1, Vertex vertex2, Vertex vertex3)
        {
            this._vertex1 = vertex1;
            this._vertex2 = vertex2;
            this._vertex3 = vertex3;
        }

        internal Facet(Vertex vertex1, Vertex vertex2, Vertex vertex3, Facet neighbour1, Facet neighbour2, Facet neighbour3)
        {
            _vertex1 = vertex1;
            _vertex2 = vertex2;
            _vertex3 = vertex3;
            _neighbours[0] = neighbour1;
            _neighbours[1] = neighbour2;
            _neighbours[2] = neighbour3;
        }

        #region Properties
        internal bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        internal Vertex Vertex1
        {
            get { return _vertex1; }
            set { _vertex1 = value; }
        }

        internal Vertex Vertex2
        {
            get { return _vertex2; }
            set { _vertex2 = value; }
        }

        internal Vertex Vertex3
        {
            get { return _vertex3; }
            set { _vertex3 = value; }
        }

        internal Facet[] Neighbours
        {
            get { return _neighbours; }
            set { _neighbours = value; }
        }

        internal List<Vertex> ConflictVertices
        {
            get { return _pConflict; }
            set { _pConflict = value; }
        }
        #endregion

        public override int GetHashCode()
        {
            int hash1 = _vertex1.GetHashCode();
            int hash2 = _vertex2.GetHashCode();
            int hash3 = _vertex3.GetHashCode();

            // XOR ignores vertex order, so the three rotations of one face share a hash even
            // though == tells them apart. Equal faces still hash alike.
            return hash1 ^ hash2 ^ hash3;
        }

        public override bool Equals(object obj)
        {
            return (this == (Facet)obj);
        }

        public static bool operator ==(Facet left, Facet right)
        {
            if (left as object == right as object)
                return true;

            if (left as object == null || right as object == null)
                return false;

            // Vertices are compared by coordinates and by position, so (a,b,c) and (b,c,a) are not
            // equal.
            if (left._vertex1 != right._vertex1)
                return false;
            if (left._vertex2 != right._vertex2)
                return false;
            if (left._vertex3 != right._vertex3)
                return false;
            return true;
        }

        public static bool operator !=(Facet left, Facet right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Edge opposite vertex1, directed vertex2 to vertex3 to follow the face's winding. The
        /// facet across it is neighbours[0].
        /// </summary>
        internal HorizonEdge HorizonEdge1()
        {
            HorizonEdge hEdge = new HorizonEdge();
            hEdge.StartVertex = _vertex2;
            hEdge.EndVertex = _vertex3;
            hEdge.IncidentFacets[0] = this;
            hEdge.IncidentFacets[1] = _neighbours[0];
            return hEdge;
        }

        /// <summary>
        /// Edge opposite vertex2, paired with neighbours[1].
        /// </summary>
        internal HorizonEdge HorizonEdge2()
        {
            HorizonEdge hEdge = new HorizonEdge();
            hEdge.StartVertex = _vertex3;
            hEdge.EndVertex = _vertex1;
            hEdge.IncidentFacets[0] = this;
            hEdge.IncidentFacets[1] = _neighbours[1];
            return hEdge;
        }

        internal HorizonEdge HorizonEdge3()
        {
            HorizonEdge hEdge = new HorizonEdge();
            hEdge.StartVertex = _vertex1;
            hEdge.EndVertex = _vertex2;
            hEdge.IncidentFacets[0] = this;
            hEdge.IncidentFacets[1] = _neighbours[2];
            return hEdge;
        }

        internal bool IsVisibleFromVertex(Vertex vertex)
        {
            // Coplanar points give zero and count as not visible, so only a point strictly on the
            // negative side sees the face.
            double orientation = Predicate.Orient3d_exact(_vertex1.Point, _vertex2.Point, _vertex3.Point, vertex.Point);
            return (orientation < 0);
        }

        internal Triangle ToTriangle()
        {
            return new Triangle(_vertex1.Point, _vertex2.Point, _vertex3.Point);
        }
    }
}
