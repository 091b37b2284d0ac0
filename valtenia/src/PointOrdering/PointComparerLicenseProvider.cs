namespace PointOrdering
{
    /// <summary>
    /// The licence of <see cref="PointComparer"/>: the framework's licence file next to the
    /// assembly. No licence file ships, so no comparer is made without one.
    /// </summary>
    internal class PointComparerLicenseProvider : System.ComponentModel.LicFileLicenseProvider
    {
    }
}
