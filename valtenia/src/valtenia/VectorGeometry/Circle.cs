namespace valtenia.VectorGeometry
{
    /// <summary>
    /// A circle in 3-space: a center, a radius and the normal of its plane.
    /// </summary>
    public class Circle
    {
        #region Data member
        private Point _center;
        private double _radius;
        private Vector3d _normal;
        #endregion

        #region Constructors
        public Circle(Point center, double radius, Vector3d normal)
        {
            _center = center;
            _radius = radius;
            _normal = normal;
        }

        /// <summary>
        /// The circle through three points. Collinear points have none: its center is not finite.
        /// </summary>
        public Circle(Point a, Point b, Point c)
        {
            Vector3d ab = new Vector3d(b - a);
            Vector3d ac = new Vector3d(c - a);
            Vector3d normal = Vector3d.Cross(ab, ac);
            double abSquared = Vector3d.Dot(ab, ab);
            double acSquared = Vector3d.Dot(ac, ac);
            double denominator = 2 * Vector3d.Dot(normal, normal);
            // The center relative to a is (|ac|^2 (n x ab) + |ab|^2 (ac x n)) / (2 |n|^2), n = ab x ac.
            Point toCenter = (acSquared / denominator) * Vector3d.Cross(normal, ab).ToPoint()
                + (abSquared / denominator) * Vector3d.Cross(ac, normal).ToPoint();
            _center = a + toCenter;
            _radius = new Vector3d(toCenter).Norm;
            _normal = normal;
        }
        #endregion

        #region Properties
        public Point Center
        {
            get { return _center; }
        }

        public double Radius
        {
            get { return _radius; }
        }

        public Vector3d Normal
        {
            get { return _normal; }
        }
        #endregion
    }
}
