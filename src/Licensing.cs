using System;
using System.Collections.Generic;

namespace Valbeto.Registration
{
	/// <summary>
	/// A partial class for managing licensing information
	/// </summary>
	public sealed partial class Licensing
	{
		#region Private Members

		/// <summary>
		/// MinValue forces a load on the first read.
		/// </summary>
		internal static DateTime nextRefreshTime = DateTime.MinValue;

		/// <summary>
		/// Starts in database mode. Only SetForPrivateLicensing turns it off.
		/// </summary>
		internal static bool isDatabaseLicensing = true;

		/// <summary>
		/// stateLock guards reads and the cached views. loadLock guards the reloads that rebuild
		/// the stores.
		/// </summary>
		internal static readonly object stateLock = new object();
		internal static readonly object loadLock = new object();

		internal readonly static IList<LicenseCollection> licenseCollections = new List<LicenseCollection>();
		internal readonly static IDictionary<string, License> activeLicenses = new Dictionary<string, License>();

		#endregion

		#region Public Properties

		/// <summary>
		/// Wraps the live list, so later clears and reloads show through it. It is reset to null on
		/// every rebuild.
		/// </summary>
		internal static System.Collections.ObjectModel.ReadOnlyCollection<LicenseCollection> cachedLicenseGroups = null;
		/// <summary>
		/// Returns a list of actual license collections
		/// </summary>
		/// <remarks>
		/// This list is an actual XML license
		/// </remarks>
		public static System.Collections.ObjectModel.ReadOnlyCollection<LicenseCollection> LicenseGroups
		{
			get
			{
				lock (stateLock)
				{
					EnsureCurrent();

					if (cachedLicenseGroups == null)
						cachedLicenseGroups = new System.Collections.ObjectModel.ReadOnlyCollection<LicenseCollection>(licenseCollections);
					return cachedLicenseGroups;
				}
			}
		}

		/// <summary>
		/// Wraps the live dictionary without copying it, so callers that enumerate during a reload
		/// can see it change.
		/// </summary>
		internal static ReadOnlyDictionary<string, License> cachedLicenses = null;
		/// <summary>
		/// Returns a read-only list of licenses
		/// </summary>
		/// <remarks>
		/// This list is a summary of what the licensed properties are.
		/// </remarks>
		public static ReadOnlyDictionary<string, License> Licenses
		{
			get
			{
				lock (stateLock)
				{
					EnsureCurrent();

					if (cachedLicenses == null)
						cachedLicenses = new ReadOnlyDictionary<string, License>(activeLicenses);
					return cachedLicenses;
				}
			}
		}

		/// <summary>
		/// Returns a Community Server license
		/// </summary>
		public static Valbeto.Registration.Products.CommunityServer CommunityServer
		{
			// Null when no active license of this name exists or the stored object is of another
			// type.
			get { return FindLicense("CommunityServer") as Valbeto.Registration.Products.CommunityServer; }
		}

		/// <summary>
		/// Returns a SecurityModules license
		/// </summary>
		public static Valbeto.Registration.Products.SecurityModules SecurityModules
		{
			get { return FindLicense("SecurityModules") as Valbeto.Registration.Products.SecurityModules; }
		}

		/// <summary>
		/// Returns a NewsGateway license
		/// </summary>
		public static Valbeto.Registration.Products.NewsGateway NewsGateway
		{
			get { return FindLicense("NewsGateway") as Valbeto.Registration.Products.NewsGateway; }
		}

		/// <summary>
		/// Returns a FtpGateway license
		/// </summary>
		public static Valbeto.Registration.Products.FtpGateway FtpGateway
		{
			get { return FindLicense("FtpGateway") as Valbeto.Registration.Products.FtpGateway; }
		}

		/// <summary>
		/// Returns a MailGateway license
		/// </summary>
		public static Valbeto.Registration.Products.MailGateway MailGateway
		{
			get { return FindLicense("MailGateway") as Valbeto.Registration.Products.MailGateway; }
		}

		/// <summary>
		/// Returns a Graffiti license
		/// </summary>
		public static Valbeto.Registration.Products.Graffiti Graffiti
		{
			get { return FindLicense("Graffiti") as Valbeto.Registration.Products.Graffiti; }
		}

		/// <summary>
		/// Returns a Harvest license
		/// </summary>
		public static Valbeto.Registration.Products.Harvest Harvest
		{
			get { return FindLicense("Harvest") as Valbeto.Registration.Products.Harvest; }
		}

		/// <summary>
		/// Returns a Evolution license
		/// </summary>
		public static Valbeto.Registration.Products.Evolution Evolution
		{
			get { return FindLicense("Evolution") as Valbeto.Registration.Products.Evolution; }
		}

		/// <summary>
		/// Returns a license given the name of that license
		/// </summary>
		internal static Valbeto.Registration.License FindLicense(string name)
		{
			lock(stateLock)
			{
				EnsureCurrent();

				if(activeLicenses.ContainsKey(name))
					return activeLicenses[name];
				else
					return null;
			}
		}

		internal static void ReloadLicenses()
		{
			lock(loadLock)
			{
				LoadFromDatabase();
			}
		}

		/// <summary>
		/// Called under stateLock, and takes loadLock inside it. Acquiring them in the opposite
		/// order could deadlock.
		/// </summary>
		internal static void EnsureCurrent()
		{
			//Reload the licenses every 30 minutes
			if(nextRefreshTime < DateTime.Now)
			{
				lock(loadLock)
				{
					LoadFromDatabase();
				}
			}
		}

		#endregion
	}
}
