using System.Collections.Generic;

namespace valtenia.VectorGeometry
{
    /// <summary>
    /// The tolerances of the vector geometry. Points and vectors compare their coordinates within
    /// these epsilons; SuspendEpsilon sets others until ResumeEpsilon restores the old ones.
    /// </summary>
    public static class Global
    {
        #region Data member
        private static double _absoluteEpsilon = 1e-9;
        /// <summary>
        /// Two coordinates whose difference is below this share of the larger are equal too.
        /// </summary>
        private static double _relativeEpsilon = 1e-9;
        /// <summary>
        /// The epsilons in force before each SuspendEpsilon, the latest on top.
        /// </summary>
        private static Stack<double[]> _suspendedEpsilons = new Stack<double[]>();
        #endregion

        #region Properties
        /// <summary>
        /// Two coordinates closer than this are equal.
        /// </summary>
        public static double AbsoluteEpsilon
        {
            get { return _absoluteEpsilon; }
        }
        #endregion

        /// <summary>
        /// Sets both epsilons and remembers the old ones; (0, 0) makes comparisons exact.
        /// </summary>
        public static void SuspendEpsilon(double absolute, double relative)
        {
            _suspendedEpsilons.Push(new double[] { _absoluteEpsilon, _relativeEpsilon });
            _absoluteEpsilon = absolute;
            _relativeEpsilon = relative;
        }

        /// <summary>
        /// Restores the epsilons that the last SuspendEpsilon replaced.
        /// </summary>
        public static void ResumeEpsilon()
        {
            if (_suspendedEpsilons.Count == 0) return;
            double[] epsilons = _suspendedEpsilons.Pop();
            _absoluteEpsilon = epsilons[0];
            _relativeEpsilon = epsilons[1];
        }

        /// <summary>
        /// Compares two coordinates within the epsilons in force. NaN equals nothing.
        /// </summary>
        internal static bool AreEqual(double a, double b)
        {
            double difference = System.Math.Abs(a - b);
            if (difference <= _absoluteEpsilon) return true;
            return difference <= _relativeEpsilon * System.Math.Max(System.Math.Abs(a), System.Math.Abs(b));
        }
    }
}
