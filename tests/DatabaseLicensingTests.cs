/*
 * Runs Licensing in database mode against the in-memory TDS server, which is started afresh for
 * each test and stopped in Dispose. Because the stored licences live in that server's memory,
 * every test begins with an empty store. The tests write licence texts through UpdateLicense and
 * DeleteLicense and read the results back through the static Licensing members.
 */
using System;
using System.Data.SqlClient;
using Valbeto.Common.Components;
using Valbeto.Registration;
using Xunit;

namespace Valbeto.Registration.Tests
{
	/// <summary>
	/// Database licensing against the SQL Server stand-in, started afresh for each test on the
	/// port of the configured connection string.
	/// </summary>
	public class DatabaseLicensingTests : IDisposable
	{
		private readonly SqlServerStandIn.TdsServer server;

		public DatabaseLicensingTests()
		{
			string dataSource = new SqlConnectionStringBuilder(DataProvider.GetConnectionString()).DataSource;
			// The data source must have the form "host,port": the port is the part after the
			// comma, and without a comma Split(',')[1] throws.
			server = new SqlServerStandIn.TdsServer(int.Parse(dataSource.Split(',')[1]), DataProvider.GetDatabaseOwner());
			server.Start();
			Licensing.isDatabaseLicensing = true;
			Licensing.nextRefreshTime = DateTime.MinValue;
		}

		public void Dispose()
		{
			server.Dispose();
		}

		private static string Graffiti(Guid id, int users)
		{
			return LicensingTests.Document("<license type=\"Graffiti\"><value name=\"MaxUsers\">" + users + "</value></license>", id);
		}

		[Fact]
		public void UpdatedLicenceIsShown()
		{
			Guid id = Guid.NewGuid();
			Licensing.UpdateLicense(Graffiti(id, 10));

			Assert.Equal(10, Licensing.Graffiti.MaxUsers);
			LicenseCollection group = Assert.Single(Licensing.LicenseGroups);
			Assert.Equal(id, group.LicenseID);
			Assert.InRange(group.Installed, DateTime.Now.AddMinutes(-1), DateTime.Now);
		}

		[Fact]
		public void DeletedLicenceIsGone()
		{
			Guid id = Guid.NewGuid();
			Licensing.UpdateLicense(Graffiti(id, 10));

			Licensing.DeleteLicense(id);
			Assert.Empty(Licensing.LicenseGroups);
			// With its only licence deleted, Graffiti falls back to its base licence of 3 users,
			// the same value the private tests see for an expired item.
			Assert.Equal(3, Licensing.Graffiti.MaxUsers);
		}

		[Fact]
		public void UsageCountsLicenceItemsPerType()
		{
			Licensing.UpdateLicense(LicensingTests.Document("<license type=\"Graffiti\"/><license type=\"Graffiti\"/><license type=\"CommunityServer\"/>", Guid.NewGuid()));
			Licensing.UpdateLicense(Graffiti(Guid.NewGuid(), 5));

			var usage = Licensing.GetLicenseUsage();
			Assert.Equal(2, usage.Count);
			// The count is per license item, not per document: two Graffiti items in the first
			// document plus one in the second give 3.
			Assert.Equal(3, usage["Graffiti"]);
			Assert.Equal(1, usage["CommunityServer"]);
		}

		[Fact]
		public void UpdateOfBrokenTextStoresNothing()
		{
			// The text is not well-formed XML, so the update fails with LicensingException, and
			// the assertion below checks that no group was stored.
			Assert.Throws<LicensingException>(() => Licensing.UpdateLicense("<licenses><licenseid>broken"));

			Assert.Empty(Licensing.LicenseGroups);
		}

		[Fact]
		public void LoadLicenseIsRefusedInDatabaseMode()
		{
			Assert.Null(Licensing.LoadLicense(new[] { Graffiti(Guid.NewGuid(), 10) }));
		}
	}
}
