/*
 * Exposes NNTP server licence terms as static properties that read fields of the instance
 * _GetLicenseInfo() returns. ClearLicense drops the cache entry stored under LicenseKeyID.
 */
using System;
using CommunityServer.Components;

namespace Valbeto.Registration
{
	public sealed partial class NntpServer
	{
		internal static Guid LicenseKeyID = Guid.NewGuid();
		internal static LicenseInfo LicenseDetails = new LicenseInfo();
		internal DateTime expires_on = DateTime.MaxValue;
		/// <summary>
		/// The fields start in read-only mode with no expiry and a unique-connection cap of
		/// int.MaxValue, which is no practical limit.
		/// </summary>
		internal bool read_only = true;
		internal int max_unique_connections = int.MaxValue;

		public static LicenseInfo GetLicenseInfo()
		{
			_GetLicenseInfo();
			return LicenseDetails;
		}

		public static void ClearLicense()
		{
			CSCache.Remove(LicenseKeyID.ToString());
		}

		public static bool IsLicenseAvailable { get { return Licensing.IsLicenseAvailable("Valbeto.NntpServer"); } }
		
		public static DateTime ExpirationDate
		{
			get { return _GetLicenseInfo().expires_on; }
		}

		public static int MaxUniqueConnections
		{
			get { return _GetLicenseInfo().max_unique_connections; }
		}

		public static bool IsReadOnlyMode
		{
			get { return _GetLicenseInfo().read_only; }
		}
	}
}
