/*
 * Checks each licence file named on the command line by parsing it, and exits with code 1 at the
 * first file that fails. It then switches to private licensing, loads all the texts in one call,
 * and prints each licensee group with its licences. Finally it prints values read from the active
 * product licences.
 */
using System;
using System.IO;
using Valbeto.Registration;

namespace Valbeto.Registration.Example
{
	/// <summary>
	/// Does the host's part: loads the licence files named on the command line privately, then asks
	/// the library about each product.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Each text is kept at its argument's position, so the whole set can be loaded in one
			// call once every file has passed the check.
			string[] documents = new string[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				try
				{
					documents[i] = File.ReadAllText(args[i]);
					// The parsed collection is discarded: the call only checks the text, so a bad
					// file ends the run before anything is loaded.
					LicenseCollection.ParseLicense(documents[i]);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(args[i] + ": not a licence document: " + e.Message);
					return 1;
				}
			}

			// LoadLicense is refused with null in database mode, as the database tests show, so
			// the mode is set before it.
			Licensing.SetForPrivateLicensing();
			Licensing.LoadLicense(documents);

			foreach (LicenseCollection group in Licensing.LicenseGroups)
			{
				Console.WriteLine("{0} <{1}>, {2}: licence {3}, generated {4:yyyy-MM-dd HH:mm:ss}", group.Name, group.Email, group.Company, group.LicenseID, group.Generated);
				foreach (License license in group.Licenses)
					Console.WriteLine("  {0}: active {1}, leased {2}, expired {3}", license.LicenseType, license.IsActive, license.IsLeased(), license.IsExpired);
			}

			Console.WriteLine("CommunityServer: {0} edition, commercial {1}, components {2}", Licensing.CommunityServer.Edition, Licensing.CommunityServer.IsCommercial, Licensing.CommunityServer.GetDescriptiveValue(PropertyKeys.ComponentsEnabled));
			Console.WriteLine("SecurityModules: {0}", Licensing.SecurityModules.GetDescriptiveValue(PropertyKeys.ModuleTypes));
			Console.WriteLine("Graffiti: {0} users", Licensing.Graffiti.MaxUsers);
			Console.WriteLine("Evolution: {0} seats", Licensing.Evolution.NumberOfSeats);
			Console.WriteLine("NewsGateway: {0} connections", Licensing.NewsGateway.MaxSimultaneousConnections);
			Console.WriteLine("FtpGateway: {0} connections", Licensing.FtpGateway.MaxSimultaneousConnections);
			Console.WriteLine("MailGateway: {0} addresses", Licensing.MailGateway.MaxEmailAddresses);
			Console.WriteLine("Harvest: packages {0}", Licensing.Harvest.GetDescriptiveValue("ᒮᓗᓊᓋᓕᓎᓍᒹᓊᓌᓔᓊᓐᓎᓜ"));
			return 0;
		}
	}
}
