using System;

namespace Valbeto.Registration.Products
{
	/// <summary>
	/// A class for working with Harvest
	/// </summary>
	public sealed class Harvest : License
	{
		#region Protected Members

		/// <summary>
		/// Builds the fallback Harvest license that is added when no valid Harvest license is
		/// active, so lookups of this type never return null.
		/// </summary>
		internal override License CreateBaseLicense()
		{
			Harvest license =  new Harvest();
			license.LicenseType = "Harvest";
			license.IsLicensed = false;
			return license;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Determine if the License is currently active
		/// </summary>
		public bool IsLicensed
		{
			get { return (bool)licensedValues[StringDecoder.Decode("ᒲᓜᒵᓒᓌᓎᓗᓜᓎᓍ")]; }
			internal set { licensedValues[StringDecoder.Decode("ᒲᓜᒵᓒᓌᓎᓗᓜᓎᓍ")] = value; }
		}

		/// <summary>
		/// Is the package enabled for your license?
		/// </summary>
		/// <param name="component">The component you would like to check the license for</param>
		public bool IsPackageEnabled(string component)
		{
			// With no package entry, every package check reports disabled, including for an empty
			// component name.
			if(!licensedValues.ContainsKey(StringDecoder.Decode("ᒮᓗᓊᓋᓕᓎᓍᒹᓊᓌᓔᓊᓐᓎᓜ")))
				return false;
			
			string packageList = licensedValues[StringDecoder.Decode("ᒮᓗᓊᓋᓕᓎᓍᒹᓊᓌᓔᓊᓐᓎᓜ")] as string;
			if(packageList == null)
				return false;

			// Matching is case-insensitive and needs the name wrapped in single quotes, so "Forum"
			// matches only "'forum'" in the list and not "'forums'". A null component throws here.
			return packageList.ToLower().Contains("'" + component.ToLower() + "'");
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Gets a descriptive value for the given key
		/// </summary>
		public override string GetDescriptiveValue(string key)
		{
			if(!licensedValues.ContainsKey(key))
				return string.Empty;

			if(key == StringDecoder.Decode("ᒮᓗᓊᓋᓕᓎᓍᒹᓊᓌᓔᓊᓐᓎᓜ"))
			{
				// Entries are split on ';' with empties dropped, so "a;;b;" shows as "a, b" and an
				// empty list shows "None".
				string[] packages = ((string)licensedValues[StringDecoder.Decode("ᒮᓗᓊᓋᓕᓎᓍᒹᓊᓌᓔᓊᓐᓎᓜ")]).Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
				if(packages.Length > 0)
					return String.Join(", ", packages);
				return "None";
			}
			return base.GetDescriptiveValue(key);
		}

		#endregion
	}
}
