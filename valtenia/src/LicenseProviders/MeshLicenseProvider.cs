namespace LicenseProviders
{
    /// <summary>
    /// The library's licence: the framework's licence file next to the assembly. No licence file
    /// ships, so every licensed class throws LicenseException.
    /// </summary>
    internal class MeshLicenseProvider : System.ComponentModel.LicFileLicenseProvider
    {
    }
}
