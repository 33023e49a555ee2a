/*
 * Exposes mail gateway licence values as static properties that read fields of the instance
 * _GetLicenseInfo() returns. ClearLicense removes the cache entry stored under LicenseKeyID.
 */
using System;
using CommunityServer.Components;

namespace Valbeto.Registration
{
	public sealed partial class MailGateway
	{
		internal static Guid LicenseKeyID = Guid.NewGuid();
		internal static LicenseInfo LicenseDetails = new LicenseInfo();
		/// <summary>
		/// This field starts at the moment the instance is constructed, and max_lists starts at
		/// zero.
		/// </summary>
		internal DateTime expires_on = DateTime.Now;
		internal int max_lists = 0;

		public static LicenseInfo GetLicenseInfo()
		{
			_GetLicenseInfo();
			return LicenseDetails;
		}

		public static void ClearLicense()
		{
			CSCache.Remove(LicenseKeyID.ToString());
		}

		public static bool IsLicenseAvailable { get { return Licensing.IsLicenseAvailable("Valbeto.MailGateway"); } }

		public static DateTime ExpirationDate
		{
			get { return _GetLicenseInfo().expires_on; }
		}

		public static int NumberOfLists
		{
			get { return _GetLicenseInfo().max_lists; }
		}
	}
}
