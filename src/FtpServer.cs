/*
 * Exposes FTP server licence limits as static properties that read fields of the instance
 * _GetLicenseInfo() returns. The fields start with no expiry (DateTime.MaxValue) and a limit of
 * two connections.
 */
using System;
using CommunityServer.Components;

namespace Valbeto.Registration
{
	public sealed partial class FtpServer
	{
		internal static Guid LicenseKeyID = Guid.NewGuid();
		internal static LicenseInfo LicenseDetails = new LicenseInfo();
		internal DateTime expires_on = DateTime.MaxValue;
		internal int max_connections = 2;

		public static LicenseInfo GetLicenseInfo()
		{
			// This call is made only for its effect, and the static LicenseDetails is what gets
			// returned.
			_GetLicenseInfo();
			return LicenseDetails;
		}

		public static void ClearLicense()
		{
			CSCache.Remove(LicenseKeyID.ToString());
		}

		public static bool IsLicenseAvailable { get { return Licensing.IsLicenseAvailable("Valbeto.FtpServer"); } }

        public static DateTime ExpirationDate
		{
			get { return _GetLicenseInfo().expires_on; }
		}

		public static int MaxConnections
		{
			get { return _GetLicenseInfo().max_connections; }
		}
	}
}
