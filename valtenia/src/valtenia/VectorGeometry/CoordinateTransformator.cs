namespace valtenia.VectorGeometry
{
    /// <summary>
    /// Changes coordinates given in one frame into the coordinates of the same points in another.
    /// </summary>
    public class CoordinateTransformator
    {
        #region Data member
        private CoordinateSystem _from;
        private CoordinateSystem _to;
        #endregion

        public CoordinateTransformator(CoordinateSystem from, CoordinateSystem to)
        {
            _from = from;
            _to = to;
        }

        /// <summary>
        /// The transformation back from the target frame to the source frame.
        /// </summary>
        public CoordinateTransformator GetInverseTransformation()
        {
            return new CoordinateTransformator(_to, _from);
        }

        /// <summary>
        /// Changes both points of the edge in place.
        /// </summary>
        public void Transform(Edge edge)
        {
            Transform(edge.StartPoint);
            Transform(edge.EndPoint);
        }

        /// <summary>
        /// Changes the three vertices of the triangle in place.
        /// </summary>
        public void Transform(Triangle triangle)
        {
            Transform(triangle.Vertex1);
            Transform(triangle.Vertex2);
            Transform(triangle.Vertex3);
        }

        private void Transform(Point p)
        {
            // First into world coordinates, then onto the axes of the target frame.
            Point world = _from.Origin + p.X * _from.XAxis.ToPoint() + p.Y * _from.YAxis.ToPoint() + p.Z * _from.ZAxis.ToPoint();
            Vector3d relative = new Vector3d(world - _to.Origin);
            p.X = Vector3d.Dot(relative, _to.XAxis);
            p.Y = Vector3d.Dot(relative, _to.YAxis);
            p.Z = Vector3d.Dot(relative, _to.ZAxis);
        }
    }
}
