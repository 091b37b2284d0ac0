// TEST ONLY. Stands in for the library's two licence providers, which the test project leaves out,
// and grants every licence, so the tests begin behind the check. The shipped assembly keeps its own.
using System;
using System.ComponentModel;

namespace LicenseProviders
{
    internal class MeshLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return new GrantedLicense();
        }

        private class GrantedLicense : License
        {
            public override string LicenseKey
            {
                get { return "test"; }
            }

            public override void Dispose()
            {
            }
        }
    }
}

namespace PointOrdering
{
    internal class PointComparerLicenseProvider : LicenseProviders.MeshLicenseProvider
    {
    }
}
