using System.Collections.Generic;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// The triangles of a <see cref="Mesh"/>, each stored under itself.
    /// </summary>
    public class MeshTriangleList : Dictionary<MeshTriangle, MeshTriangle>
    {
        /// <summary>
        /// Stores a new triangle and returns it; for a triangle already held, raises the
        /// multiplicity of the one held and returns that one.
        /// </summary>
        public MeshTriangle Add(MeshTriangle meshTriangle)
        {
            MeshTriangle held;
            if (TryGetValue(meshTriangle, out held))
            {
                held.IncreaseMultiplicity();
                return held;
            }
            Add(meshTriangle, meshTriangle);
            return meshTriangle;
        }
    }
}
