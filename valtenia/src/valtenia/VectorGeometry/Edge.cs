using System;

namespace valtenia.VectorGeometry
{
    /// <summary>
    /// A straight segment from a start point to an end point. Edges are ordered by their
    /// coordinates, start point first, so a sorted collection keeps distinct segments apart.
    /// </summary>
    public class Edge : IComparable<Edge>
    {
        /// <summary>
        /// Whether an edge is still to be placed (IN) or already placed (OUT) by a walk over edges.
        /// </summary>
        public enum EdgeStatus
        {
            IN,
            OUT
        }

        #region Data member
        private Point _startPoint;
        private Point _endPoint;
        private EdgeStatus _status = EdgeStatus.IN;
        #endregion

        #region Constructors
        public Edge()
        {
        }

        public Edge(Point startPoint, Point endPoint)
        {
            _startPoint = startPoint;
            _endPoint = endPoint;
        }
        #endregion

        #region Properties
        public Point StartPoint
        {
            get { return _startPoint; }
            set { _startPoint = value; }
        }

        public Point EndPoint
        {
            get { return _endPoint; }
            set { _endPoint = value; }
        }

        public EdgeStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public double Length
        {
            get { return _startPoint.DistanceTo(_endPoint); }
        }
        #endregion

        /// <summary>
        /// Rounds both points in place to the given number of decimals.
        /// </summary>
        public void Round(int decimals)
        {
            _startPoint.Round(decimals);
            _endPoint.Round(decimals);
        }

        public void SwapPoints()
        {
            Point swap = _startPoint;
            _startPoint = _endPoint;
            _endPoint = swap;
        }

        /// <summary>
        /// Orders the two points by their coordinates, so the same segment gives the same edge
        /// whichever way round it was given.
        /// </summary>
        public void SwapSort()
        {
            if (ComparePoints(_startPoint, _endPoint) > 0)
                SwapPoints();
        }

        public Edge DeepCopy()
        {
            Edge copy = new Edge(_startPoint.DeepCopy(), _endPoint.DeepCopy());
            copy._status = _status;
            return copy;
        }

        /// <summary>
        /// True when the point lies on the segment, within the absolute epsilon of <see cref="Global"/>.
        /// </summary>
        public bool Contains(Point p)
        {
            return p.DistanceTo(this) <= Global.AbsoluteEpsilon;
        }

        /// <summary>
        /// The line through the start point along the edge.
        /// </summary>
        public Line ToLine()
        {
            return new Line(_startPoint, new Vector3d(_endPoint - _startPoint));
        }

        public int CompareTo(Edge other)
        {
            int result = ComparePoints(_startPoint, other._startPoint);
            if (result != 0) return result;
            return ComparePoints(_endPoint, other._endPoint);
        }

        /// <summary>
        /// Orders points by X, then Y, then Z.
        /// </summary>
        private static int ComparePoints(Point a, Point b)
        {
            int result = a.X.CompareTo(b.X);
            if (result != 0) return result;
            result = a.Y.CompareTo(b.Y);
            if (result != 0) return result;
            return a.Z.CompareTo(b.Z);
        }
    }
}
