using System;

namespace valtenia.VectorGeometry
{
    /// <summary>
    /// A right-handed Cartesian frame: an origin and three orthonormal axes.
    /// </summary>
    public class CoordinateSystem
    {
        #region Data member
        private Point _origin;
        private Vector3d _xAxis;
        private Vector3d _yAxis;
        private Vector3d _zAxis;
        #endregion

        #region Constructors
        private CoordinateSystem(Point origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            _origin = origin;
            _xAxis = xAxis;
            _yAxis = yAxis;
            _zAxis = zAxis;
        }

        /// <summary>
        /// The frame with its origin on the plane and its Z axis along the plane's normal; X and Y
        /// lie in the plane.
        /// </summary>
        public CoordinateSystem(Plane plane)
        {
            _origin = plane.Origin.DeepCopy();
            Vector3d normal = plane.Normal;
            _zAxis = new Vector3d(normal.X, normal.Y, normal.Z).Normalize();
            // Any axis that is not nearly parallel to the normal gives an X axis in the plane.
            Vector3d helper = Math.Abs(_zAxis.X) < 0.9 ? new Vector3d(1, 0, 0) : new Vector3d(0, 1, 0);
            _xAxis = Vector3d.Cross(helper, _zAxis).Normalize();
            _yAxis = Vector3d.Cross(_zAxis, _xAxis);
        }
        #endregion

        #region Properties
        public Point Origin
        {
            get { return _origin; }
        }

        public Vector3d XAxis
        {
            get { return _xAxis; }
        }

        public Vector3d YAxis
        {
            get { return _yAxis; }
        }

        public Vector3d ZAxis
        {
            get { return _zAxis; }
        }
        #endregion

        /// <summary>
        /// The world frame: origin (0,0,0) and the unit axes.
        /// </summary>
        public static CoordinateSystem Global()
        {
            return new CoordinateSystem(new Point(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1));
        }
    }
}
