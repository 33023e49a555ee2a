namespace Valbeto.Registration.Products
{
	/// <summary>
	/// A class for working with MailGateway
	/// </summary>
	public sealed class MailGateway : License
	{
		#region Protected Members

		/// <summary>
		/// The fallback allows no e-mail addresses, which disables the gateway unless a license is
		/// present.
		/// </summary>
		internal override License CreateBaseLicense()
		{
			MailGateway license =  new MailGateway();
			license.LicenseType = "MailGateway";
			license.MaxEmailAddresses = 0;
			return license;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Determines the maximum number of e-mail addresses for the MailGateway server
		/// </summary>
		public int MaxEmailAddresses
		{
			// Throws if the value is missing or is not an int.
			get { return (int)licensedValues[StringDecoder.Decode("ᒶᓊᓡᒮᓖᓊᓒᓕᒪᓍᓍᓛᓎᓜᓜᓎᓜ")]; }
			internal set { licensedValues[StringDecoder.Decode("ᒶᓊᓡᒮᓖᓊᓒᓕᒪᓍᓍᓛᓎᓜᓜᓎᓜ")] = value; }
		}

		#endregion
	}
}
