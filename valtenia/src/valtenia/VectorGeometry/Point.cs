using System;

namespace valtenia.VectorGeometry
{
    /// <summary>
    /// A point in 3-space. Two points are equal when each coordinate is equal within the epsilons
    /// of <see cref="Global"/>.
    /// </summary>
    public class Point
    {
        #region Data member
        private double _x;
        private double _y;
        private double _z;
        #endregion

        #region Constructors
        public Point(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }
        #endregion

        #region Properties
        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public double Z
        {
            get { return _z; }
            set { _z = value; }
        }
        #endregion

        /// <summary>
        /// Point is mutable through its setters and Round, so a copy is needed wherever a position
        /// must not change along with a shared instance.
        /// </summary>
        public Point DeepCopy()
        {
            return new Point(_x, _y, _z);
        }

        public double DistanceTo(Point p)
        {
            double dx = p._x - _x;
            double dy = p._y - _y;
            double dz = p._z - _z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Distance to the nearest point of the segment; a zero-length edge is its start point.
        /// </summary>
        public double DistanceTo(Edge edge)
        {
            // t is where this point projects onto the line, as a fraction of the edge. For the
            // edge (0,0,0)-(2,0,0) and the point (3,1,0), t = 6 / 4 = 1.5, which is clamped to 1,
            // giving a distance of sqrt(2) to (2,0,0).
            Vector3d direction = new Vector3d(edge.EndPoint - edge.StartPoint);
            double lengthSquared = Vector3d.Dot(direction, direction);
            // This is an exact zero test, so an edge that is merely very short still goes through
            // the division.
            if (lengthSquared == 0) return DistanceTo(edge.StartPoint);
            double t = Vector3d.Dot(new Vector3d(this - edge.StartPoint), direction) / lengthSquared;
            // Clamping to [0, 1] keeps the nearest point on the segment rather than on the
            // infinite line.
            t = Math.Max(0, Math.Min(1, t));
            return DistanceTo(edge.StartPoint + t * direction.ToPoint());
        }

        /// <summary>
        /// Rounds the coordinates in place to the given number of decimals.
        /// </summary>
        internal void Round(int decimals)
        {
            // Math.Round rounds midpoints to even by default, so 0.5 with no decimals gives 0. The
            // decimals must lie in 0..15.
            _x = Math.Round(_x, decimals);
            _y = Math.Round(_y, decimals);
            _z = Math.Round(_z, decimals);
        }

        #region Operators
        public static Point operator +(Point left, Point right)
        {
            return new Point(left._x + right._x, left._y + right._y, left._z + right._z);
        }

        public static Point operator -(Point left, Point right)
        {
            return new Point(left._x - right._x, left._y - right._y, left._z - right._z);
        }

        public static Point operator *(double factor, Point p)
        {
            return new Point(factor * p._x, factor * p._y, factor * p._z);
        }

        /// <summary>
        /// Equality within an epsilon is not transitive: a~b and b~c do not make a~c.
        /// </summary>
        public static bool operator ==(Point left, Point right)
        {
            if (left as object == right as object)
                return true;

            // The casts to object make these reference comparisons, so the operator does not call
            // itself.
            if (left as object == null || right as object == null)
                return false;

            return Global.AreEqual(left._x, right._x) && Global.AreEqual(left._y, right._y) && Global.AreEqual(left._z, right._z);
        }

        public static bool operator !=(Point left, Point right)
        {
            return !(left == right);
        }
        #endregion

        public override bool Equals(object obj)
        {
            return this == (obj as Point);
        }

        public override int GetHashCode()
        {
            // Adding zero turns -0.0 into 0.0, so the two zeros that compare equal hash alike.
            return (_x + 0.0).GetHashCode() ^ ((_y + 0.0).GetHashCode() * 397) ^ ((_z + 0.0).GetHashCode() * 7919);
        }

        public override string ToString()
        {
            // Concatenating a double uses the current culture, so the decimal separator may be a
            // comma.
            return "(" + _x + ", " + _y + ", " + _z + ")";
        }
    }
}
