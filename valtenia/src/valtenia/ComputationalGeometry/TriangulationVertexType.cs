namespace valtenia.ComputationalGeometry
{
    internal enum TriangulationVertexType
    {
        /// <summary>
        /// Triangulation boundary points.
        /// </summary>
        Boundary,
        /// <summary>
        /// Triangulation points.
        /// </summary>
        Triangulation,
        /// <summary>
        /// Triangulation constraint points.
        /// </summary>
        Constraint
    }
}
