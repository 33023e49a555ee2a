// Stand-in for the web platform's DataProvider, which hosts this library and is not shipped with
// it. It reads the connection string and the database owner from the application's configuration
// file.
using System.Configuration;

namespace Valbeto.Common.Components
{
	public static class DataProvider
	{
		/// <summary>
		/// The connection string named "Registration" in connectionStrings.
		/// </summary>
		public static string GetConnectionString()
		{
			return ConfigurationManager.ConnectionStrings["Registration"].ConnectionString;
		}

		/// <summary>
		/// The appSettings value "DatabaseOwner", which prefixes every stored procedure name.
		/// </summary>
		public static string GetDatabaseOwner()
		{
			return ConfigurationManager.AppSettings["DatabaseOwner"];
		}
	}
}
