/*
 * Tests the parsing of licence texts, the merging of private licences into the active ones, each
 * product's rules and the read-only Licenses view. Document wraps the given license items in a
 * text with a fixed licensee. LoadPrivately switches to private mode and loads the given texts,
 * replacing whatever an earlier test loaded. The assembly attributes declare a VersionedProduct at
 * version 1.5, which the version-limit test compares against.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Valbeto.Registration;
using Valbeto.Registration.Products;
using Xunit;

// Licensing is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// GetProductVersions reads the versions of the assemblies of this company in the base directory.
[assembly: AssemblyCompany("ᒽᓎᓕᓕᓒᓐᓎᓗᓝᒉᒼᓢᓜᓝᓎᓖᓜᒕᒉᒲᓗᓌ")]
[assembly: LicensedProduct("VersionedProduct", Version = "1.5")]

namespace Valbeto.Registration.Tests
{
	public class LicensingTests
	{
		/// <summary>
		/// generated uses fourteen digits, year down to second, and is read back on a 24-hour
		/// clock, as the afternoon test checks.
		/// </summary>
		internal static string Document(string items, Guid id, string generated = "20261213093000")
		{
			return "<licenses><name>Ann Lee</name><email>ann@example.org</email><company>Example Ltd</company>"
				+ "<licenseid>" + id + "</licenseid><generated>" + generated + "</generated>"
				+ "<licensedata>" + items + "</licensedata></licenses>";
		}

		private static void LoadPrivately(params string[] documents)
		{
			Licensing.SetForPrivateLicensing();
			Licensing.LoadLicense(documents);
		}

		[Fact]
		public void ParseLicenseReadsLicenseeAndItems()
		{
			Guid id = Guid.NewGuid();
			// The second item has a type with no product class, so it becomes a GenericLicense
			// that keeps its "Seats" value as text.
			LicenseCollection collection = LicenseCollection.ParseLicense(Document(
				"<license type=\"CommunityServer\" expires=\"2027-06-30\" maxmajorversion=\"5\"><value name=\"Edition\">Professional</value><value name=\"NumberOfBlogs\">40</value></license>"
				+ "<license type=\"Unknown\"><value name=\"Seats\">7</value></license>", id));

			Assert.Equal(new[] { "Ann Lee", "ann@example.org", "Example Ltd" }, new[] { collection.Name, collection.Email, collection.Company });
			Assert.Equal(id, collection.LicenseID);
			Assert.Equal(new DateTime(2026, 12, 13, 9, 30, 0), collection.Generated);
			// The collection counts as leased because one of its items carries an expiry.
			Assert.True(collection.IsLeased);
			CommunityServer server = Assert.IsType<CommunityServer>(collection.Licenses[0]);
			Assert.Equal(CommunityServer.EditionType.Professional, server.Edition);
			Assert.Equal(40, server.NumberOfBlogs);
			Assert.Equal(5, server.MaxMajorVersion);
			Assert.True(server.IsLeased());
			Assert.False(server.IsExpired);
			License other = Assert.IsType<GenericLicense>(collection.Licenses[1]);
			Assert.Equal("Unknown", other.LicenseType);
			Assert.Equal("7", other.GetDescriptiveValue("Seats"));
			Assert.False(other.IsLeased());
		}

		[Fact]
		public void ParseLicenseReadsAfternoonGeneratedTime()
		{
			LicenseCollection collection = LicenseCollection.ParseLicense(Document("", Guid.NewGuid(), "20261213150000"));

			Assert.Equal(new DateTime(2026, 12, 13, 15, 0, 0), collection.Generated);
		}

		[Fact]
		public void PrivateLicensingMergesLicencesAndFallsBackToBaseLicences()
		{
			// Two documents hold licences for the same products, so their values merge: blogs 40 +
			// 10 = 50, branding false OR true = true, and the component lists join so that both
			// names are found.
			LoadPrivately(
				Document("<license type=\"CommunityServer\"><value name=\"Edition\">Professional</value><value name=\"NumberOfBlogs\">40</value><value name=\"DisplayBranding\">false</value><value name=\"ComponentsEnabled\">.forums.</value></license>"
					+ "<license type=\"SecurityModules\"><value name=\"ModuleTypes\">WindowsAuthentication</value></license>"
					+ "<license type=\"Graffiti\" expires=\"2001-01-01\"><value name=\"MaxUsers\">50</value></license>", Guid.NewGuid()),
				Document("<license type=\"CommunityServer\"><value name=\"NumberOfBlogs\">10</value><value name=\"DisplayBranding\">true</value><value name=\"ComponentsEnabled\">.blogs.</value></license>"
					+ "<license type=\"SecurityModules\"><value name=\"ModuleTypes\">FormsAuthentication</value></license>", Guid.NewGuid()));

			CommunityServer server = Licensing.CommunityServer;
			Assert.Equal(50, server.NumberOfBlogs);
			Assert.True(server.DisplayBranding);
			Assert.True(server.IsComponentEnabled("forums") && server.IsComponentEnabled("blogs"));
			Assert.Equal("Windows Authentication, Forms Authentication", Licensing.SecurityModules.GetDescriptiveValue(PropertyKeys.ModuleTypes));
			// Item 2 of the first group is the Graffiti licence whose expiry is long past, so it
			// is not taken into the active licences, and Graffiti shows its base value of 3 users.
			Assert.False(Licensing.LicenseGroups[0].Licenses[2].IsActive);
			Assert.True(Licensing.LicenseGroups[0].Licenses[0].IsActive);
			Assert.Equal(3, Licensing.Graffiti.MaxUsers);

			// With nothing loaded, only base licences remain: no security modules, and Evolution
			// is not licensed.
			LoadPrivately();
			Assert.Equal("none", Licensing.SecurityModules.GetDescriptiveValue(PropertyKeys.ModuleTypes));
			Assert.False(Licensing.Evolution.IsLicensed);
		}

		[Fact]
		public void CommunityServerEditionFollowsTheEditionRule()
		{
			// Without any CommunityServer licence, the edition comes out as Express.
			LoadPrivately();
			Assert.Equal(CommunityServer.EditionType.Express, Licensing.CommunityServer.Edition);
			Assert.NotNull(Licensing.SecurityModules);

			LoadPrivately(Document("<license type=\"CommunityServer\"><value name=\"Edition\">Enterprise</value><value name=\"NumberOfBlogs\">40</value></license>", Guid.NewGuid()));
			Assert.Equal(CommunityServer.EditionType.Enterprise, Licensing.CommunityServer.Edition);
			Assert.Equal(40, Licensing.CommunityServer.NumberOfBlogs);

			// An ALaCarte edition comes out as Express with 55 blogs rather than the 40 it names,
			// so the active values are not those of the loaded item alone.
			LoadPrivately(Document("<license type=\"CommunityServer\"><value name=\"Edition\">ALaCarte</value><value name=\"NumberOfBlogs\">40</value></license>", Guid.NewGuid()));
			Assert.Equal(CommunityServer.EditionType.Express, Licensing.CommunityServer.Edition);
			Assert.Equal(55, Licensing.CommunityServer.NumberOfBlogs);

			// One document with both a Personal and an Enterprise item gives Personal, not the
			// higher edition.
			LoadPrivately(Document("<license type=\"CommunityServer\"><value name=\"Edition\">Personal</value></license>"
				+ "<license type=\"CommunityServer\"><value name=\"Edition\">Enterprise</value></license>", Guid.NewGuid()));
			Assert.Equal(CommunityServer.EditionType.Personal, Licensing.CommunityServer.Edition);
		}

		[Fact]
		public void CommunityServerRules()
		{
			LicenseCollection collection = LicenseCollection.ParseLicense(Document(
				"<license type=\"CommunityServer\"><value name=\"Edition\">Enterprise</value><value name=\"ComponentsEnabled\">.Forums.blogs.</value></license>"
				+ "<license type=\"CommunityServer\"><value name=\"Edition\">Personal</value></license>", Guid.NewGuid()));
			CommunityServer enterprise = (CommunityServer)collection.Licenses[0];
			CommunityServer personal = (CommunityServer)collection.Licenses[1];

			// IsEdition is asserted case by case: Enterprise counts as Professional but not as
			// Express, and Personal counts as Express but not as SmallBusiness.
			Assert.True(enterprise.IsEdition(CommunityServer.EditionType.Professional));
			Assert.False(enterprise.IsEdition(CommunityServer.EditionType.Express));
			Assert.True(personal.IsEdition(CommunityServer.EditionType.Express));
			Assert.False(personal.IsEdition(CommunityServer.EditionType.SmallBusiness));
			Assert.True(enterprise.IsCommercial);
			Assert.False(personal.IsCommercial);
			// Components match as whole names between dots, ignoring case: "forums" is found in
			// ".Forums.blogs.", but "forum" is not.
			Assert.True(enterprise.IsComponentEnabled("forums"));
			Assert.False(enterprise.IsComponentEnabled("forum"));
			Assert.False(personal.IsComponentEnabled("forums"));
			Assert.Equal("Enterprise", enterprise.GetDescriptiveValue(PropertyKeys.Edition));
			Assert.Equal(".Forums.blogs.", enterprise.GetDescriptiveValue(PropertyKeys.ComponentsEnabled));
			// A licence without a components value shows empty text.
			Assert.Equal(string.Empty, personal.GetDescriptiveValue(PropertyKeys.ComponentsEnabled));
		}

		[Fact]
		public void SecurityModulesAndHarvestRules()
		{
			LicenseCollection collection = LicenseCollection.ParseLicense(Document(
				"<license type=\"SecurityModules\"><value name=\"ModuleTypes\">CookieAuthentication, PassportAuthentication</value></license>"
				+ "<license type=\"Harvest\"><value name=\"ᒮᓗᓊᓋᓕᓎᓍᒹᓊᓌᓔᓊᓐᓎᓜ\">'forum';;'blogs';</value></license>"
				+ "<license type=\"Harvest\"><value name=\"ᒮᓗᓊᓋᓕᓎᓍᒹᓊᓌᓔᓊᓐᓎᓜ\"></value></license>", Guid.NewGuid()));
			SecurityModules modules = (SecurityModules)collection.Licenses[0];
			Harvest harvest = (Harvest)collection.Licenses[1];

			// Module names are read from a comma-separated list, and the shown value splits each
			// name into spaced words.
			Assert.True(modules.IsModuleTypeLicensed(SecurityModules.ModuleType.CookieAuthentication));
			Assert.False(modules.IsModuleTypeLicensed(SecurityModules.ModuleType.WindowsAuthentication));
			Assert.Equal("Cookie Authentication, Passport Authentication", modules.GetDescriptiveValue(PropertyKeys.ModuleTypes));
			// Package names are matched whole, ignoring case, so "Forum" matches 'forum' but
			// "blog" does not match 'blogs'.
			Assert.True(harvest.IsPackageEnabled("Forum"));
			Assert.False(harvest.IsPackageEnabled("blog"));
			// The empty entry between the two semicolons is dropped, and the remaining names are
			// shown joined by ", ".
			Assert.Equal("'forum', 'blogs'", harvest.GetDescriptiveValue("ᒮᓗᓊᓋᓕᓎᓍᒹᓊᓌᓔᓊᓐᓎᓜ"));
			// A Harvest licence with an empty packages value shows "None".
			Assert.Equal("None", collection.Licenses[2].GetDescriptiveValue("ᒮᓗᓊᓋᓕᓎᓍᒹᓊᓌᓔᓊᓐᓎᓜ"));
		}

		[Fact]
		public void VersionLimitComparesWholeVersions()
		{
			// The product is at version 1.5: a 2.0 limit covers it even though its minor part is
			// 0, while a 1.4 limit does not, because 1.5 is higher than 1.4.
			LoadPrivately(Document("<license type=\"VersionedProduct\" maxmajorversion=\"2\" maxminorversion=\"0\"/>"
				+ "<license type=\"VersionedProduct\" maxmajorversion=\"1\" maxminorversion=\"4\"/>", Guid.NewGuid()));

			Assert.True(Licensing.LicenseGroups[0].Licenses[0].IsActive);
			Assert.False(Licensing.LicenseGroups[0].Licenses[1].IsActive);
			Assert.True(Licensing.Licenses.ContainsKey("VersionedProduct"));
		}

		[Fact]
		public void LicensesRefuseWritesAndCopy()
		{
			LoadPrivately();

			// The Licenses view refuses Add and Remove with NotSupportedException, yet it still
			// enumerates all of its entries.
			Assert.Throws<NotSupportedException>(() => Licensing.Licenses.Add("Graffiti", null));
			Assert.Throws<NotSupportedException>(() => Licensing.Licenses.Remove("Graffiti"));
			Assert.Equal(Licensing.Licenses.Count, new List<KeyValuePair<string, License>>(Licensing.Licenses).Count);
		}

		[Fact]
		public void RetrieveLicenseEndsInLicensingException()
		{
			// Asking for an unknown, freshly made id ends in LicensingException rather than in
			// null.
			Assert.Throws<LicensingException>(() => Licensing.RetrieveLicense(Guid.NewGuid()));
		}
	}
}
