using System;
using System.Collections.Generic;

namespace valtenia.VectorGeometry
{
    /// <summary>
    /// A triangle of three points, oriented Vertex1, Vertex2, Vertex3.
    /// </summary>
    public class Triangle
    {
        #region Data member
        private Point _vertex1;
        private Point _vertex2;
        private Point _vertex3;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a triangle of non-zero area.
        /// </summary>
        /// <exception cref="ArgumentException">The three points do not span a triangle.</exception>
        public Triangle(Point vertex1, Point vertex2, Point vertex3) : this(vertex1, vertex2, vertex3, true)
        {
        }

        /// <summary>
        /// Creates a triangle; with checkDegenerate false a triangle of zero area is accepted too.
        /// </summary>
        public Triangle(Point vertex1, Point vertex2, Point vertex3, bool checkDegenerate)
        {
            _vertex1 = vertex1;
            _vertex2 = vertex2;
            _vertex3 = vertex3;
            if (checkDegenerate && NormalVector.Norm < Global.AbsoluteEpsilon)
                throw new ArgumentException("The points " + ToString() + " do not span a triangle.");
        }
        #endregion

        #region Properties
        public Point Vertex1
        {
            get { return _vertex1; }
        }

        public Point Vertex2
        {
            get { return _vertex2; }
        }

        public Point Vertex3
        {
            get { return _vertex3; }
        }

        /// <summary>
        /// (Vertex2 - Vertex1) x (Vertex3 - Vertex1), not normalised: its length is twice the area.
        /// </summary>
        public Vector3d NormalVector
        {
            get { return Vector3d.Cross(new Vector3d(_vertex2 - _vertex1), new Vector3d(_vertex3 - _vertex1)); }
        }

        public double MinimumX
        {
            get { return Math.Min(_vertex1.X, Math.Min(_vertex2.X, _vertex3.X)); }
        }

        public double MaximumX
        {
            get { return Math.Max(_vertex1.X, Math.Max(_vertex2.X, _vertex3.X)); }
        }

        public double MinimumY
        {
            get { return Math.Min(_vertex1.Y, Math.Min(_vertex2.Y, _vertex3.Y)); }
        }

        public double MaximumY
        {
            get { return Math.Max(_vertex1.Y, Math.Max(_vertex2.Y, _vertex3.Y)); }
        }

        /// <summary>
        /// The sides Vertex1-Vertex2, Vertex2-Vertex3 and Vertex3-Vertex1.
        /// </summary>
        public List<Edge> Edges
        {
            get { return new List<Edge> { new Edge(_vertex1, _vertex2), new Edge(_vertex2, _vertex3), new Edge(_vertex3, _vertex1) }; }
        }

        public PointSet Vertices
        {
            get { return new PointSet { _vertex1, _vertex2, _vertex3 }; }
        }
        #endregion

        /// <summary>
        /// Rounds the three vertices in place to the given number of decimals.
        /// </summary>
        public void Round(int decimals)
        {
            _vertex1.Round(decimals);
            _vertex2.Round(decimals);
            _vertex3.Round(decimals);
        }

        public Triangle DeepCopy()
        {
            return new Triangle(_vertex1.DeepCopy(), _vertex2.DeepCopy(), _vertex3.DeepCopy(), false);
        }

        public override string ToString()
        {
            return "Triangle(" + _vertex1 + ", " + _vertex2 + ", " + _vertex3 + ")";
        }
    }
}
