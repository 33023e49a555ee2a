namespace Valbeto.Registration.Products
{
	/// <summary>
	/// A class for working with Graffiti
	/// </summary>
	public sealed class Graffiti : License
	{
		#region Protected Members

		/// <summary>
		/// The unlicensed Graffiti fallback still allows 3 users.
		/// </summary>
		internal override License CreateBaseLicense()
		{
			Graffiti license =  new Graffiti();
			license.LicenseType = "Graffiti";
			license.MaxUsers = 3;
			license.IsLicensed = false;
			return license;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Determines the maximum number of users for the Graffiti server
		/// </summary>
		public int MaxUsers
		{
			// Throws if a license lacks this value, because the cast needs an int to be present.
			get { return (int)licensedValues[StringDecoder.Decode("ᒶᓊᓡᒾᓜᓎᓛᓜ")]; }
			internal set { licensedValues[StringDecoder.Decode("ᒶᓊᓡᒾᓜᓎᓛᓜ")] = value; }
		}

		/// <summary>
		/// Determine if the Graffiti product is currently licensed
		/// </summary>
		public bool IsLicensed
		{
			get { return (bool)licensedValues[StringDecoder.Decode("ᒲᓜᒵᓒᓌᓎᓗᓜᓎᓍ")]; }
			internal set { licensedValues[StringDecoder.Decode("ᒲᓜᒵᓒᓌᓎᓗᓜᓎᓍ")] = value; }
		}
		#endregion
	}
}
