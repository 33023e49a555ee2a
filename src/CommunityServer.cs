/*
 * Exposes the community server product's licence tier and quota values as static properties. Each
 * getter calls _GetLicenseInfo() and reads one field of the instance it returns. Those fields
 * start with no tier set, a file gallery limit of 50 and a feed reader limit of 250. The
 * ...OrLocal properties also return true for web requests to one fixed host, and ClearLicense
 * removes the CSCache entry keyed by LicenseKeyID.
 */
using System;
using CommunityServer.Components;

namespace Valbeto.Registration
{
	public sealed partial class CommunityServer
	{
		/// <summary>
		/// A new Guid is generated when the type initializes, so the cache key differs on each run
		/// of the process.
		/// </summary>
		internal static Guid LicenseKeyID = Guid.NewGuid();
		internal static LicenseInfo LicenseDetails = new LicenseInfo();
		internal bool is_standard = false;
		internal bool is_professional = false;
		internal bool is_enterprise = false;
		internal int filegallery_limit = 50;
		internal int feedreader_limit = 250;

		public static LicenseInfo GetLicenseInfo()
		{
			// The value returned here is discarded, and the caller gets the static LicenseDetails
			// instead.
			_GetLicenseInfo();
			return LicenseDetails;
		}

		public static void ClearLicense()
		{
			CSCache.Remove(LicenseKeyID.ToString());
		}

		public static bool IsLicenseAvailable { get { return Licensing.IsLicenseAvailable("Valbeto.CommunityServer"); } }

        //Used to exempt the licence check on the subscribe host.
	    internal static bool IsLocalhost()
	    {
	        // IsWebRequest is tested first, so CurrentUri is read only during a web request.
	        return CSContext.Current.IsWebRequest && CSContext.Current.CurrentUri.Host == "subscribe.example";
	    }	    

		public static int FileGalleryLimit
		{
			get { return _GetLicenseInfo().filegallery_limit; }
		}

		public static int FeedReaderLimit
		{
			get { return _GetLicenseInfo().feedreader_limit; }
		}

		public static bool IsStandard
		{
			get { return _GetLicenseInfo().is_standard; }
		}

		public static bool IsProfessional
		{
			get { return _GetLicenseInfo().is_professional; }
		}

        public static bool IsEnterprise
		{
			get { return _GetLicenseInfo().is_enterprise; }
		}

		public static bool IsStandardOrLocal
		{
            get { return IsStandard || IsLocalhost(); }
		}

		public static bool IsProfessionalOrLocal
		{
            get { return IsProfessional || IsLocalhost(); }
		}

        public static bool IsEnterpriseOrLocal
		{
            get { return IsEnterprise || IsLocalhost(); }
		}

	}
}
