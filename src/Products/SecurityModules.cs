/*
 * Records which authentication modules a licence covers as one byte of flags in the inherited
 * licensedValues store. New licences start with none, single modules are tested by mask, and the
 * covered ones are listed as text.
 */
namespace Valbeto.Registration.Products
{
	public class SecurityModules : License
	{
		public enum ModuleType : byte
		{
			WindowsAuthentication = 0x01,
			PassportAuthentication = 0x02,
			FormsAuthentication = 0x04,
			CookieAuthentication = 0x08
		}

		internal override License CreateBaseLicense()

		{
			SecurityModules newLicense = new SecurityModules();

			newLicense.LicenseType = "SecurityModules";
			newLicense.ModuleTypes = 0;
			return newLicense;
		}

		public ModuleType ModuleTypes
		{
			get
			{
				// The entry is unboxed as a byte before the enum cast, matching what the setter
				// stores.
				return ((ModuleType)(byte)licensedValues[PropertyKeys.ModuleTypes]); 
			}
			set
			{
				licensedValues[PropertyKeys.ModuleTypes] = (byte)value;
			}
		}

		public bool IsModuleTypeLicensed(ModuleType type)
		{
			// Reads the raw byte and requires every bit of the requested type: 0x05 covers Windows
			// and Forms but not Cookie.
			return (((byte)licensedValues[PropertyKeys.ModuleTypes] & (byte)type) == (byte)type);
		}

		public override string GetDescriptiveValue(string key)
		{
			if (!licensedValues.ContainsKey(key))
				return string.Empty;
			switch (key)
			{
				case PropertyKeys.ModuleTypes:
					string value = string.Empty;
					// Names are appended in Windows, Forms, Cookie, Passport order, each with a
					// leading ", " that Substring(2) strips. So 0x05 gives "Windows
					// Authentication, Forms Authentication", and no bits gives "none".
					if ((ModuleTypes & ModuleType.WindowsAuthentication) == ModuleType.WindowsAuthentication)
					{
						value += ", Windows Authentication";
					}
					if ((ModuleTypes & ModuleType.FormsAuthentication) == ModuleType.FormsAuthentication)
					{
						value += ", Forms Authentication";
					}
					if ((ModuleTypes & ModuleType.CookieAuthentication) == ModuleType.CookieAuthentication)
					{
						value += ", Cookie Authentication";
					}
					if ((ModuleTypes & ModuleType.PassportAuthentication) == ModuleType.PassportAuthentication)
					{
						value += ", Passport Authentication";
					}
					if (value == string.Empty)
						return "none";
					else
						return value.Substring(2);
				default:
					return base.GetDescriptiveValue(key);
			}
		}
	}
}
