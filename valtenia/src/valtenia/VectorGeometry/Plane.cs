namespace valtenia.VectorGeometry
{
    /// <summary>
    /// A plane through a point, given by its normal.
    /// </summary>
    public class Plane
    {
        #region Data member
        private Point _origin;
        private Vector3d _normal;
        #endregion

        /// <summary>
        /// Both arguments are stored as given; the normal is neither normalized nor checked for
        /// zero length.
        /// </summary>
        public Plane(Point origin, Vector3d normal)
        {
            _origin = origin;
            _normal = normal;
        }

        #region Properties
        public Point Origin
        {
            get { return _origin; }
        }

        public Vector3d Normal
        {
            get { return _normal; }
        }
        #endregion
    }
}
