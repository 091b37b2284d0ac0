#region Using Statements

using System;
using System.Collections.Generic;
using System.ComponentModel;
using PointOrdering;
using valtenia.VectorGeometry;

#endregion

namespace valtenia.ComputationalGeometry
{
    /// <summary>
    /// A mesh in the mathematical sense is a discretization of a manifold. This class
    /// implements a set of discrete vertices, edges, and triangles, interpreted as
    /// a polygonal approximaton of 2-manifold in 3-space.
    /// </summary>
    [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
    [Serializable]
    public class Mesh
    {
        #region Data member
        /// <summary>
        /// Internal data member that stores all the different points on corners of triangles
        /// By the virtue of indexing the vertices, redundant points on several triangles 
        /// with the same coordinates are united and the space is saved, especially when the
        /// mesh is being deformed, e.g. extruded.
        /// </summary>
        List<MeshVertex> _meshVertices;
        /// <summary>
        /// These triangles are key'ed by .NET HashTable. Because MeshTriangle's
        /// GetHashCode() and Equal are overriden, we can search for an arbitrary 
        /// MeshTriangle as long as the indices of its correponding MeshVertices are found.
        /// </summary>
        MeshTriangleList _meshTriangles;
        /// <summary>
        /// Stores all mesh edges, which are not triangle edges necessarily, but 
        /// the edges of the polygons on the mesh surface. (See MeshEdges for more info)
        /// </summary>
        MeshEdgeList _meshEdges;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a mesh.
        /// </summary>
        public Mesh()
        {
            // The license is checked before any state is created, so an unlicensed caller gets no
            // instance.
            LicenseManager.Validate(typeof(Mesh));
            _meshVertices = new List<MeshVertex>();
            _meshTriangles = new MeshTriangleList();
            _meshEdges = new MeshEdgeList();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the vertices.
        /// </summary>
        /// <value>The vertices.</value>
        public List<MeshVertex> MeshVertices
        {
            get { return _meshVertices; }
        }

        /// <summary>
        /// Gets the triangles.
        /// </summary>
        /// <value>The triangles.</value>
        public MeshTriangleList MeshTriangles
        {
            get { return _meshTriangles; }
        }

        /// <summary>
        /// Gets the edges.
        /// </summary>
        /// <value>The edges.</value>
        public MeshEdgeList MeshEdges
        {
            get { return _meshEdges; }
        }
        #endregion

        #region Public Mesh Functions

        /// <summary>
        /// Builds the mesh from a list of unordered triangles. 
        /// </summary>
        /// <param name="unorderedTriangles">Unordered triangles.</param>
        /// <param name="includeDegenerateTriangles">flag that specifies whether to include degenerate triangles into mesh</param>
        /// <param name="relevantDecimals"></param>
        public void BuildMesh(List<Triangle> unorderedTriangles, int relevantDecimals, bool includeDegenerateTriangles)
        {
            // Building always starts from empty lists, so any earlier mesh content and its indices
            // are discarded.
            _meshVertices = new List<MeshVertex>();
            _meshTriangles = new MeshTriangleList();
            _meshEdges = new MeshEdgeList();
            
            PointSet meshPoints = new PointSet();
            try
            {
                //Round the triangle list
                for (int i = 0; i < unorderedTriangles.Count; i++)
                {
                    // Round the triangle list so that they fit to the discretization
                    // given by decimals.
                    unorderedTriangles[i].Round(relevantDecimals);

                    // Add copies of the triangle vertices to the mesh points.
                    meshPoints.Add(unorderedTriangles[i].Vertex1.DeepCopy());
                    meshPoints.Add(unorderedTriangles[i].Vertex2.DeepCopy());
                    meshPoints.Add(unorderedTriangles[i].Vertex3.DeepCopy());
                }

                // Make sure that we do not need to do an approximative comparison
                // when scanning the list for multiple points.
                Global.SuspendEpsilon(0,0);
                // Remove multiple vertices
                meshPoints.RemoveMultiplePoints3d();
                // Convert it to a sorted list
                List<Point> sortedMeshPoints = meshPoints.ToList();

                // Add verteces to the mesh from sorted list
                for (int i = 0; i < sortedMeshPoints.Count; i++)
                {
                    // The index of each MeshVertex equals its position in sortedMeshPoints.
                    // Triangles and edges refer to vertices by this index, so the two lists must
                    // never be reordered relative to each other.
                    _meshVertices.Add(new MeshVertex(sortedMeshPoints[i]));
                }

                // Build the mesh data structure with indexed vertices 
                // and the list of triangles
                for (int i = 0; i < unorderedTriangles.Count; i++)
                {
                    // A binary search is used, because the points were sorted before. 
                    // Hence the search time is diminished.

                    // searched indices:
                    int it1 = sortedMeshPoints.BinarySearch(unorderedTriangles[i].Vertex1, new PointComparer());
                    int it2 = sortedMeshPoints.BinarySearch(unorderedTriangles[i].Vertex2, new PointComparer());
                    int it3 = sortedMeshPoints.BinarySearch(unorderedTriangles[i].Vertex3, new PointComparer());

                    if (it1 < 0) throw new Exception("Vertex 1 of a triangle is not included in the mesh vertex list!");
                    if (it2 < 0) throw new Exception("Vertex 2 of a triangle is not included in the mesh vertex list!");
                    if (it3 < 0) throw new Exception("Vertex 3 of a triangle is not included in the mesh vertex list!");
                    
                    MeshTriangle meshTriangle = new MeshTriangle(it1, it2, it3);
                    
                    // Exclude degenerated triangles unless they are requested. Rounding may
                    // make vertices of a triangle coincide.
                    if ( includeDegenerateTriangles || !meshTriangle.IsDegenerate())
                    {
                        // Triangles are equal when their vertex indices are equal, so a triangle
                        // repeated in the input is stored once. Its repeat is silently skipped and
                        // adds no second incidence or adjacency.
                        if ( ! _meshTriangles.ContainsKey(meshTriangle)) 
                        {
                            // Add a triangle to the list of mesh triangles
                            UpdateMeshTriangleNormalVector(meshTriangle);
                            _meshVertices[it1].IncidentTriangles.Add(meshTriangle);
                            _meshVertices[it2].IncidentTriangles.Add(meshTriangle);
                            _meshVertices[it3].IncidentTriangles.Add(meshTriangle);

                            // Add edges specific to this mesh triangle (either new mesh edges or references to existing ones)
                            MeshEdge meshEdge12 = _meshEdges.Add(new MeshEdge(it1, it2));
                            MeshEdge meshEdge23 = _meshEdges.Add(new MeshEdge(it2, it3));
                            MeshEdge meshEdge31 = _meshEdges.Add(new MeshEdge(it3, it1));

                            // Add the triangle to the edges' lists of adjacent triangles
                            meshEdge12.AdjacentTriangles.Add(meshTriangle);
                            meshEdge23.AdjacentTriangles.Add(meshTriangle);
                            meshEdge31.AdjacentTriangles.Add(meshTriangle);

                            // Give the triangle a list of edge references
                            meshTriangle.MeshEdges[0] = meshEdge12;
                            meshTriangle.MeshEdges[1] = meshEdge23;
                            meshTriangle.MeshEdges[2] = meshEdge31;

                            // Add our specially constructed triangle to the mesh triangle data
                            _meshTriangles.Add(meshTriangle);

                        }
                    }
                }
                // Exact comparison must be switched off again on both the normal path and the
                // failure path. Otherwise the global epsilon setting stays suspended for all later
                // geometry code.
                Global.ResumeEpsilon();
            }
            catch
            {
                // Restore the epsilon before rethrowing, so an invalid triangle does not leave
                // global comparison tolerance disabled.
                Global.ResumeEpsilon();
                throw;
            }
        }

        /// <summary>
        /// Gets the active points of the triangles, i.e. the points that are really in use.
        /// </summary>
        /// <returns>A list containing the active mesh vertices</returns>
        public List<MeshVertex> GetActiveMeshVertices()
        {
            // A SortedList keyed by index removes shared corners and returns vertices in ascending
            // index order. Disposed vertices no longer used by any triangle are left out.
            SortedList<int, MeshVertex> result = new SortedList<int, MeshVertex>();
            foreach (KeyValuePair<MeshTriangle, MeshTriangle> kvp in _meshTriangles)
            {
                MeshTriangle meshTriangle = kvp.Key;
                if (!result.ContainsKey(meshTriangle.MeshVertexIndices[0])) result.Add(meshTriangle.MeshVertexIndices[0], _meshVertices[meshTriangle.MeshVertexIndices[0]]);
                if (!result.ContainsKey(meshTriangle.MeshVertexIndices[1])) result.Add(meshTriangle.MeshVertexIndices[1], _meshVertices[meshTriangle.MeshVertexIndices[1]]);
                if (!result.ContainsKey(meshTriangle.MeshVertexIndices[2])) result.Add(meshTriangle.MeshVertexIndices[2], _meshVertices[meshTriangle.MeshVertexIndices[2]]);
            }
            return new List<MeshVertex>(result.Values);
        }

        /// <summary>
        /// Gets the boundary edges.
        /// </summary>
        /// <returns></returns>
        public List<MeshEdge> GetMeshBoundaryEdges()
        {
            List<MeshEdge> result = new List<MeshEdge>();
            foreach (KeyValuePair<MeshEdge, MeshEdge> kvp in _meshEdges)
            {
                // An edge with one adjacent triangle is on the rim. Edges with three or more
                // triangles are not boundary edges here.
                if (kvp.Value.AdjacentTriangles.Count < 2) result.Add(kvp.Value);
            }
            return result;
        }

        /// <summary>
        /// Deletes the multiple triangles.
        /// </summary>
        /// <returns></returns>
        public List<MeshTriangle> DeleteMultipleTriangles()
        {
            List<MeshTriangle> multipleTriangles = new List<MeshTriangle>();
            foreach (MeshTriangle meshTriangle in _meshTriangles.Keys)
            {
                // Only triangles with a multiplicity above one are collected, before any adjacency
                // is changed, so the enumeration is not disturbed.
                if (meshTriangle.GetMultiplicity() > 1)
                {
                    multipleTriangles.Add(meshTriangle);
                }
            }
            for (int i = 0; i < multipleTriangles.Count; i++)
            {
                // Each pass removes the triangle from its three edges and its three vertices. The
                // triangle stays in _meshTriangles and is returned to the caller.
                for (int j = 0; j < multipleTriangles[i].GetMultiplicity(); j++)
                {
                    multipleTriangles[i].MeshEdges[0].AdjacentTriangles.Remove(multipleTriangles[i]);
                    multipleTriangles[i].MeshEdges[1].AdjacentTriangles.Remove(multipleTriangles[i]);
                    multipleTriangles[i].MeshEdges[2].AdjacentTriangles.Remove(multipleTriangles[i]);

                    this.MeshVertices[multipleTriangles[i].MeshVertexIndices[0]].IncidentTriangles.Remove(multipleTriangles[i]);
                    this.MeshVertices[multipleTriangles[i].MeshVertexIndices[1]].IncidentTriangles.Remove(multipleTriangles[i]);
                    this.MeshVertices[multipleTriangles[i].MeshVertexIndices[2]].IncidentTriangles.Remove(multipleTriangles[i]);
                }
                multipleTriangles[i].SetDerivationLevel(1);
            }
            return multipleTriangles;
        }

        /// <summary>
        /// Deletes a point while at the same time deleting all the incident triangles and 
        /// edges.
        /// </summary>
        /// <param name="index">The index of the point.</param>
        /// <returns>Boundary edges that may be added because of the deletion.</returns>
        public List<MeshEdge> DeleteVertex(int index)
        {
            MeshVertex meshVertexToDelete = _meshVertices[index];
            if (meshVertexToDelete.IsDisposed)
            {
                throw new ArgumentException("Mesh.DeleteVertex: tried to delete meshVertex " + index +" while IsDisposed = true!");
            }
            if (meshVertexToDelete.IncidentTriangles.Count == 0)
            {
                throw new ArgumentException("Mesh.DeleteVertex: Trying to delete isolated triangle no. " + index+ "while in fact IncidentTriangles.Count == 0!");
            }
            List<MeshEdge> addedBoundaryEdges = new List<MeshEdge>();
            // The loop runs backwards because each pass removes the current triangle from
            // IncidentTriangles, which shifts later entries.
            for (int i = meshVertexToDelete.IncidentTriangles.Count - 1; i >= 0; i--)
            {
                MeshTriangle meshTriangle = meshVertexToDelete.IncidentTriangles[i];
                if (!meshTriangle.HasVertex(index)) throw new Exception("Mesh.DeleteVertex: Trying to delete a vertex from a triangle without the point!");
                _meshTriangles.Remove(meshTriangle);
                if (!_meshVertices[meshTriangle.MeshVertexIndices[0]].IncidentTriangles.Remove(meshTriangle)) throw new Exception("Mesh.DeleteVertex: Could not remove triangle from the IncidentTriangles list of vertex " + meshTriangle.MeshVertexIndices[0]);
                if (!_meshVertices[meshTriangle.MeshVertexIndices[1]].IncidentTriangles.Remove(meshTriangle)) throw new Exception("Mesh.DeleteVertex: Could not remove triangle from the IncidentTriangles list of vertex " + meshTriangle.MeshVertexIndices[1]);
                if (!_meshVertices[meshTriangle.MeshVertexIndices[2]].IncidentTriangles.Remove(meshTriangle)) throw new Exception("Mesh.DeleteVertex: Could not remove triangle from the IncidentTriangles list of vertex " + meshTriangle.MeshVertexIndices[2]);

                for (int j = 0; j < 3; j++)
                {
                    MeshEdge edge = meshTriangle.MeshEdges[j];
                    // An edge through the deleted vertex disappears with it. Any other side of a
                    // removed triangle loses that triangle and becomes part of the hole's rim.
                    if (edge.HasVertex(index))
                    {
                        // If the edge consists of 'index', remove it from the edge list.
                        // No need to update the adjacent triangles list.
                        _meshEdges.Remove(edge);
                    }
                    else
                    {
                        // Otherwise, remove 'meshTriangle' from the edge's adjacent triangle 
                        // list.
                        if (!edge.AdjacentTriangles.Remove(meshTriangle)) throw new Exception("Mesh.DeleteVertex: Could not remove triangle from the edge's triangle list!");
                        // An edge can be listed here and also be removed from _meshEdges just
                        // below when no triangle is left on it. CollapseEdge still uses it as a
                        // rim segment.
                        addedBoundaryEdges.Add(edge);
                        // Remove edges that have no triangle list.
                        if (edge.AdjacentTriangles.Count == 0)
                        {
                            _meshEdges.Remove(edge);
                        }
                    }
                }
            }
            // Marking the vertex disposed makes a second deletion of the same index throw. It also
            // lets IsMeshConsistent detect triangles that still point at it.
            meshVertexToDelete.IsDisposed = true;
            return addedBoundaryEdges;
        }

        /// <summary>
        /// Collapses the edge in one of the direction (determined by calls to ComputeCollapseCost()).
        /// </summary>
        /// <param name="edgeToCollapse">Edge to collapse.</param>
        /// <param name="cd">The direction to collapse towards.</param>
        public void CollapseEdge(MeshEdge edgeToCollapse, MeshEdge.CollapseDirection cd)
        {
            // Int32.MinValue is never a valid index. Every branch of the switch either overwrites
            // both values or throws.
            int pointToDeleteIndex = Int32.MinValue;    // will be deleted
            int pointToGetIndex = Int32.MinValue;   // will get the new triangles

            // Switch the handling of the collapse depending upon the collapse direction:
            switch (cd)
            {
                // One point gets integrated in the other, the one to be deleted will not 
                // be shown in the final triangulation, only the collapsed point.
                case MeshEdge.CollapseDirection.ToEndPoint:
                    pointToDeleteIndex = edgeToCollapse.StartIndex;
                    pointToGetIndex = edgeToCollapse.EndIndex;
                    break;
                // the othert possibility, the same as above but vice versa
                case MeshEdge.CollapseDirection.ToStartPoint:
                    pointToDeleteIndex = edgeToCollapse.EndIndex;
                    pointToGetIndex = edgeToCollapse.StartIndex;
                    break;
                // If no direction is known, throw exception, because there is a bug in the program...
                case MeshEdge.CollapseDirection.NotDefined:
                    throw new InvalidOperationException("The direction combination has not been considered for " + edgeToCollapse.ToString());
                // Throw exception if there are some new possible directions ...
                default:
                    throw new NotImplementedException("The edge collapse direction " + cd.ToString() + " has not been implemented yet.");
            }
            // If the two directions are the same, throw an exception, which is really a 
            // severe internal bug...
            if (pointToGetIndex == pointToDeleteIndex)
            {
                throw new Exception("The point to collapse is the same as the point towards which the collapsing takes place at edge " + edgeToCollapse.ToString());
            }
            // Save the boundary edges added to the triangles left after the deletion of 
            // the point 'pointToDeleteIndex':
            List<MeshEdge> addedBoundaryEdges = DeleteVertex(pointToDeleteIndex);
            // Complete the triangles left...
            for (int i = 0; i < addedBoundaryEdges.Count; i++)
            {
                MeshEdge addedBoundaryEdge = addedBoundaryEdges[i];
                // Only make a triangle, if the edge doesn't include the point which is to 
                // be projected on to avoid generating degenerate triangles.
                if (!addedBoundaryEdge.HasVertex( pointToGetIndex))
                {
                    int a = pointToGetIndex;
                    int s = addedBoundaryEdge.StartIndex;
                    int e = addedBoundaryEdge.EndIndex;
                    MeshTriangle newMeshTriangle = new MeshTriangle(a, s, e);
                    UpdateMeshTriangleNormalVector(newMeshTriangle);

                    // Insert the new triangle into the correct triangle hashtable:
                    newMeshTriangle = _meshTriangles.Add(newMeshTriangle);
                    _meshVertices[a].IncidentTriangles.Add(newMeshTriangle);
                    _meshVertices[s].IncidentTriangles.Add(newMeshTriangle);
                    _meshVertices[e].IncidentTriangles.Add(newMeshTriangle);

                    // Produce the necessary new edges:
                    MeshEdge e1 = _meshEdges.Add(new MeshEdge(a, s));
                    MeshEdge e2 = _meshEdges.Add(new MeshEdge(s, e));
                    MeshEdge e3 = _meshEdges.Add(new MeshEdge(e, a));

                    // Save the edge references in the new triangle.
                    e1.AdjacentTriangles.Add(newMeshTriangle);
                    e2.AdjacentTriangles.Add(newMeshTriangle);
                    e3.AdjacentTriangles.Add(newMeshTriangle);

                    newMeshTriangle.MeshEdges[0] = e1;
                    newMeshTriangle.MeshEdges[1] = e2;
                    newMeshTriangle.MeshEdges[2] = e3;
                }
            }
            
            // Appending the first edge again closes the ring of edges left around the deleted
            // vertex, so the loops below also visit its start vertex a second time. The list is
            // never empty here: each removed triangle contributes the side opposite the deleted
            // vertex, and DeleteVertex rejects a vertex with no triangles.
            addedBoundaryEdges.Add(addedBoundaryEdges[0]);
            for (int i = 0; i < addedBoundaryEdges.Count; i++)
            {
                MeshVertex meshVertex = _meshVertices[addedBoundaryEdges[i].StartIndex];
                for (int faceIndex = 0; faceIndex < meshVertex.IncidentTriangles.Count; faceIndex++)
                {
                    MeshTriangle meshTriangle = meshVertex.IncidentTriangles[faceIndex];
                    for (int edgeIndex = 0; edgeIndex < 3; edgeIndex++)
                    {
                        MeshEdge edge = meshTriangle.MeshEdges[edgeIndex];
                        if (edge.HasVertex(addedBoundaryEdges[i].StartIndex))
                        {
                            // All edges around the affected vertices are first marked NotDefined.
                            // The second pass then recomputes each of them once, even when an edge
                            // is reached from several triangles.
                            edge.Direction = MeshEdge.CollapseDirection.NotDefined;
                        }
                    }
                }
            }
            for (int i = 0; i < addedBoundaryEdges.Count; i++)
            {
                MeshVertex meshVertex = _meshVertices[addedBoundaryEdges[i].StartIndex];
                for (int faceIndex = 0; faceIndex < meshVertex.IncidentTriangles.Count; faceIndex++)
                {
                    MeshTriangle meshTriangle = meshVertex.IncidentTriangles[faceIndex];
                    for (int edgeIndex = 0; edgeIndex < 3; edgeIndex++)
                    {
                        MeshEdge edge = meshTriangle.MeshEdges[edgeIndex];
                        if (edge.Direction == MeshEdge.CollapseDirection.NotDefined)
                        {
                            ComputeCollapseCost(edge);
                        }
                    }
                }
            }
        }

        public void ReduceMesh(int numTrianglesToKeep, bool preserveBoundaries)
        {
            // Reset the preservation flags of all vertices.
            for (int i = 0; i < _meshVertices.Count; i++)
            {
                MeshVertex mv = _meshVertices[i];
                mv.SetPreserveVertex(false);
            }

            // Preserve mesh boundaries if requiered.
            if (preserveBoundaries)
            {
                List<MeshEdge> boundaryEdges = GetMeshBoundaryEdges();
                for (int i = 0; i < boundaryEdges.Count; i++)
                {
                    _meshVertices[boundaryEdges[i].StartIndex].SetPreserveVertex(true);
                    _meshVertices[boundaryEdges[i].EndIndex].SetPreserveVertex(true);
                }
            }

            // Update the cost and direction of the edges.
            UpdateCollapseCosts();

            // Collapse the edges until we are left with 'NumTrianglesToKeep' triangles.
            while (_meshTriangles.Count > numTrianglesToKeep)
            {
                // Each pass scans every edge, so one reduction step costs time linear in the
                // number of edges.
                MeshEdge edgeToCollapse = null;
                double minCollapseCost = Double.MaxValue;
                foreach (KeyValuePair<MeshEdge, MeshEdge> kvp in _meshEdges)
                {
                    MeshEdge edge = kvp.Value;
                    // Find the minimal collapse cost, but take the mesh boundary preservation into account.
                    if (edge.CollapseCost < minCollapseCost)
                    {
                        // When boundaries are preserved, an edge touching any boundary vertex is
                        // never chosen, even if it is the cheapest.
                        if (!preserveBoundaries || (!_meshVertices[edge.StartIndex].GetPreserveVertex() && !_meshVertices[edge.EndIndex].GetPreserveVertex()))
                        {
                            minCollapseCost = edge.CollapseCost;
                            edgeToCollapse = edge;
                        }
                    }
                }

                // When every remaining edge touches a preserved vertex, none can go and the
                // reduction stops short of the count.
                if (edgeToCollapse == null)
                    break;
                // CollapseEdge refreshes the costs of edges around the collapse, so the next scan
                // sees updated values.
                CollapseEdge(edgeToCollapse, edgeToCollapse.Direction);
            }

        }

        public void UpdateMeshTriangleNormalVector(MeshTriangle it)
        {
            Point p1 = _meshVertices[it.MeshVertexIndices[0]].Position;
            Point p2 = _meshVertices[it.MeshVertexIndices[1]].Position;
            Point p3 = _meshVertices[it.MeshVertexIndices[2]].Position;
            Vector3d relative_p2 = new Vector3d(p2 - p1);
            Vector3d relative_p3 = new Vector3d(p3 - p1);
            Vector3d cross = Vector3d.Cross(relative_p2, relative_p3);
            // A cross product of zero length means the corners are collinear or coincident.
            // Normalizing it would divide by zero, so a zero normal is stored instead.
            if (cross.Norm < double.Epsilon)
            {
                it.NormalVector = new Vector3d(0, 0, 0);
            }
            else
            {
                it.NormalVector = cross.Normalize();
            }

        }

        public int EulerCharacteristic()
        {
            // This is F - E + V, counting only vertices used by a triangle. For example, a closed
            // tetrahedron gives 4 - 6 + 4 = 2, and an open single triangle gives 1 - 3 + 3 = 1.
            return _meshTriangles.Count - _meshEdges.Count + GetActiveMeshVertices().Count; 
        }
        
        public bool IsMeshConsistent()
        {
            // First of all, check if we have any triangles with disposed vertices (this is the enumeration from a vertex to a triangle)
            foreach (MeshTriangle meshTriangle in _meshTriangles.Keys)
            {
                if (_meshVertices[meshTriangle.MeshVertexIndices[0]].IsDisposed) throw new Exception("Mesh.IsMeshConsistent: found disabled vertex in list of active mesh triangles!");
                if (_meshVertices[meshTriangle.MeshVertexIndices[1]].IsDisposed) throw new Exception("Mesh.IsMeshConsistent: found disabled vertex in list of active mesh triangles!");
                if (_meshVertices[meshTriangle.MeshVertexIndices[2]].IsDisposed) throw new Exception("Mesh.IsMeshConsistent: found disabled vertex in list of active mesh triangles!");
            }

            // Then, verify that the element of the hashtables holds the same reference value as 
            // the key value (necessary for consistent connection from vertex to triangle to edge)
            foreach (KeyValuePair<MeshEdge, MeshEdge> kvp in _meshEdges)
            {
                // Because the implementation is currently realized by a dictionary, no equal
                // keys are possible, so as soon as we can assure the references of the mesh
                // edge elements are identical, everything is fine.
                if (! Object.ReferenceEquals(kvp.Key, kvp.Value)) throw new Exception("Mesh.IsMeshConsistent: found two mesh edges not referring to the same object!");
            }
            foreach (KeyValuePair<MeshTriangle, MeshTriangle> kvp in _meshTriangles)
            {
                // see above (same applies for triangles as well as for edges)
                if (! Object.ReferenceEquals(kvp.Key, kvp.Value)) 
                    throw new Exception("Mesh.IsMeshConsistent: found two mesh triangles not referring to the same object!");
            }

            // Now check the enumeration from mesh vertex to incident triangles, enumration from triangles to vertices
            // is about to come next.
            foreach (MeshVertex mv in this.MeshVertices)
            {
                foreach (MeshTriangle mt in mv.IncidentTriangles)
                {
                    // Every incident triangle of every vertex, including disposed ones, must still
                    // be a stored triangle object.
                    if (!this._meshTriangles.ContainsKey(mt)) throw new Exception("Mesh.IsMeshConsistent: From an incident triangle of a mesh vertex enumeration we did not find it in the _meshTriange hash list rightly indicating an inconsistency!");
                    // The object found must be the triangle itself.
                    if (!Object.ReferenceEquals(this._meshTriangles[mt], mt)) throw new Exception("Mesh.IsMeshConsistent: From an incident triangle of a mesh vertex enumeration we did not find it in the _meshTriange hash list rightly indicating an inconsisency!");
                }
            }

            foreach (MeshTriangle mt in this.MeshTriangles.Values)
            {
                if (!this._meshVertices[mt.MeshVertexIndices[0]].IncidentTriangles.Contains(mt)) throw new Exception("Mesh.IsMeshConsistent: triangle not found in _meshVertices[mt.MeshVertexIndices[0]].IncidentTriangles!");
                // Manually search for the triangle by reference, because 'Contains' compares by value...
                bool success = false;
                foreach (MeshTriangle mt2 in this._meshVertices[mt.MeshVertexIndices[0]].IncidentTriangles)
                {
                    if (Object.ReferenceEquals(mt2, mt)) success = true;
                }
                if (!success) 
                    throw new Exception("Mesh.IsMeshConsistent: From a vertex a triangle lead to, did not have the triangle traversed back in its incident triangles list: No success when comparing with a reference comparison on object level!");
            }

            // All right, one last thing to check: does the edge to triangle enumeration work well?
            foreach(KeyValuePair<MeshEdge, MeshEdge> kvp in this._meshEdges)
            {
                foreach (MeshTriangle mt in kvp.Value.AdjacentTriangles)
                {
                    if (! this._meshTriangles.ContainsKey(mt)) throw new Exception("Mesh.IsMeshConsistent: Enumerating along an edge to a triangle failed: going back the edge to the key we are at does not work!");
                    if (! Object.ReferenceEquals(this._meshTriangles[mt],mt)) throw new Exception("Mesh.IsMeshConsistent: Enumerating along an edge to a triangle failed: going back the edge to the key we are at does not work because of the reference equality condition!");
                    bool success = false;
                    // The edge must appear among the stored triangle's own three edge references,
                    // closing the edge to triangle to edge cycle.
                    foreach (MeshEdge me in this._meshTriangles[mt].MeshEdges)
                    {
                        if(Object.ReferenceEquals(me,kvp.Value)) success = true;
                    }
                    
                    if (! success) throw new Exception("Mesh.IsMeshConsistent: Enumerating along an edge to a triangle failed: the child triangle held is not held in the child triangle a second time!");
                }
            }

            // This method only ever returns true. Any inconsistency is reported by throwing.
            return true;
        }

        public List<Triangle> ConvertMeshToTriangleList()
        {
            List<Triangle> triangles = new List<Triangle>();

            foreach (KeyValuePair<MeshTriangle, MeshTriangle> kvp in _meshTriangles)
            {
                MeshTriangle mt = kvp.Key;
                Point firstPoint = _meshVertices[mt.MeshVertexIndices[0]].Position;
                Point secondPoint = _meshVertices[mt.MeshVertexIndices[1]].Position;
                Point thirdPoint = _meshVertices[mt.MeshVertexIndices[2]].Position;
                triangles.Add(new Triangle(firstPoint,secondPoint,thirdPoint,false));
            }
            
            return triangles;
        }

        public PointSet ConvertValidVerticesToPointSet()
        {
		    valtenia.VectorGeometry.PointSet pointList = new PointSet();
		    // Only vertices used by at least one triangle are exported, in ascending index order.
		    List<MeshVertex> validMeshVertices = GetActiveMeshVertices();
            for (int i = 0; i < validMeshVertices.Count; i++)
            {
                pointList.Add(validMeshVertices[i].Position);
            }
            
            return pointList;
        }

        public List<Edge> ConvertBoundariesToEdgeList()
        {
            List<Edge> result = new List<Edge>();
            // Boundary edges come from the dictionary in its enumeration order, so the output
            // edges are not chained into loops.
            List<MeshEdge> lst = GetMeshBoundaryEdges();
            
            for (int i = 0; i < lst.Count; i++)
            {
                Point a = _meshVertices[lst[i].StartIndex].Position;
                Point b = _meshVertices[lst[i].EndIndex].Position;
                result.Add(new Edge(a,b));
            }

            return result;
        }
        #endregion

        #region MeshReduction
        /// <summary>
        /// Updates the collapse costs.
        /// </summary>
        private void UpdateCollapseCosts()
        {
            foreach (KeyValuePair<MeshEdge, MeshEdge> kvp in _meshEdges)
            {
                ComputeCollapseCost(kvp.Value);
            }
        }

        /// <summary>
        /// Computes the collapse cost.
        /// </summary>
        /// <param name="edge">The edge.</param>
        /// <returns></returns>
        private double ComputeCollapseCost(MeshEdge edge)
        {
            MeshVertex start = _meshVertices[edge.StartIndex];
            MeshVertex end = _meshVertices[edge.EndIndex];
            double edgeLength = new Vector3d(start.Position - end.Position).Norm;

            // Angle of normal triangles to indicate smallest error in distortion of shape.
            List<MeshTriangle> faces = edge.AdjacentTriangles;
            int numFaces = faces.Count; 
            int numStartIncidentTriangles = start.IncidentTriangles.Count;
            int numEndIncidentTriangles = end.IncidentTriangles.Count;
            double maxCurvatureStart = 0.0;
            for (int i = 0; i < numStartIncidentTriangles; i++)
            {
                // The minimum starts at 1.0, the largest value the term can reach. An edge with no
                // adjacent faces therefore scores 1.0 for every incident triangle.
                double localMinimalCurvature = 1.0;
                Vector3d normalStart = start.IncidentTriangles[i].NormalVector;
                for (int j = 0; j < numFaces; j++)
                {
                    double scalarProduct = Vector3d.Dot(normalStart, faces[j].NormalVector);
                    // <<curvature>> is the value.
                    localMinimalCurvature = Math.Min(localMinimalCurvature, (1.0 - scalarProduct) / 2.0);
                }
                // The score for a vertex is the maximum, over its incident triangles, of the
                // smallest bend to any face on the edge. It is 0 only when every incident triangle
                // lies parallel to some adjacent face.
                maxCurvatureStart = Math.Max(maxCurvatureStart, localMinimalCurvature);
            }

            double maxCurvatureEnd = 0.0;
            for (int i = 0; i < numEndIncidentTriangles; i++)
            {
                double localMinimalCurvature = 1.0;
                Vector3d normalEnd = end.IncidentTriangles[i].NormalVector;
                for (int j = 0; j < numFaces; j++)
                {
                    double scalarProduct = Vector3d.Dot(normalEnd, faces[j].NormalVector);
                    // <<curvature>> is the value.
                    localMinimalCurvature = Math.Min(localMinimalCurvature, (1.0 - scalarProduct) / 2.0);
                }
                maxCurvatureEnd = Math.Max(maxCurvatureEnd, localMinimalCurvature);
            }

            // Compare which one minimises the error most when being collapsed: the vertex of
            // smaller curvature is the one deleted.
            if (maxCurvatureStart < maxCurvatureEnd)
            {
                edge.Direction = MeshEdge.CollapseDirection.ToEndPoint;
                edge.CollapseCost = edgeLength * maxCurvatureStart;
            }
            else
            {
                edge.Direction = MeshEdge.CollapseDirection.ToStartPoint;
                edge.CollapseCost = edgeLength * maxCurvatureEnd;
            }
            return edge.CollapseCost;
        }
        #endregion
    }
}
