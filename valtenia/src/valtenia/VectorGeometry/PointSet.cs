using System;
using System.Collections.Generic;

namespace valtenia.VectorGeometry
{
    /// <summary>
    /// An ordered list of points.
    /// </summary>
    public class PointSet : List<Point>
    {
        private static Random _random = new Random();

        /// <summary>
        /// A copy of the list in its order; the points themselves are shared.
        /// </summary>
        public List<Point> ToList()
        {
            return new List<Point>(this);
        }

        /// <summary>
        /// Shuffles the points in place, every order being equally likely.
        /// </summary>
        public void RandomPermute()
        {
            for (int i = Count - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                Point swap = this[i];
                this[i] = this[j];
                this[j] = swap;
            }
        }

        /// <summary>
        /// Sorts the points in the order of <see cref="PointOrdering.PointComparer"/> and keeps one
        /// of each run of equal points, so a binary search with that comparer finds every point.
        /// </summary>
        public void RemoveMultiplePoints3d()
        {
            Sort(new PointOrdering.PointComparer());
            List<Point> unique = new List<Point>(Count);
            for (int i = 0; i < Count; i++)
            {
                if (unique.Count == 0 || this[i] != unique[unique.Count - 1])
                    unique.Add(this[i]);
            }
            Clear();
            AddRange(unique);
        }
    }
}
