/*
 * Computes the smallest circle enclosing a planar point set, reading only each point's X and Y and
 * placing the result at z = 0 with a +Z normal. ComputeCircle shuffles the set, starts from the
 * circle whose diameter joins the first two points, and scans the rest. A point outside the
 * current circle must lie on the boundary of the answer for the prefix seen so far, so
 * ComputeCircleWithPoint rebuilds over that prefix with the point fixed on the boundary. That
 * method calls ComputeCircleWithTwoPoints when a second boundary point appears, which falls back
 * to circles through three points. All three read the stored point set by index.
 */
using System;
using System.ComponentModel;
using valtenia.VectorGeometry;
namespace valtenia.ComputationalGeometry
{
    [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
    public class SmallestEnclosingCircle
    {
        /// <summary>
        /// Shared by all three methods, which index it by position after ComputeCircle has permuted
        /// it.
        /// </summary>
        private valtenia.VectorGeometry.PointSet points;
        /// <summary>
        /// Normal given to every circle built from two points, so those circles lie in a plane
        /// facing +Z.
        /// </summary>
        private valtenia.VectorGeometry.Vector3d normal;
        public SmallestEnclosingCircle()
        {
            // LicenseManager.Validate throws a LicenseException when no valid license is granted,
            // so construction fails before any state is set.
            System.ComponentModel.LicenseManager.Validate(
                    typeof(SmallestEnclosingCircle));
            normal = new Vector3d(0.0, 0.0, 1.0);
        }
        public SmallestEnclosingCircle(valtenia.VectorGeometry.PointSet pointSet)
        {
            System.ComponentModel.LicenseManager.Validate(
                    typeof(SmallestEnclosingCircle));
            normal = new Vector3d(0.0, 0.0, 1.0);
            this.points = pointSet;
        }
        /// <summary>
        /// The initial point set in the plane.  The output of
        /// the procedure is the circle that contains all of the
        /// points.
        /// </summary>
        
        public valtenia.VectorGeometry.PointSet InitialPoints
        {
            get
            {
                return points;
            }
            set
            {
                points = value;
            }
        }
        /// <summary>
        /// Compute the smallest enclosing circle of a point set.
        /// </summary>
        /// <returns>
        /// The smallest enclosing circle of a point set.
        /// </returns>
        public Circle ComputeCircle()
        {
            // The helpers index this same set, so they see the order left by this call. The set
            // must hold at least two points, since indices 0 and 1 are read below.
            points.RandomPermute();
            double x0 =
                points[0].X;
            double y0 =
                points[0].Y;
            double x1 =
                points[1].X;
            double y1 =
                points[1].Y;
            double centerX =
                0.5*(x0+x1);
            double centerY =
                0.5*(y0+y1);
            double dx =
                x0 - x1;
            double dy =
                y0 - y1;
            // Quarter of the squared distance, so the circle has the two points as a diameter: for
            // (0,0) and (4,0) the center is (2,0) and radiusSquared is 0.25*16 = 4, giving radius
            // 2.
            double radiusSquared =
                0.25 * (dx * dx +
                        dy * dy);
            Circle circle = new Circle(
                new Point(centerX,centerY,0.0),
                    System.Math.Sqrt(radiusSquared), normal);
            for (int i = 2;
                 i < points.Count; i++)
            {
                Point point =
                    points[i];
                dx = point.X-centerX;
                dy = point.Y-centerY;
                // Squared distances are compared to avoid a square root; the strict test leaves
                // points exactly on the circle without a rebuild.
                if (dx * dx +
                        dy * dy > radiusSquared)
                {
                    // Rebuilds from the prefix 0..i-1 with point i fixed on the boundary. The
                    // cached center and radiusSquared must be refreshed so later tests use the new
                    // circle.
                    circle =
                        ComputeCircleWithPoint(i, point);
                    centerX = circle.Center.X;
                    centerY = circle.Center.Y;
                    radiusSquared = circle.Radius * circle.Radius;
                }
            }
            return circle;
        }
        /// <summary>
        /// Returns the smallest circle found over points[0..count-1] that has boundaryPoint on its
        /// edge, starting from the diameter circle through points[0] and boundaryPoint.
        /// </summary>
        private Circle ComputeCircleWithPoint(
            int count, Point boundaryPoint)
        {
            double x0 =
                points[0].X;
            double y0 =
                points[0].Y;
            double x1 =
                boundaryPoint.X;
            double y1 =
                boundaryPoint.Y;
            double centerX =
                0.5*(x0+x1);
            double centerY =
                0.5*(y0+y1);
            double dx =
                x0 - x1;
            double dy =
                y0 - y1;
            double radiusSquared =
                0.25*(dx * dx +
                      dy * dy);
            Circle circle = new Circle(
                    new Point(centerX,centerY,0.0),
                        System.Math.Sqrt(radiusSquared), normal);
            // Starts at 1 because points[0] already lies on the starting circle.
            for (int i = 1;
                 i < count; i++)
            {
                Point point = points[i];
                dx = point.X-centerX;
                dy = point.Y-centerY;
                if (dx * dx +
                    dy * dy > radiusSquared)
                {
                    // The outside point becomes a second fixed boundary point, and only the prefix
                    // before it is rechecked.
                    circle = ComputeCircleWithTwoPoints(
                        i, point, boundaryPoint);
                    centerX = circle.Center.X;
                    centerY = circle.Center.Y;
                    radiusSquared = circle.Radius*circle.Radius;
                }
            }
            return circle;
        }
        /// <summary>
        /// With both given points fixed on the boundary, it scans points[0..count-1] and replaces
        /// the circle each time a point falls outside.
        /// </summary>
        private Circle ComputeCircleWithTwoPoints(
            int count, Point firstPoint, Point secondPoint)
            {
                double x0 =
                    firstPoint.X;
                double y0 =
                    firstPoint.Y;
                double x1 =
                    secondPoint.X;
                double y1 =
                    secondPoint.Y;
                double centerX =
                    0.5*(x0+x1);
                double centerY =
                    0.5*(y0+y1);
                double dx =
                    x0 - x1;
                double dy =
                    y0 - y1;
                double radiusSquared =
                    0.25 * (dx * dx +
                        dy * dy);
                Circle circle = new Circle(new Point(
                    centerX,centerY,0.0),
                        System.Math.Sqrt(radiusSquared), normal);
                for (int i = 0;
                    i < count; i++)
                {
                    Point point = points[i];
                    dx = point.X-centerX;
                    dy = point.Y-centerY;
                    if (dx * dx +
                            dy * dy > radiusSquared)
                        {
                            // Each outside point forms a new circle through the two fixed points
                            // and itself, and scanning resumes from the cached center and radius.
                            circle =
                            new Circle(new Point(
                                    x0, y0, 0.0),
                                        new Point(
                                            x1, y1, 0.0),
                                                new Point(
                                                    point.X,
                                                        point.Y, 0.0));
                        centerX = circle.Center.X;
                        centerY = circle.Center.Y;
                        radiusSquared = circle.Radius*circle.Radius;
                    }
                    }
                    return circle;
                }
    }
}
