using System.Collections.Generic;
using valtenia.VectorGeometry;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// Files edges under both of their points, so the edges meeting at a point are found from it.
    /// The caller rounds the points first, so equal coordinates find each other.
    /// </summary>
    internal class EndpointEdgeMap
    {
        private Dictionary<Point, List<Edge>> _edgesAtPoint = new Dictionary<Point, List<Edge>>();

        internal void AddEdge(Edge edge)
        {
            File(edge.StartPoint, edge);
            File(edge.EndPoint, edge);
        }

        /// <summary>
        /// The edges filed under the point; empty for a point with none.
        /// </summary>
        internal List<Edge> this[Point point]
        {
            get
            {
                List<Edge> edges;
                if (_edgesAtPoint.TryGetValue(point, out edges)) return edges;
                return new List<Edge>();
            }
        }

        private void File(Point point, Edge edge)
        {
            List<Edge> edges;
            if (!_edgesAtPoint.TryGetValue(point, out edges))
            {
                // A copy is the key, so an edge's point changed later can't move the entry.
                edges = new List<Edge>();
                _edgesAtPoint.Add(point.DeepCopy(), edges);
            }
            edges.Add(edge);
        }
    }
}
