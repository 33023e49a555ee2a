/*
 * Reports whether the Enterprise Search addon is licensed. EnterpriseSearchEnabled reads the
 * enterprisesearch_enabled field of the instance that _GetLicenseInfo() returns, and that field
 * starts as false. IsLicenseAvailable asks Licensing by product name, and ClearLicense removes the
 * cache entry under this type's per-process key.
 */
using System;
using CommunityServer.Components;

namespace Valbeto.Registration
{
    /// <summary>
    /// Provides a way to check if the Enterprise Search addon is activated.
    /// </summary>
    public sealed partial class EnterpriseSearch
    {
        internal static Guid LicenseKeyID = Guid.NewGuid();
        internal static LicenseInfo LicenseDetails = new LicenseInfo();
        internal bool enterprisesearch_enabled = false;

		public static LicenseInfo GetLicenseInfo()
		{
			_GetLicenseInfo();
			return LicenseDetails;
		}

        public static void ClearLicense()
        {
            CSCache.Remove(LicenseKeyID.ToString());
        }

        public static bool IsLicenseAvailable { get { return Licensing.IsLicenseAvailable("Valbeto.EnterpriseSearch"); } }

        public static bool EnterpriseSearchEnabled { get { return _GetLicenseInfo().enterprisesearch_enabled; } }
    }
}
