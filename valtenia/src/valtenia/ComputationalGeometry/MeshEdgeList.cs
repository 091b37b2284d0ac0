using System.Collections.Generic;

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// The edges of a <see cref="Mesh"/>, each stored under itself.
    /// </summary>
    public class MeshEdgeList : Dictionary<MeshEdge, MeshEdge>
    {
        /// <summary>
        /// Returns the edge already held, or stores and returns the new one.
        /// </summary>
        public MeshEdge Add(MeshEdge meshEdge)
        {
            MeshEdge held;
            if (TryGetValue(meshEdge, out held)) return held;
            Add(meshEdge, meshEdge);
            return meshEdge;
        }
    }
}
