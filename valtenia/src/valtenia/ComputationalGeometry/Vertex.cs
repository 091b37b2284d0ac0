using valtenia.VectorGeometry;
using System.Collections.Generic;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// Hull point wrapper. Equality and hashing follow the coordinates, not the instance.
    /// </summary>
    internal class Vertex
    {
        // Private Variables or Fields
        private Point _point;
        /// <summary>
        /// Defaults to false, unlike Facet.IsValid.
        /// </summary>
        private bool _isValid;
        private List<Facet> _fConflict = new List<Facet>();

        public Vertex() { }

        internal Vertex(Point point)
        {
            _point = point;
        }

        #region Properties
        internal Point Point
        {
            get { return _point; }
            set { _point = value; }
        }

        internal List<Facet> ConflictFacets
        {
            get { return _fConflict; }
            set { _fConflict = value; }
        }

        internal bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }
        #endregion

        public override int GetHashCode()
        {
            // This stays consistent with == only if Point hashes equal coordinates alike.
            return _point.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this == (Vertex)obj;
        }

        public static bool operator ==(Vertex left, Vertex right)
        {
            if (left as object == right as object)
                return true;

            if (left as object == null || right as object == null)
                return false;

            // Exact double comparison with no tolerance, so nearly coincident points stay
            // distinct. A NaN coordinate makes two separate instances unequal.
            if (left._point.X != right._point.X)
                return false;
            if (left._point.Y != right._point.Y)
                return false;
            if (left._point.Z != right._point.Z)
                return false;
            return true;
        }

        public static bool operator !=(Vertex left, Vertex right)
        {
            return !(left == right);
        }
    }
}
