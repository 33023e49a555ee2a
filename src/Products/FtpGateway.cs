namespace Valbeto.Registration.Products
{
	/// <summary>
	/// A class for working with FtpGateway
	/// </summary>
	public sealed class FtpGateway : License
	{
		#region Protected Members

		/// <summary>
		/// The unlicensed FtpGateway fallback allows 2 simultaneous connections.
		/// </summary>
		internal override License CreateBaseLicense()
		{
			FtpGateway license =  new FtpGateway();
			license.LicenseType = "FtpGateway";
			license.MaxSimultaneousConnections = 2;
			return license;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Determines the maximum number of SimultaneousConnections for the FtpGateway server
		/// </summary>
		public int MaxSimultaneousConnections
		{
			// Throws if the value is missing or is not an int.
			get { return (int)licensedValues[StringDecoder.Decode("ᒶᓊᓡᒼᓒᓖᓞᓕᓝᓊᓗᓎᓘᓞᓜᒬᓘᓗᓗᓎᓌᓝᓒᓘᓗᓜ")]; }
			internal set { licensedValues[StringDecoder.Decode("ᒶᓊᓡᒼᓒᓖᓞᓕᓝᓊᓗᓎᓘᓞᓜᒬᓘᓗᓗᓎᓌᓝᓒᓘᓗᓜ")] = value; }
		}

		#endregion
	}
}
