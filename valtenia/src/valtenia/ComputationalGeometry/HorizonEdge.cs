using valtenia.VectorGeometry;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// Undirected Edge of Polyhedrion along which it is incident on two adjacent facets
    /// </summary>
    internal class HorizonEdge
    {
        private Vertex _startVertex;
        private Vertex _endVertex;
        /// <summary>
        /// Slot 0 is the facet that built the edge and slot 1 is the neighbour across it, as the
        /// Facet HorizonEdge methods fill them.
        /// </summary>
        private Facet[] _incidentFacets = new Facet[2];

        internal HorizonEdge() { }

        internal HorizonEdge(Vertex startVertex, Vertex endVertex)
        {
            _startVertex = startVertex;
            _endVertex = endVertex;
        }

        #region Properties
        internal Vertex StartVertex
        {
            get { return _startVertex; }
            set { _startVertex = value; }
        }

        internal Vertex EndVertex
        {
            get { return _endVertex; }
            set { _endVertex = value; }
        }

        internal Facet[] IncidentFacets
        {
            get { return _incidentFacets; }
            set { _incidentFacets = value; }
        }
        #endregion

        public override int GetHashCode()
        {
            int hash1 = _startVertex.GetHashCode();
            int hash2 = _endVertex.GetHashCode();
            // XOR is symmetric, so an edge and its reverse hash alike, matching the undirected
            // equality below.
            return hash1 ^ hash2;
        }

        public override bool Equals(object obj)
        {
            return this == (HorizonEdge)obj;
        }

        public static bool operator ==(HorizonEdge left, HorizonEdge right)
        {
            if (left as object == right as object)
                return true;

            if (left as object == null || right as object == null)
                return false;

            if ((left._startVertex == right._startVertex) && (left._endVertex == right._endVertex))
                return true;

            // Reversed endpoints still match, so the direction of StartVertex and EndVertex is
            // ignored here.
            if ((left._startVertex == right._endVertex) && (left._endVertex == right._startVertex))
                return true;

            return false;
        }

        public static bool operator !=(HorizonEdge left, HorizonEdge right)
        {
           return !(left == right);
        }
    }
}
