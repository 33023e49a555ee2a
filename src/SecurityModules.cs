/*
 * Exposes which authentication modules the licence allows, its expiry date, and the connection cap
 * that applies after expiry. Each value is read from a field of the instance _GetLicenseInfo()
 * returns.
 */
using System;
using CommunityServer.Components;

namespace Valbeto.Registration
{
	public sealed partial class SecurityModules
	{
		#region Enums
		/// <summary>
		/// Each member is a distinct bit, so members can be combined with |; for example,
		/// FormsAuthentication | CookieAuthentication is 12.
		/// </summary>
		public enum ModuleType : byte
		{
			WindowsAuthentication = 1,
			PassportAuthentication = 2,
			FormsAuthentication = 4,
			CookieAuthentication = 8,
		}
		#endregion

		internal static Guid LicenseKeyID = Guid.NewGuid();
		internal static LicenseInfo LicenseDetails = new LicenseInfo();
		/// <summary>
		/// This field starts one minute after the instance is constructed.
		/// </summary>
		internal DateTime expires_on = DateTime.Now.AddMinutes(1);
		internal int max_connections_after_expires = 2;
		/// <summary>
		/// 0xFF sets every bit of the byte, so all four members are included.
		/// </summary>
		internal ModuleType module_types = (ModuleType)0xFF;

		public static LicenseInfo GetLicenseInfo()
		{
			_GetLicenseInfo();
			return LicenseDetails;
		}

		public static void ClearLicense()
		{
			CSCache.Remove(LicenseKeyID.ToString());
		}

		public static bool IsLicenseAvailable { get { return Licensing.IsLicenseAvailable("Valbeto.SecurityModules"); } }

		public static DateTime ExpirationDate
		{
			get { return _GetLicenseInfo().expires_on; }
		}

		public static int MaxConnectionsAfterExpires
		{
			get { return _GetLicenseInfo().max_connections_after_expires; }
		}

		public static ModuleType ModuleTypes
		{
			get { return _GetLicenseInfo().module_types; }
		}
	}
}
