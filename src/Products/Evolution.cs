namespace Valbeto.Registration.Products
{
	/// <summary>
	/// A class for working with Evolution
	/// </summary>
	public sealed class Evolution : License
	{
		#region Protected Members

		/// <summary>
		/// The fallback leaves Evolution unlicensed with zero seats. ProductName is set only for
		/// this product.
		/// </summary>
		internal override License CreateBaseLicense()
		{
			Evolution license =  new Evolution();
			license.LicenseType = "Evolution";
			license.ProductName = "Evolution";
			license.IsLicensed = false;
			license.NumberOfSeats = 0;
			return license;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Determine if the Evolution product is currently licensed
		/// </summary>
		public bool IsLicensed
		{
			// Throws if a license does not carry this flag.
			get { return (bool)licensedValues[StringDecoder.Decode("ᒲᓜᒵᓒᓌᓎᓗᓜᓎᓍ")]; }
			internal set { licensedValues[StringDecoder.Decode("ᒲᓜᒵᓒᓌᓎᓗᓜᓎᓍ")] = value; }
		}

		/// <summary>
		/// The number of seats to allow when working with Evolution
		/// </summary>
		public int NumberOfSeats
		{
			get { return (int)licensedValues[StringDecoder.Decode("ᒷᓞᓖᓋᓎᓛᒸᓏᒼᓎᓊᓝᓜ")]; }
			internal set { licensedValues[StringDecoder.Decode("ᒷᓞᓖᓋᓎᓛᒸᓏᒼᓎᓊᓝᓜ")] = value; }
		}

		#endregion
	}
}
