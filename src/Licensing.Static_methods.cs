using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Data;
using System.Data.SqlClient;

using Valbeto.Common.Components;
using System.IO;
using System.Reflection;
using System.Web;

namespace Valbeto.Registration
{
	public sealed partial class Licensing
	{
		#region Public Methods

		/// <summary>
		/// Switches licensing away from the database so that licenses are only loaded
		/// through <see cref="LoadLicense"/>, and rebuilds the active licenses.
		/// </summary>
		/// <example>
		/// <code>
		/// Valbeto.Registration.Licensing.SetForPrivateLicensing();
		/// </code>
		/// </example>
		public static void SetForPrivateLicensing()
		{
			// The flag is cleared before the rebuild so later database loads and saves do nothing
			// from here on.
			isDatabaseLicensing = false;
			lock (loadLock)
			{
				RebuildActiveLicenses();
			}
		}

		/// <summary>
		/// <para>Loads a list of license in string form in memory ignoring the registration database masterstore</para>
		/// </summary>
		/// <param name="licenseXml">A IList{string} to load</param>
		/// <example>
		/// <code>
		/// IList&lt;Guid&gt; ids = Valbeto.Registration.Licensing.LoadLicense(new string[] {"license1Xml", "license2Xml"});
		/// </code>
		/// </example>
		/// <returns>Returns a IList{Guid} of the license instances in memory</returns>
		public static IList<Guid> LoadLicense(string[] licenseXml)
		{
			// Returns null while database licensing is on; call SetForPrivateLicensing first.
			if(isDatabaseLicensing)
				return null;

			lock(loadLock)
			{
				// Both stores are cleared under the load lock so readers never see a mix of old
				// and new licenses. A parse failure leaves them empty and skips the rebuild.
				licenseCollections.Clear();
				activeLicenses.Clear();
				List<Guid> response = new List<Guid>();

				foreach(string lic in licenseXml)
				{
					LicenseCollection newLicense = LicenseCollection.ParseLicense(lic);
					licenseCollections.Add(newLicense);
					response.Add(newLicense.LicenseID);
				}

				RebuildActiveLicenses();

				return response;
			}
		}
		#endregion

		#region Private Members

		/// <summary>
		/// Callers must hold loadLock, because this clears and refills the shared stores in place.
		/// </summary>
		internal static void LoadFromDatabase()
		{
			if(!isDatabaseLicensing)
				return;

			licenseCollections.Clear();
			activeLicenses.Clear();

			using (SqlConnection cn = new SqlConnection(DataProvider.GetConnectionString()))
			{

				SqlCommand cmd = new SqlCommand(DataProvider.GetDatabaseOwner() + StringDecoder.Decode("ᒗᓌᓜᓈᒵᓒᓌᓎᓗᓜᓎᓜᓈᒰᓎᓝ"), cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cn.Open();

				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// A row that fails to parse, or that has the wrong column types, is
						// dropped so that the other licenses still load.
						try
						{
							LicenseCollection newLicense = LicenseCollection.ParseLicense((string)reader[StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎᒿᓊᓕᓞᓎ")]);
							newLicense.Installed = (DateTime)reader[StringDecoder.Decode("ᒲᓗᓜᓝᓊᓕᓕᒭᓊᓝᓎ")];
							licenseCollections.Add(newLicense);
						}
						catch
						{
						}
					}
					reader.Close();
				}
				cn.Close();
			}

			RebuildActiveLicenses();

			// The next automatic reload is due 30 minutes after a successful load. If this throws,
			// the time stays in the past and the next read tries the load again.
			nextRefreshTime = DateTime.Now.AddMinutes(30);
		}

		/// <summary>
		/// Merges every unexpired license whose product version is in range into one active license
		/// per type. Call it only on cleared stores, because it only adds to them.
		/// </summary>
		internal static void RebuildActiveLicenses()
		{
			Dictionary<string, Version> licensedProductVersions = GetProductVersions();

			foreach (LicenseCollection lc in licenseCollections)
			{
				foreach (License license in lc.LicenseItems)
				{
					if (license.IsExpired)
						continue;

					// A license for a product with no installed assembly is still accepted, and no
					// version check is made.
					if (!licensedProductVersions.ContainsKey(license.LicenseType) || IsVersionCompatible(license, licensedProductVersions[license.LicenseType]))
					{
						if (!activeLicenses.ContainsKey(license.LicenseType))
						{
							activeLicenses.Add(license.LicenseType, (License)license.Clone());
						}
						else
						{
							// Several licenses for the same type are folded together in collection
							// order.
							activeLicenses[license.LicenseType] = License.CombineValues(activeLicenses[license.LicenseType], license);
						}
						license.IsActive = true;
					}
				}
			}

			//Get the instances of the Licenses in the assembly
			Assembly assembly = Assembly.Load(typeof(LicenseCollection).Assembly.FullName);
			foreach(Type type  in assembly.GetTypes())
			{
				if(type.IsPublic && type.IsSubclassOf(typeof(License)))
				{
					object instance = assembly.CreateInstance(type.FullName);
					License derivedInstance = instance as License;
					if(derivedInstance != null)
					{
						//Use base instance
						License baseInstance = derivedInstance.CreateBaseLicense();
						// Only types with no active license get a base license, so real licenses
						// always take precedence.
						if(baseInstance != null && !activeLicenses.ContainsKey(baseInstance.LicenseType))
							activeLicenses.Add(baseInstance.LicenseType, baseInstance);
					}
				}
			}
        
			//We are going to create a trick to always enable the Community Server license
			if(activeLicenses["CommunityServer"].GetValue<byte>(StringDecoder.Decode("ᒮᓍᓒᓝᓒᓘᓗ")) == (byte)0)
			{
				// This lookup throws if no CommunityServer entry exists, so a public
				// CommunityServer License subclass must stay in this assembly.
				Products.CommunityServer serverLicense = new Valbeto.Registration.Products.CommunityServer();
				activeLicenses["CommunityServer"] = License.CombineValues(serverLicense.CreateBaseLicense(), activeLicenses["CommunityServer"]);
			}

			//Reset the read-only dictionaries
			cachedLicenseGroups = null;
			// Clearing the cached wrappers makes the next read build fresh views of the stores.
			cachedLicenses = null;
		}

		#endregion

		/// <summary>
		/// Updates a single license
		/// </summary>
		public static void UpdateLicense(string license)
		{
			try
			{
				// The license is saved even when parsing succeeds but the version does not match.
				// The reload in finally runs even on failure.
				LicenseCollection lic = LicenseCollection.ParseLicense(license);
				SaveLicense(lic.LicenseID, license);
			}
			catch(Exception e)
			{
				throw new LicensingException(StringDecoder.Decode("ᒮᓛᓛᓘᓛᒉᓠᓒᓝᓑᒉᒵᓒᓌᓎᓗᓜᓒᓗᓐᒗᒾᓙᓍᓊᓝᓎᒵᓒᓌᓎᓗᓜᓎᒑᒒ"), e);
			}
			finally
			{
				ReloadLicenses();
			}
		}

		/// <summary>
		/// Retrieves a license from the license server
		/// </summary>
		/// <param name="licenseID">The license ID to retrieve</param>
		public static void RetrieveLicense(Guid licenseID)
		{
			try
			{
				HttpWebRequest request = TRequest.CreateRequest(StringDecoder.Decode("ᓑᓝᓝᓙᒣᒘᒘᓐᓎᓝᒗᓌᓘᓖᓖᓞᓗᓒᓝᓢᓜᓎᓛᓟᓎᓛᒗᓘᓛᓐᒘᓕᓒᓌᓎᓗᓜᓎᒗᓊᓜᓑᓡᒨᓕᓒᓌᓎᓗᓜᓎᒲᒭᒦ") + licenseID.ToString());
				if (request == null)
					throw new Exception(StringDecoder.Decode("ᒻᓎᓚᓞᓎᓜᓝᒉᓏᓊᓒᓕᓎᓍ"));
				HttpWebResponse response = request.GetResponse() as HttpWebResponse;
				// A not-found reply is skipped without error, although most HTTP error statuses
				// make GetResponse throw before this point.
				if (response.StatusCode != HttpStatusCode.NotFound)
				{
					Stream stream = response.GetResponseStream();
					StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8);
					string license = reader.ReadToEnd();
					reader.Close();
					UpdateLicense(license);
				}
				response.Close();
			}

			catch (LicensingException)
			{
				// Rethrown as is, so an error from UpdateLicense is not wrapped a second time.
				throw;
			}

			catch (Exception ex)
			{
				throw new LicensingException(StringDecoder.Decode("ᒮᓛᓛᓘᓛᒉᓠᓒᓝᓑᓒᓗᒉᒵᓒᓌᓎᓗᓜᓒᓗᓐᒗᒻᓎᓝᓛᓒᓎᓟᓎᒵᓒᓌᓎᓗᓜᓎᒑᒒ"), ex);
			}
		}

		/// <summary>
		/// Which versions of the products are being licensed here and what are the versions?
		/// </summary>
		internal static Dictionary<string, Version> GetProductVersions()
		{
			Dictionary<string, Version> licensedProductVersions = new Dictionary<string, Version>();

			string basePath;

			// Outside a web request, such as in a background thread, the assemblies are read from
			// the application base directory.
			if(HttpContext.Current == null)
				basePath = AppDomain.CurrentDomain.BaseDirectory;
			else
				basePath = HttpContext.Current.Server.MapPath("~/bin");

			string[] files = Directory.GetFileSystemEntries(basePath, "*.dll");
			for (int i = 0, len = files.Length; i < len; i++)
			{
				try
				{
					// Files that cannot be loaded or inspected are skipped silently.
					Assembly assembly = Assembly.LoadFrom(files[i]);
					Attribute[] attributes = Attribute.GetCustomAttributes(assembly, typeof (LicensedProductAttribute));
					if (attributes == null || attributes.Length == 0)
						continue;
					AssemblyCompanyAttribute company = Attribute.GetCustomAttribute(assembly, typeof (AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
					if (company == null || !company.Company.StartsWith(StringDecoder.Decode("ᒽᓎᓕᓕᓒᓐᓎᓗᓝᒉᒼᓢᓜᓝᓎᓖᓜᒕᒉᒲᓗᓌ")))
						continue;
					foreach (Attribute attribute in attributes)
					{
						LicensedProductAttribute licensedProductAttribute = attribute as LicensedProductAttribute;
						if (licensedProductAttribute == null)
							continue;
						// The first assembly found for a license type wins, and the result depends
						// on file enumeration order.
						if (licensedProductVersions.ContainsKey(licensedProductAttribute.LicenseType))
							continue;
						var version = assembly.GetName().Version;
						// An explicit Version on the attribute overrides the assembly version. A
						// malformed string throws and skips the whole assembly.
						if (!String.IsNullOrEmpty(licensedProductAttribute.Version))
							version = new Version(licensedProductAttribute.Version);
						licensedProductVersions.Add(licensedProductAttribute.LicenseType, version);
					}
				}
				catch
				{
				}
			}

			return licensedProductVersions;
		}

		/// <summary>
		/// A component of -1 means no limit. The versions compare as versions: the minor counts
		/// only where the majors are equal, the revision only where both are equal.
		/// </summary>
		internal static bool IsVersionCompatible(License license, Version productVersion)
		{
			if (license.MaxMajorVersion != -1 && license.MaxMajorVersion != productVersion.Major)
				return license.MaxMajorVersion > productVersion.Major;
			if (license.MaxMinorVersion != -1 && license.MaxMinorVersion != productVersion.Minor)
				return license.MaxMinorVersion > productVersion.Minor;
			if (license.MaxRevisionVersion != -1 && license.MaxRevisionVersion < productVersion.Revision)
				return false;
			return true;
		}

		/// <summary>
		/// Adds a license to the system
		/// </summary>
		internal static void SaveLicense(Guid licenseID, string license)
		{
			// Does nothing in private mode, so the license is not stored.
			if(!isDatabaseLicensing)
				return;

			using (SqlConnection cn = new SqlConnection(DataProvider.GetConnectionString()))
			{
				SqlCommand cmd = new SqlCommand(DataProvider.GetDatabaseOwner() + StringDecoder.Decode("ᒗᓌᓜᓈᒵᓒᓌᓎᓗᓜᓎᓜᓈᒾᓙᓍᓊᓝᓎ"), cn);
				cmd.CommandType = CommandType.StoredProcedure;

				cmd.Parameters.Add("@LicenseID", SqlDbType.UniqueIdentifier).Value = licenseID;
				cmd.Parameters.Add(StringDecoder.Decode("ᒩᒵᓒᓌᓎᓗᓜᓎᒿᓊᓕᓞᓎ"), SqlDbType.NText).Value = license;

				cn.Open();
				cmd.ExecuteNonQuery();
				cn.Close();
			}
		}

		/// <summary>
		/// Deletes a license
		/// </summary>
		/// <param name="licenseID">The license id to delete</param>
		public static void DeleteLicense(Guid licenseID)
		{
			if(!isDatabaseLicensing)
				return;

			try
			{
				using (SqlConnection cn = new SqlConnection(DataProvider.GetConnectionString()))
				{
					SqlCommand cmd = new SqlCommand(DataProvider.GetDatabaseOwner() + StringDecoder.Decode("ᒗᓌᓜᓈᒵᓒᓌᓎᓗᓜᓎᓜᓈᒭᓎᓕᓎᓝᓎ"), cn);
					cmd.CommandType = CommandType.StoredProcedure;

					cmd.Parameters.Add("@LicenseID", SqlDbType.UniqueIdentifier).Value = licenseID;

					cn.Open();
					cmd.ExecuteNonQuery();
					cn.Close();
				}
			}
			catch(Exception ex)
			{
				throw new Exception(StringDecoder.Decode("ᒮᓛᓛᓘᓛᒉᓠᓒᓝᓑᒉᒵᓒᓌᓎᓗᓜᓒᓗᓐᒗᒭᓎᓕᓎᓝᓎᒵᓒᓌᓎᓗᓜᓎᒑᒒ"), ex);
			}
			finally
			{
				ReloadLicenses();
			}
		}

		/// <summary>
		/// Returns a IDictionary&lt;string, int> of the license type name and the current number
		/// of instances in the registration datastore.
		/// </summary>
		public static IDictionary<string, int> GetLicenseUsage()
		{
			if(!isDatabaseLicensing)
				return null;

			try
			{
				using (SqlConnection cn = new SqlConnection(DataProvider.GetConnectionString()))
				{
					SqlCommand cmd = new SqlCommand(DataProvider.GetDatabaseOwner() + StringDecoder.Decode("ᒗᓌᓜᓈᒵᓒᓌᓎᓗᓜᓎᓜᓈᒰᓎᓝᒾᓜᓊᓐᓎ"), cn);
					IDictionary<string, int> counts = new Dictionary<string, int>();

					cmd.CommandType = CommandType.StoredProcedure;
					cn.Open();
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						// Only the first row is read, and each column name becomes a license type.
						// An empty result makes the cast throw, which is wrapped below.
						reader.Read();
						for (int i=0; i < reader.FieldCount; i++)
						{
							counts.Add(reader.GetName(i),(int)reader[i]);
						}

						reader.Close();
					}
					cn.Close();
					return counts;
				}
			}
			catch(Exception ex)
			{
				throw new Exception(StringDecoder.Decode("ᒮᓛᓛᓘᓛᒉᓠᓒᓝᓑᒉᒵᓒᓌᓎᓗᓜᓒᓗᓐᒗᒰᓎᓝᒵᓒᓌᓎᓗᓜᓎᒾᓜᓊᓐᓎᒑᒒ"), ex);
			}
		}

	}
}
