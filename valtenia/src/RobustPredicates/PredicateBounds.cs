/*
 * Computes, once per process, floating-point constants for the geometric predicates from double
 * precision. The static constructor fills every field with a 1.0 placeholder and clears
 * IsInitialized. ComputeErrorBounds then replaces those placeholders with values derived from the
 * rounding unit and sets the flag. Callers test IsInitialized and run ComputeErrorBounds before
 * they rely on any bound, as Triangulate in the mesh code does.
 */
namespace RobustPredicates
{
    using System.ComponentModel;
    
    [LicenseProvider(typeof(LicenseProviders.MeshLicenseProvider))]
    internal class PredicateBounds
    {
        internal static bool IsInitialized;

        internal static double Orient2dBoundA;

        internal static double MachineEpsilon;

        internal static double Orient3dBoundA;

        internal static double InCircleBoundA;

        internal static double InSphereBoundA;

        internal static double Orient3dBoundB;

        internal static double InCircleBoundB;

        internal static double Orient2dBoundC;

        internal static double InSphereBoundB;

        static PredicateBounds()
        {
            IsInitialized = false;
            Orient2dBoundA = 1.0;
            MachineEpsilon = 1.0;
            Orient3dBoundA = 1.0;
            InCircleBoundA = 1.0;
            InSphereBoundA = 1.0;
            Orient3dBoundB = 1.0;
            InCircleBoundB = 1.0;
            Orient2dBoundC = 1.0;
            InSphereBoundB = 1.0;
        }

        public PredicateBounds()
        {
            // Creating an instance validates the license through LicenseManager, which throws if
            // no valid license is granted. The static members can be used without an instance.
            LicenseManager.Validate(typeof(PredicateBounds));
        }

        /// <summary>
        /// Computes the machine epsilon and the error bounds of the geometric predicates.
        /// </summary>
        internal static void ComputeErrorBounds()
        {
            double half = 0.5;
            double check = 1.0;
            double lastcheck = check;
            
            // Halve epsilon until adding it to one no longer changes the result.
            MachineEpsilon = 1;
            // MachineEpsilon doubles on every other halving of epsilon, so after n halvings it
            // equals 2 raised to ceil(n/2).
            bool everyOther = true;
            double epsilon = 1;
            // In IEEE double arithmetic with round-to-nearest, 1 + 2^-53 rounds back to 1. The
            // loop therefore stops after 53 halvings with epsilon equal to 2^-53. The lastcheck
            // test also ends the loop if the sum stops changing.
            do
            {
                lastcheck = check;
                epsilon *= half;
                if (everyOther)
                {
                    MachineEpsilon *= 2.0;
                }
                
                everyOther = !everyOther;
                check = 1.0 + epsilon;
            }
            while ((check != 1.0) && (check != lastcheck));
            
            // After 53 halvings MachineEpsilon holds 2^27, made by 27 doublings, and becomes 2^27
            // + 1 here.
            MachineEpsilon = MachineEpsilon + 1.0;
            
            // Calculate error bounds for several routines.
            Orient2dBoundA = (3.0 + (8.0 * epsilon)) * epsilon;
            InCircleBoundB = (7.0 + (56.0 * epsilon)) * epsilon;
            Orient3dBoundA = (3.0 + (16.0 * epsilon)) * epsilon;
            InCircleBoundA = (2.0 + (12.0 * epsilon)) * epsilon;
            InSphereBoundB = (26.0 + (288.0 * epsilon)) * epsilon * epsilon;
            Orient2dBoundC = (3.0 + (28.0 * epsilon)) * epsilon;
            // Each bound has the form (a + b * epsilon) * epsilon, and the two InSphere bounds
            // carry a further factor of epsilon.
            InSphereBoundA = (9.0 + (64.0 * epsilon)) * epsilon * epsilon;
            Orient3dBoundB = (10.0 + (96.0 * epsilon)) * epsilon;
            IsInitialized = true;
        }
    }
}
