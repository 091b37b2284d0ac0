/*
 * Holds a triangle as three mutable vertices and computes measures from them on each call, so any
 * setter change shows up in later results. The centroid and Area use all three coordinates, while
 * CentroidOnPlane, MinimumAngle, MaxSideLength, PlanarArea and Circumcenter use only X and Y.
 * Edges are built on demand and numbered 1 to 3 to match the vertex positions that VertexIndexOf
 * returns. Vertex matching compares X and Y with exact equality and ignores Z.
 */
using System;
using valtenia.ComputationalGeometry;
using valtenia.VectorGeometry;

namespace App.Geometry
{
	internal class TriangleShape
	{
		internal Point VertexA;

		internal Point VertexB;

		internal Point VertexC;

		/// <summary>
		/// Leaves all three vertices unset, so the setters must supply every vertex before any
		/// measure is taken.
		/// </summary>
		internal TriangleShape()
		{

		}

		internal TriangleShape(Point first, Point second, Point third)
		{
			VertexA = first;
			VertexB = second;
			VertexC = third;
		}

		internal Point FirstVertex()
		{
			return VertexA;
		}

		internal void SetFirstVertex(Point first)
		{
			VertexA = first;
		}

		internal Point SecondVertex()
		{
			return VertexB;
		}

		internal void SetSecondVertex(Point second)
		{
			VertexB = second;
		}

		internal Point ThirdVertex()
		{
			return VertexC;
		}

		internal void SetThirdVertex(Point third)
		{
			VertexC = third;
		}

		internal Point Centroid()
		{
			// Each coordinate is the mean of the three vertices, so (0,0,0), (3,0,0), (0,3,0)
			// gives (1,1,0).
			double X = (FirstVertex().X + SecondVertex().X + ThirdVertex().X) / 3.0;
			double Y = (FirstVertex().Y + SecondVertex().Y + ThirdVertex().Y) / 3.0;
			double Z = (FirstVertex().Z + SecondVertex().Z + ThirdVertex().Z) / 3.0;

			return new Point(X, Y, Z);
		}

		/// <summary>
		/// Calculate area.
		/// </summary>
		/// <returns>area.</returns>
		internal double Area()
		{
			// X is vector from 0 to 1.
			// Y is vector from 0 to 2.
			// Z=XxY = (x1,y1,z1) x (x2,y2,z2) = (y1 z2 - z1 y2, z1 x2 - x1 z2, x1 y2 - y1 x2).
			double x1 = SecondVertex().X - FirstVertex().X;
			double y1 = SecondVertex().Y - FirstVertex().Y;
			double z1 = SecondVertex().Z - FirstVertex().Z;
			double x2 = ThirdVertex().X - FirstVertex().X;
			double y2 = ThirdVertex().Y - FirstVertex().Y;
			double z2 = ThirdVertex().Z - FirstVertex().Z;
			// The length of the cross product of AB and AC is twice the area. For the example
			// triangle, zz = 3*3 - 0*0 = 9 and the other parts are 0, giving an area of 4.5.
			double zx = y1 * z2 - z1 * y2;
			double zy = z1 * x2 - x1 * z2;
			double zz = x1 * y2 - y1 * x2;

			return 0.5 * Math.Sqrt(zx * zx + zy * zy + zz * zz);
		}

		internal Point CentroidOnPlane()
		{
			// Same mean as Centroid, but Z is forced to 0 rather than averaged.
			double X = (FirstVertex().X + SecondVertex().X + ThirdVertex().X) / 3.0;
			double Y = (FirstVertex().Y + SecondVertex().Y + ThirdVertex().Y) / 3.0;

			return new Point(X, Y, 0);
		}

		/// <summary>
		/// Calculate min angle.
		/// </summary>
		/// <returns>min angle.</returns>
		internal double MinimumAngle()
		{
			double x1 = SecondVertex().X - FirstVertex().X;
			double y1 = SecondVertex().Y - FirstVertex().Y;
			double x2 = ThirdVertex().X - FirstVertex().X;
			double y2 = ThirdVertex().Y - FirstVertex().Y;
			double x3 = ThirdVertex().X - SecondVertex().X;
			double y3 = ThirdVertex().Y - SecondVertex().Y;
			// Dot products between the edge vectors AB, AC and BC. Taking the absolute value
			// before Acos folds each angle into [0, π/2] radians. For the example, AB·AC = 0 gives
			// π/2 and the other two give π/4, so the result is π/4.
			double dotXY = x1 * x2 + y1 * y2;
			double dotXZ = x1 * x3 + y1 * y3;
			double dotYZ = x2 * x3 + y2 * y3;
			double lenXSqd = x1 * x1 + y1 * y1;
			double lenYSqd = x2 * x2 + y2 * y2;
			double lenZSqd = x3 * x3 + y3 * y3;

			// if zero length segment.
			if (lenXSqd < double.Epsilon | lenYSqd < double.Epsilon | lenZSqd < double.Epsilon)
			{
				// double.Epsilon is the smallest positive double, so only sides of essentially
				// zero length reach this early return of 0.
				return 0;
			}

			double angleXY = Math.Acos(Math.Abs(dotXY) / Math.Sqrt(lenXSqd * lenYSqd));
			double angleXZ = Math.Acos(Math.Abs(dotXZ) / Math.Sqrt(lenXSqd * lenZSqd));
			double angleYZ = Math.Acos(Math.Abs(dotYZ) / Math.Sqrt(lenYSqd * lenZSqd));

			return Math.Min(angleXY, Math.Min(angleXZ, angleYZ));
		}

		/// <summary>
		/// Calculate max edge of triangles.
		/// </summary>
		/// <returns>max edge.</returns>
		internal double MaxSideLength()
		{
			double x1 = SecondVertex().X - FirstVertex().X;
			double y1 = SecondVertex().Y - FirstVertex().Y;
			double x2 = ThirdVertex().X - FirstVertex().X;
			double y2 = ThirdVertex().Y - FirstVertex().Y;
			double x3 = ThirdVertex().X - SecondVertex().X;
			double y3 = ThirdVertex().Y - SecondVertex().Y;
			// Only X and Y are used.
			double lengthX = Math.Sqrt(x1 * x1 + y1 * y1);
			// For the example, the sides are 3, 3 and √18 ≈ 4.24, so 4.24 is returned.
			double lengthY = Math.Sqrt(x2 * x2 + y2 * y2);
			double lengthZ = Math.Sqrt(x3 * x3 + y3 * y3);

			return Math.Max(lengthX, Math.Max(lengthY, lengthZ));
		}

		/// <summary>
		/// Calculate area by cross product.
		/// </summary>
		/// <returns>area.</returns>
		internal double PlanarArea()
		{
			double x1 = SecondVertex().X - FirstVertex().X;
			double y1 = SecondVertex().Y - FirstVertex().Y;
			double x2 = ThirdVertex().X - FirstVertex().X;
			double y2 = ThirdVertex().Y - FirstVertex().Y;

			// Half the absolute 2D cross product, which is 4.5 for the example. It matches Area
			// only when all vertices share one Z.
			return 0.5 * Math.Abs(x1 * y2 - y1 * x2);
		}

		internal Edge EdgeBC()
		{
			return new Edge(VertexB, VertexC);
		}

		internal Edge EdgeCA()
		{
			return new Edge(VertexC, VertexA);
		}

		internal Edge EdgeAB()
		{
			return new Edge(VertexA, VertexB);
		}

		internal Edge GetEdge(int index)
		{
			// Index 1 gives BC, the edge opposite A, and indices 2 and 3 follow the same pattern.
			// So GetEdge(VertexIndexOf(p)) yields the edge opposite p. Any other index throws
			// ArgumentException with messages from the string table.
			switch (index)
			{
				case 1:
					return EdgeBC();

				case 2:
					return EdgeCA();

				case 3:
					return EdgeAB();

				default:
					throw new ArgumentException(ErrorMessages.StringTable.Get(800),
						ErrorMessages.StringTable.Get(880));
			}
		}

		internal Point Circumcenter()
		{
			double y23 = VertexB.Y - VertexC.Y;
			double y31 = VertexC.Y - VertexA.Y;
			double y12 = VertexA.Y - VertexB.Y;
			double x23 = VertexB.X - VertexC.X;
			double x31 = VertexC.X - VertexA.X;
			double x12 = VertexA.X - VertexB.X;

			double xx_p_yy1 = VertexA.X * VertexA.X + VertexA.Y * VertexA.Y;
			double xx_p_yy2 = VertexB.X * VertexB.X + VertexB.Y * VertexB.Y;
			double xx_p_yy3 = VertexC.X * VertexC.X + VertexC.Y * VertexC.Y;
			// The denominator is twice the signed XY area, so collinear vertices make it 0 and the
			// floating division gives infinity or NaN. For (0,0), (3,0), (0,3), the denominator is
			// 9, numerator1 is 27 and numerator2 is -27, giving (1.5, 1.5), the midpoint of the
			// hypotenuse.
			double denominator = VertexA.X * y23 + VertexB.X * y31 + VertexC.X * y12;
			double numerator1 = xx_p_yy1 * y23 + xx_p_yy2 * y31 + xx_p_yy3 * y12;
			double numerator2 = xx_p_yy1 * x23 + xx_p_yy2 * x31 + xx_p_yy3 * x12;

			double denomInv = 1.0 / denominator;
			double x = 0.5 * numerator1 * denomInv;
			double y = -0.5 * numerator2 * denomInv;
			return new Point(x, y, 0);
		}

		internal bool SharesVertexWith(TriangleShape otherTriangle)
		{
			// Tests all nine vertex pairs in order and returns on the first exact XY match.
			if (FirstVertex().X == otherTriangle.FirstVertex().X && FirstVertex().Y == otherTriangle.FirstVertex().Y)
			{
				return true;
			}

			if (FirstVertex().X == otherTriangle.SecondVertex().X && FirstVertex().Y == otherTriangle.SecondVertex().Y)
			{
				return true;
			}

			if (FirstVertex().X == otherTriangle.ThirdVertex().X && FirstVertex().Y == otherTriangle.ThirdVertex().Y)
			{
				return true;
			}

			if (SecondVertex().X == otherTriangle.FirstVertex().X && SecondVertex().Y == otherTriangle.FirstVertex().Y)
			{
				return true;
			}

			if (SecondVertex().X == otherTriangle.SecondVertex().X && SecondVertex().Y == otherTriangle.SecondVertex().Y)
			{
				return true;
			}

			if (SecondVertex().X == otherTriangle.ThirdVertex().X && SecondVertex().Y == otherTriangle.ThirdVertex().Y)
			{
				return true;
			}

			if (ThirdVertex().X == otherTriangle.FirstVertex().X && ThirdVertex().Y == otherTriangle.FirstVertex().Y)
			{
				return true;
			}

			if (ThirdVertex().X == otherTriangle.SecondVertex().X && ThirdVertex().Y == otherTriangle.SecondVertex().Y)
			{
				return true;
			}

			if (ThirdVertex().X == otherTriangle.ThirdVertex().X && ThirdVertex().Y == otherTriangle.ThirdVertex().Y)
			{
				return true;
			}

			return false;
		}

		internal bool HasVertex(Point point)
		{
			// Exact XY comparison, so a point that differs only in Z still counts as a vertex.
			if (FirstVertex().X == point.X && FirstVertex().Y == point.Y)
			{
				return true;
			}

			if (SecondVertex().X == point.X && SecondVertex().Y == point.Y)
			{
				return true;
			}

			if (ThirdVertex().X == point.X && ThirdVertex().Y == point.Y)
			{
				return true;
			}

			return false;
		}

		internal int VertexIndexOf(Point point)
		{
			// Returns the first matching position in the order A, B, C, or 0 when the point is not
			// a vertex. If two vertices coincide, the lower index wins.
			if (FirstVertex().X == point.X && FirstVertex().Y == point.Y)
			{
				return 1;
			}

			if (SecondVertex().X == point.X && SecondVertex().Y == point.Y)
			{
				return 2;
			}

			if (ThirdVertex().X == point.X && ThirdVertex().Y == point.Y)
			{
				return 3;
			}

			return 0;
		}

		internal Triangle ToTriangle()
		{
			// Passes the vertices in A, B, C order, so the winding is preserved.
			return new Triangle(FirstVertex(), SecondVertex(), ThirdVertex());
		}
	}
}
