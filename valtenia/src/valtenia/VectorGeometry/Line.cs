namespace valtenia.VectorGeometry
{
    /// <summary>
    /// A line through a point along a direction.
    /// </summary>
    public class Line
    {
        #region Data member
        private Point _point;
        private Vector3d _direction;
        #endregion

        public Line(Point point, Vector3d direction)
        {
            _point = point;
            _direction = direction;
        }

        /// <summary>
        /// The same line, starting at point + direction and running back.
        /// </summary>
        public Line Invert()
        {
            return new Line(_point + _direction.ToPoint(), new Vector3d(-_direction.X, -_direction.Y, -_direction.Z));
        }

        /// <summary>
        /// Intersects the projections of both lines onto the XY plane. The point returned lies on
        /// this line; null when the two are parallel in XY.
        /// </summary>
        public Point IntersectXY(Line other)
        {
            double denominator = _direction.X * other._direction.Y - _direction.Y * other._direction.X;
            if (denominator == 0) return null;
            double dx = other._point.X - _point.X;
            double dy = other._point.Y - _point.Y;
            double t = (dx * other._direction.Y - dy * other._direction.X) / denominator;
            return _point + t * _direction.ToPoint();
        }
    }
}
