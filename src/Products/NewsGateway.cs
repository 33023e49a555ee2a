namespace Valbeto.Registration.Products
{
	/// <summary>
	/// A class for working with NewsGateway
	/// </summary>
	public sealed class NewsGateway : License
	{
		#region Protected Members

		/// <summary>
		/// The unlicensed NewsGateway fallback allows 2 simultaneous connections.
		/// </summary>
		internal override License CreateBaseLicense()
		{
			NewsGateway license =  new NewsGateway();
			license.LicenseType = "NewsGateway";
			license.MaxSimultaneousConnections = 2;
			return license;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Determines the maximum number of SimultaneousConnections for the NewsGateway server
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
