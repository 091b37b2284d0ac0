using System;
using valtenia.VectorGeometry;

namespace App.Visibility
{
	/// <summary>
	/// Crossing tests work in the XY plane and ignore the Z of the origin and the direction.
	/// </summary>
	internal class Ray
	{
		private Point origin;

		private Vector3d direction;

		internal Ray()
		{

		}

		internal Ray(Point startPoint, Vector3d rayDirection)
		{
			origin = startPoint;
			direction = rayDirection;
		}

		internal static Ray CreateRandom(Point point)
		{
			Vector3d randomDirection = Vector3d.RandomVector();
			// The Z component is cleared before normalizing, so the direction is a unit vector
			// lying in the XY plane.
			randomDirection.Z = 0;
			randomDirection.Normalize();

			return new Ray(new Point(point.X, point.Y, 0), randomDirection);
		}

		internal Point Origin()
		{
			return origin;
		}

		internal void SetOrigin(Point startPoint)
		{
			origin = startPoint;
		}

		internal Vector3d Direction()
		{
			return direction;
		}

		internal void SetDirection(Vector3d rayDirection)
		{
			direction = rayDirection;
		}

		internal Point IntersectionPoint(Edge edge)
		{
			double originX = origin.X;
			double originY = origin.Y;
			// The second point is placed 1000 direction-lengths along the ray; t1 is measured in
			// those units, and t1 < 0 rejects hits behind the origin.
			double secondX = originX + 1000 * direction.X;
			double secondY = originY + 1000 * direction.Y;

			double startX = edge.StartPoint.X;
			double startY = edge.StartPoint.Y;
			double endX = edge.EndPoint.X;
			double endY = edge.EndPoint.Y;

			double x1 = endX - startX;
			double y1 = originY - startY;

			double x2 = endY - startY;
			double y2 = originX - startX;

			double x3 = secondX - originX;
			double y3 = secondY - originY;

			double denominator = x2 * x3 - x1 * y3;
			// A near-zero denominator means the ray and the edge are parallel, so no single
			// crossing point exists.
			if (Math.Abs(denominator) < double.Epsilon)
			{
				return null;
			}

			double t1num = x1 * y1 - x2 * y2;
			double t1 = t1num / denominator;
			if (t1 < 0)
			{
				return null;
			}

			double t2num = x3 * y1 - y3 * y2;
			double t2 = t2num / denominator;
			// t2 is the fraction along the edge from start to end; values outside [0,1] fall
			// beyond the segment.
			if (t2 < 0 || t2 > 1)
			{
				return null;
			}

			double xCross = originX + t1 * x3;
			double yCross = originY + t1 * y3;
			return new Point(xCross, yCross, 0);
		}

		internal bool IntersectsSegment(Edge edge, ref bool isOnEdge)
		{
			isOnEdge = false;

			double originX = origin.X;
			double originY = origin.Y;
			double secondX = originX + direction.X;
			double secondY = originY + direction.Y;

			double startX = edge.StartPoint.X;
			double startY = edge.StartPoint.Y;
			double endX = edge.EndPoint.X;
			double endY = edge.EndPoint.Y;
			
			// if vector crosses segment endpoint.
			int orientation1 = Math.Sign(valtenia.ComputationalGeometry.
				Predicate.Orient2d_exact(new Point(originX, originY, 0), new Point(secondX, secondY, 0), new Point(startX, startY, 0)));
			// An endpoint that lies on the ray's supporting line is reported through isOnEdge,
			// but the test below still continues.
			if (orientation1 == 0) { isOnEdge = true; }

			int orientation2 = Math.Sign(valtenia.ComputationalGeometry.
				Predicate.Orient2d_exact(new Point(originX, originY, 0), new Point(secondX, secondY, 0), new Point(endX, endY, 0)));
			if (orientation2 == 0) { isOnEdge = true; }

			// Endpoints on the same side of the line cannot be crossed; two zero orientations,
			// from a collinear edge, also end here.
			if (orientation1 == orientation2)
			{
				return false;
			}

			double x1 = endX - startX;
			double y1 = originY - startY;

			double x2 = endY - startY;
			double y2 = originX - startX;

			double x3 = secondX - originX;
			double y3 = secondY - originY;

			double denominator = x2 * x3 - x1 * y3;
			if (Math.Abs(denominator) < double.Epsilon)
			{
				return false;
			}

			double t1num = x1 * y1 - x2 * y2;
			double t1 = t1num / denominator;
			if (t1 < 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true if a horizontal ray from the origin towards negative X crosses the edge.
		/// isOnEdge is set when an edge endpoint lies at the origin's height,
		/// when the edge is horizontal, or when the crossing is at or right of the origin.
		/// </summary>
		internal bool HitsEdge(Edge edge, ref bool isOnEdge)
		{
			isOnEdge = false;
			double originX = origin.X;
			double originY = origin.Y;
			double startX = edge.StartPoint.X;
			double startY = edge.StartPoint.Y;
			double endX = edge.EndPoint.X;
			double endY = edge.EndPoint.Y;

			// if vector crosses segment endpoint.
			if (Math.Abs(startY - originY) < 1e-9 || Math.Abs(endY - originY) < 1e-9)
			{
				isOnEdge = true;
			}

			// segment is under point, or over point, there is no intersection.
			if (startY > originY && endY > originY)
			{
				return false;
			}
			if (startY < originY && endY < originY)
			{
				return false;
			}

			// segment is in the right of point, there is no intersection.
			if (startX > originX && endX > originX)
			{
				return false;
			}

			// segment is in the left of point, there is intersection.
			if (startX < originX && endX < originX)
			{
				// An edge lying fully to the left of the origin and spanning its height must cross
				// the leftward ray.
				return true;
			}

			// the point in the segment, intersection number is {0,1}.
			double dx = endX - startX;
			double dy = endY - startY;

			// if vertical to y axis.
			if (Math.Abs(dy) < 1e-9)
			{
				isOnEdge = true;
				return true;
			}

			// cross is the X distance from the edge's point at the origin's height to the origin;
			// a positive value means that point lies left of the origin.
			double cross = originX - startX - dx / dy * (originY - startY);

			// A crossing at or right of the origin is flagged as on the edge, even though only a
			// positive cross counts as a hit.
			if (cross < 1e-9)
			{
				isOnEdge = true;
			}

			return cross > 0;
		}

		internal double IntersectsExact(Edge edge)
		{
			double roughDis = Math.Max(origin.DistanceTo(edge.StartPoint),
									   Origin().DistanceTo(edge.EndPoint));
			// The segment is stretched to ten times the distance to the farther edge endpoint, so
			// it reaches past the edge in the ray's direction.
			Point extendPoint = this.origin + 10 * roughDis * direction.Normalize().ToPoint();

			return valtenia.ComputationalGeometry.Predicate.IntersectsExact(edge,
				new Edge(this.origin, extendPoint));
		}
	}
}
