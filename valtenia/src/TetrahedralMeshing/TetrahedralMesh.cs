/*
 * Builds the starting state of an incremental tetrahedral mesh from a point set. Triangulate
 * shuffles a copy of the points and picks four that pass signed orientation tests against the
 * set's centroid and each other. It creates four Tetrahedron objects, one from each triple of
 * those points, links them as neighbors, and wraps every point in a MeshVertex2. It then records
 * in both directions which vertices fall inside which circumspheres. RemoveVertex reads those
 * two-way lists to drop a vertex and its influenced tetrahedra, and FindHoleBoundary reads them to
 * chain the edges that separate influenced tetrahedra from the rest.
 */
namespace TetrahedralMeshing
{
    using ErrorMessages;
    using RobustPredicates;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    
    /// <summary>
    /// A tetrahedral mesh of a point set whose vertices keep track of the tetrahedra they influence.
    /// </summary>
    [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
    internal class TetrahedralMesh
    {
        /// <summary>
        /// All the vertices of the mesh.
        /// </summary>
        private List<QTbUMnmDRfSnJksMkf.MeshVertex2> vertices;

        /// <summary>
        /// A list of all tetrahedra.
        /// </summary>
        private List<mbANMLOLbUGyvH72DQ.Tetrahedron> tetrahedra;
        
        /// <summary>
        /// Initializes a new instance of the TetrahedralMesh class.
        /// </summary>
        /// <param name = "_pop">A PointSet to give.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal TetrahedralMesh(valtenia.VectorGeometry.PointSet _pop)
        {
            // License validation comes first, so an unlicensed call throws before any list is
            // built. The lists must exist before Triangulate, because it appends to them rather
            // than creating them.
            LicenseManager.Validate(typeof(TetrahedralMesh));
            vertices = new List<QTbUMnmDRfSnJksMkf.MeshVertex2>();
            tetrahedra = new List<mbANMLOLbUGyvH72DQ.Tetrahedron>();
            Triangulate(_pop);
        }
        
        /// <summary>
        /// Gets the tetrahedra.
        /// </summary>
        /// <value>A list of all tetrahedra.</value>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal List<mbANMLOLbUGyvH72DQ.Tetrahedron> GetTetrahedra()
        {
            // Returns the live list, so changes made by the caller change the mesh itself.
            return tetrahedra;
        }
        
        /// <summary>
        /// Sets the tetrahedra.
        /// </summary>
        /// <value>A list of all tetrahedra.</value>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetTetrahedra(List<mbANMLOLbUGyvH72DQ.Tetrahedron> value)
        {
            // Only the list reference changes; the influence lists held by vertices and tetrahedra
            // are left as they are.
            tetrahedra = value;
        }
        
        /// <summary>
        /// Gets the vertices.
        /// </summary>
        /// <value>A list of vertices.</value>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal List<QTbUMnmDRfSnJksMkf.MeshVertex2> GetVertices()
        {
            return vertices;
        }
        
        /// <summary>
        /// Sets the vertices.
        /// </summary>
        /// <value>A List of vertices.</value>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetVertices(List<QTbUMnmDRfSnJksMkf.MeshVertex2> value)
        {
            // As with SetTetrahedra, only the reference changes, and RemoveVertex will then work
            // on the new list.
            vertices = value;
        }
        
        /// <summary>
        /// Gets the mean position of the triangle vertices of all tetrahedra.
        /// </summary>
        /// <value>The mean position.</value>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal valtenia.VectorGeometry.Point ComputeCenter()
        {
            // A point is added once for every triangle that uses it, so the mean is weighted by
            // that count. Right after Triangulate, each of the four seed vertices sits in three
            // triangles, which gives them equal weights.
            valtenia.VectorGeometry.PointSet pop = new valtenia.VectorGeometry.PointSet();
            valtenia.VectorGeometry.Triangle tri;
            
            foreach (mbANMLOLbUGyvH72DQ.Tetrahedron tetr in tetrahedra)
            {
                tri = tetr.GetTriangle();
                pop.Add(tri.Vertex1);
                pop.Add(tri.Vertex2);
                pop.Add(tri.Vertex3);
            }
            
            return pop.Center;
        }
        
        /// <summary>
        /// Forms the initial tetrahedra from four points of the set and assigns all vertices to the tetrahedra they influence.
        /// </summary>
        /// <param name = "_pop">Point set to give.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Triangulate(valtenia.VectorGeometry.PointSet _pop)
        {
            // Both checks run before any field changes, so a rejected set leaves the mesh
            // untouched.
            if (_pop == null)
            {
                throw new System.InvalidOperationException(StringTable.Get(2924));
            }
            
            if (_pop.Count < 4)
            {
                throw new System.ArgumentException(StringTable.Get(3028));
            }
            
            // The bounds hold 1.0 placeholders until ComputeErrorBounds runs, and IsInitialized
            // keeps it from running again.
            if (!PredicateBounds.IsInitialized)
            {
                PredicateBounds.ComputeErrorBounds();
            }
            
            valtenia.VectorGeometry.PointSet pop = _pop.DeepCopy();
            // Each search below scans from the front of the list, so shuffling makes the choice of
            // the four seed points depend on the random order.
            pop.RandomPermute();
            // The centroid of the whole set is the reference point used while choosing v1 and v2.
            valtenia.VectorGeometry.Point m0 = pop.Center;
            int[] i = new int[4];
            
            // Select the first vertex.
            i[0] = 0;
            valtenia.VectorGeometry.Point v0 = pop[i[0]];
            
            // Select the second vertex.
            i[1] = 1;
            valtenia.VectorGeometry.Point v1 = pop[i[1]];
            
            // Advances v1 until the Orient2d_exact magnitude of v0, v1 and the centroid reaches
            // 1E-07 and v1 differs from v0. The non-short-circuit | evaluates every operand each
            // time, and running past the last index throws.
            while ((Math.Abs(valtenia.ComputationalGeometry.Predicate.Orient2d_exact(v0, v1, m0)) < 1E-07) | (v1 == v0))
            {
                i[1] = i[1] + 1;
                if (i[1] > (pop.Count - 1))
                {
                    throw new System.ArithmeticException(StringTable.Get(3146));
                }

                v1 = pop[i[1]];
            }
            
            // Select the third vertex.
            i[2] = 1;
            valtenia.VectorGeometry.Point v2 = pop[i[2]];

            // The search restarts at index 1, so the first candidate may be v1 itself, which the
            // == checks reject. Orient3d_exact is tested by sign, not magnitude, so only
            // candidates whose orientation with v0, v1 and the centroid is at least 1E-06 pass.
            while ((valtenia.ComputationalGeometry.Predicate.Orient3d_exact(v0, v1, v2, m0) < 1E-06) | (v2 == v0) | (v2 == v1))
            {
                i[2] = i[2] + 1;
                if (i[2] > (pop.Count - 1))
                {
                    throw new System.ArithmeticException(StringTable.Get(3264));
                }

                v2 = pop[i[2]];
            }
            
            // Select the fourth vertex.
            i[3] = 1;
            valtenia.VectorGeometry.Point v3 = pop[i[3]];

            // The same signed test now uses v3 as the fourth point in place of the centroid, so
            // the accepted points have positive orientation in the order v0, v1, v2, v3.
            while ((valtenia.ComputationalGeometry.Predicate.Orient3d_exact(v0, v1, v2, v3) < 1E-06) | (v3 == v0) | (v3 == v1) | (v3 == v2))
            {
                i[3] = i[3] + 1;
                if (i[3] > (pop.Count - 1))
                {
                    throw new System.ArithmeticException(StringTable.Get(3396));
                }

                v3 = pop[i[3]];
            }
            
            // Sort the indices.
            List<int> ii = new List<int>();
            ii.AddRange(i);
            // Removing from the highest index down keeps the lower indices valid. For indices 0,
            // 3, 1, 5 the sorted order is 0, 1, 3, 5, and removing 5, then 3, then 1, then 0 never
            // shifts a point that is still to be removed.
            ii.Sort();
            
            // Remove points, the greatest index first.
            pop.RemoveAt(ii[3]);
            pop.RemoveAt(ii[2]);
            pop.RemoveAt(ii[1]);
            pop.RemoveAt(ii[0]);
            
            QTbUMnmDRfSnJksMkf.MeshVertex2 pt0 = new QTbUMnmDRfSnJksMkf.MeshVertex2(v0);
            QTbUMnmDRfSnJksMkf.MeshVertex2 pt1 = new QTbUMnmDRfSnJksMkf.MeshVertex2(v1);
            QTbUMnmDRfSnJksMkf.MeshVertex2 pt2 = new QTbUMnmDRfSnJksMkf.MeshVertex2(v2);
            QTbUMnmDRfSnJksMkf.MeshVertex2 pt3 = new QTbUMnmDRfSnJksMkf.MeshVertex2(v3);
            pt0.SetOnBoundary(true);
            pt1.SetOnBoundary(true);
            pt2.SetOnBoundary(true);
            pt3.SetOnBoundary(true);
            // Each shared edge appears in opposite directions in its two triangles; for example,
            // pt0 to pt1 runs forward in the first triangle and backward in the second.
            tetrahedra.Add(new mbANMLOLbUGyvH72DQ.Tetrahedron(pt0, pt1, pt2));
            tetrahedra.Add(new mbANMLOLbUGyvH72DQ.Tetrahedron(pt0, pt3, pt1));
            tetrahedra.Add(new mbANMLOLbUGyvH72DQ.Tetrahedron(pt0, pt2, pt3));
            tetrahedra.Add(new mbANMLOLbUGyvH72DQ.Tetrahedron(pt2, pt1, pt3));
            
            // Neighbor slot k of each triangle holds the triangle that shares the edge opposite
            // its (k+1)th constructor vertex. For the first triangle, slot 0 lacks pt0, slot 1
            // shares pt0 and pt2, and slot 2 shares pt0 and pt1.
            tetrahedra[0].GetNeighbors()[0] = tetrahedra[3];
            tetrahedra[0].GetNeighbors()[1] = tetrahedra[2];
            tetrahedra[0].GetNeighbors()[2] = tetrahedra[1];
            
            tetrahedra[1].GetNeighbors()[0] = tetrahedra[3];
            tetrahedra[1].GetNeighbors()[1] = tetrahedra[0];
            tetrahedra[1].GetNeighbors()[2] = tetrahedra[2];
            
            tetrahedra[2].GetNeighbors()[0] = tetrahedra[3];
            tetrahedra[2].GetNeighbors()[1] = tetrahedra[1];
            tetrahedra[2].GetNeighbors()[2] = tetrahedra[0];
            
            tetrahedra[3].GetNeighbors()[0] = tetrahedra[1];
            tetrahedra[3].GetNeighbors()[1] = tetrahedra[2];
            tetrahedra[3].GetNeighbors()[2] = tetrahedra[0];
            
            // The remaining points get vertices first, so the four seed vertices end up as the
            // last four entries.
            for (int k = 0; k < pop.Count; k++)
            {
                vertices.Add(new QTbUMnmDRfSnJksMkf.MeshVertex2(pop[k]));
            }
            
            vertices.Add(pt0);
            vertices.Add(pt1);
            vertices.Add(pt2);
            vertices.Add(pt3);
            
            // Every vertex, seeds included, is tested against every triangle, and each hit is
            // recorded on both sides for RemoveVertex and FindHoleBoundary to read later.
            for (int k = 0; k < vertices.Count; k++)
            {
                for (int j = 0; j < tetrahedra.Count; j++)
                {
                    if (tetrahedra[j].InCircumsphere(vertices[k]))
                    {
                        tetrahedra[j].GetInfluencedVertices().Add(vertices[k]);
                        vertices[k].GetInfluencedTetrahedra().Add(tetrahedra[j]);
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes a vertex together with the tetrahedra it influences, and detaches those tetrahedra from the other vertices.
        /// </summary>
        /// <param name = "p">The vertex to remove.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RemoveVertex(QTbUMnmDRfSnJksMkf.MeshVertex2 p)
        {
            // Detaches each influenced tetrahedron from every other vertex it influences. p is
            // skipped so that its own list, which drives the outer loop, is never shortened while
            // it is being iterated.
            for (int i = 0; i < p.GetInfluencedTetrahedra().Count; i++)
            {
                for (int j = p.GetInfluencedTetrahedra()[i].GetInfluencedVertices().Count - 1; j >= 0; j--)
                {
                    if (p.GetInfluencedTetrahedra()[i].GetInfluencedVertices()[j] != p)
                    {
                        p.GetInfluencedTetrahedra()[i].GetInfluencedVertices()[j].GetInfluencedTetrahedra().Remove(p.GetInfluencedTetrahedra()[i]);
                    }
                }
            }
            
            // The tetrahedra are dropped from the mesh only after every vertex has been detached;
            // Remove ignores any tetrahedron that is not in the list.
            for (int i = p.GetInfluencedTetrahedra().Count - 1; i >= 0; i--)
            {
                tetrahedra.Remove(p.GetInfluencedTetrahedra()[i]);
            }
            
            vertices.Remove(p);
        }
        
        /// <summary>
        /// Gets the boundary of the hole formed by the tetrahedra that a vertex influences.
        /// </summary>
        /// <returns>The boundary edges as a connected chain, or null if there are none.</returns>
        /// <param name = "p">The influencing vertex.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal List<LFnh4cHaaAg8cAYnT3.BoundaryEdge> FindHoleBoundary(QTbUMnmDRfSnJksMkf.MeshVertex2 p)
        {
            List<LFnh4cHaaAg8cAYnT3.BoundaryEdge> res = new List<LFnh4cHaaAg8cAYnT3.BoundaryEdge>();
            
            // Inactive tetrahedra are skipped entirely.
            for (int i = 0; i < p.GetInfluencedTetrahedra().Count; i++)
            {
                if (p.GetInfluencedTetrahedra()[i].IsActive())
                {
                    // The vertices of each collected tetrahedron are cleared first, and those on a
                    // chained edge are marked again further down, so this clearing has to come
                    // before that marking.
                    p.GetInfluencedTetrahedra()[i].GetVertex1().SetOnBoundary(false);
                    p.GetInfluencedTetrahedra()[i].GetVertex2().SetOnBoundary(false);
                    p.GetInfluencedTetrahedra()[i].GetVertex3().SetOnBoundary(false);
                
                    // A neighbor whose circumsphere does not contain p lies outside the hole, so
                    // their shared edge is a boundary edge. Neighbor slots 0, 1 and 2 are paired
                    // with GetEdge1, GetEdge2 and GetEdge3.
                    if (!p.GetInfluencedTetrahedra()[i].GetNeighbors()[0].InCircumsphere(p))
                    {
                        res.Add(p.GetInfluencedTetrahedra()[i].GetEdge1());
                    }
                    
                    if (!p.GetInfluencedTetrahedra()[i].GetNeighbors()[1].InCircumsphere(p))
                    {
                        res.Add(p.GetInfluencedTetrahedra()[i].GetEdge2());
                    }
                    
                    if (!p.GetInfluencedTetrahedra()[i].GetNeighbors()[2].InCircumsphere(p))
                    {
                        res.Add(p.GetInfluencedTetrahedra()[i].GetEdge3());
                    }
                }
            }
            
            // With no boundary edges, the cleared flags stay cleared and p is not marked.
            if (res.Count == 0)
            {
                return null;
            }
            
            List<LFnh4cHaaAg8cAYnT3.BoundaryEdge> res1 = new List<LFnh4cHaaAg8cAYnT3.BoundaryEdge>();
            int num = res.Count;
            res1.Add(res[0]);
            res.RemoveAt(0);
            
            // Each of the num - 1 rounds appends the first edge, scanning from the end, whose
            // start equals the chain's current end by ==. For example, the edges A to B, C to A
            // and B to C give the chain A to B, B to C, C to A. A round with no match appends
            // nothing, so unmatched edges are left out.
            for (int i = 0; i < num - 1; i++)
            {
                for (int j = res.Count - 1; j >= 0; j--)
                {
                    if (res[j].GetStart() == res1[res1.Count - 1].GetEnd())
                    {
                        res1.Add(res[j]);
                        res.RemoveAt(j);
                        break;
                    }
                }
            }
            
            // Only the endpoints of chained edges get the boundary flag back, followed by p.
            for (int i = 0; i < res1.Count; i++)
            {
                res1[i].GetStart().SetOnBoundary(true);
                res1[i].GetEnd().SetOnBoundary(true);
            }
            
            p.SetOnBoundary(true);
            return res1;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private mbANMLOLbUGyvH72DQ.Tetrahedron CreateOrientedTetrahedron(valtenia.VectorGeometry.Point v1, valtenia.VectorGeometry.Point v2, valtenia.VectorGeometry.Point v3, valtenia.VectorGeometry.Point v4)
        {
            // New vertices are created for v1 to v3; v4 serves only as the reference point for the
            // orientation test and is not stored.
            QTbUMnmDRfSnJksMkf.MeshVertex2 u1 = new QTbUMnmDRfSnJksMkf.MeshVertex2(v1);
            QTbUMnmDRfSnJksMkf.MeshVertex2 u2 = new QTbUMnmDRfSnJksMkf.MeshVertex2(v2);
            QTbUMnmDRfSnJksMkf.MeshVertex2 u3 = new QTbUMnmDRfSnJksMkf.MeshVertex2(v3);
            
            // A positive Orient3d keeps the given order. Zero or a negative value swaps the first
            // two vertices, which reverses the triangle's winding.
            if (valtenia.ComputationalGeometry.Predicate.Orient3d(v1, v2, v3, v4) > 0)
            {
                return new mbANMLOLbUGyvH72DQ.Tetrahedron(u1, u2, u3);
            }
            else
            {
                return new mbANMLOLbUGyvH72DQ.Tetrahedron(u2, u1, u3);
            }
        }
    }
}
