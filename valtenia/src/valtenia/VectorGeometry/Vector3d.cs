using System;

namespace valtenia.VectorGeometry
{
    /// <summary>
    /// A vector in 3-space. Two vectors are equal when each component is equal within the
    /// epsilons of <see cref="Global"/>.
    /// </summary>
    public class Vector3d
    {
        #region Data member
        private double _x;
        private double _y;
        private double _z;
        private static Random _random = new Random();
        #endregion

        #region Constructors
        public Vector3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        /// <summary>
        /// The vector from the origin to the point.
        /// </summary>
        public Vector3d(Point p)
        {
            _x = p.X;
            _y = p.Y;
            _z = p.Z;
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

        public double Norm
        {
            get { return Math.Sqrt(_x * _x + _y * _y + _z * _z); }
        }
        #endregion

        /// <summary>
        /// Scales this vector in place to unit length and returns it.
        /// </summary>
        /// <exception cref="ArithmeticException">The vector has no length, so it has no direction.</exception>
        public Vector3d Normalize()
        {
            double norm = Norm;
            if (norm < double.Epsilon)
                throw new ArithmeticException("A zero vector can not be normalized.");
            _x /= norm;
            _y /= norm;
            _z /= norm;
            return this;
        }

        public Point ToPoint()
        {
            return new Point(_x, _y, _z);
        }

        public static Vector3d Cross(Vector3d a, Vector3d b)
        {
            return new Vector3d(a._y * b._z - a._z * b._y, a._z * b._x - a._x * b._z, a._x * b._y - a._y * b._x);
        }

        public static double Dot(Vector3d a, Vector3d b)
        {
            return a._x * b._x + a._y * b._y + a._z * b._z;
        }

        /// <summary>
        /// The triple product a . (b x c), the signed volume of the parallelepiped they span.
        /// </summary>
        public static double Triple(Vector3d a, Vector3d b, Vector3d c)
        {
            return Dot(a, Cross(b, c));
        }

        /// <summary>
        /// A vector whose components are drawn uniformly from [-1, 1).
        /// </summary>
        public static Vector3d RandomVector()
        {
            return new Vector3d(2 * _random.NextDouble() - 1, 2 * _random.NextDouble() - 1, 2 * _random.NextDouble() - 1);
        }

        #region Operators
        /// <summary>
        /// Compares the vectors as the points they lead to from the origin.
        /// </summary>
        public static bool operator ==(Vector3d left, Vector3d right)
        {
            if (left as object == right as object)
                return true;

            if (left as object == null || right as object == null)
                return false;

            return left.ToPoint() == right.ToPoint();
        }

        public static bool operator !=(Vector3d left, Vector3d right)
        {
            return !(left == right);
        }
        #endregion

        public override bool Equals(object obj)
        {
            return this == (obj as Vector3d);
        }

        public override int GetHashCode()
        {
            return ToPoint().GetHashCode();
        }
    }
}
