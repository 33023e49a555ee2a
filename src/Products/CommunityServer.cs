/*
 * Exposes one product's licence terms as typed properties over the inherited licensedValues store
 * and answers feature checks from them. CreateBaseLicense builds the default Express licence.
 * Edition checks compare bit masks, and IsEditionOrLocal also passes requests from the local
 * machine. GetDescriptiveValue renders the edition and component entries as text and defers other
 * keys to the base class.
 */
namespace Valbeto.Registration.Products
{
	using System;
	using System.Web;

	#region enums
	public sealed class CommunityServer : License
	{
		/// <summary>
		/// Editions are bit masks in which higher editions carry the bits of lower ones:
		/// Professional 0x0C holds SmallBusiness 0x04, and Enterprise 0x1C holds both.
		/// </summary>
		public enum EditionType : byte
		{
			ALaCarte = 0x00,
			Express = 0x01,
			Personal = 0x03,
			SmallBusiness = 0x04,
			Professional = 0x0C,
			Enterprise = 0x1C
		}

		#region Constructors and Destructors
        public CommunityServer()
        {
            valuesToNotMerge.Add(PropertyKeys.Edition);
        }
		#endregion

		#region Public Methods and Properties

		internal override License CreateBaseLicense()
		{
			// Defaults are Express edition with branding shown, one domain, 15 blogs, forums and
			// galleries, 5 groups and no mirrors. No ComponentsEnabled entry is set, so
			// IsComponentEnabled returns false for every component.
			CommunityServer newLicense = new CommunityServer();

			newLicense.LicenseType = "CommunityServer";
            newLicense.ProductName = "Community Server 2008";
			newLicense.Edition = EditionType.Express;
			newLicense.NumberOfDomains = 1;
			newLicense.DisplayBranding = true;
			newLicense.NumberOfBlogs = 15;
			newLicense.NumberOfForums = 15;
			newLicense.NumberOfGalleries = 15;
			newLicense.NumberOfGroups = 5;
			newLicense.NumberOfContentMirrors = 0;
			return newLicense;
		}

		/// <summary>
		/// Each getter unboxes the stored object straight to its type, so the entry must exist and
		/// hold exactly that type.
		/// </summary>
		public bool DisplayBranding
		{
			get
			{
				return (bool)licensedValues[PropertyKeys.DisplayBranding]; 
			}
			internal set
			{
				licensedValues[PropertyKeys.DisplayBranding] = value;
			}
		}

		public int NumberOfDomains
		{
			get
			{
				return (int)licensedValues[PropertyKeys.NumberOfDomains];
			}
			internal set
			{
				licensedValues[PropertyKeys.NumberOfDomains] = value;
			}
		}

		public int NumberOfBlogs
		{
			get
			{
				return (int)licensedValues[PropertyKeys.NumberOfBlogs];
			}
			internal set
			{
				licensedValues[PropertyKeys.NumberOfBlogs] = value;
			}
		}

		public int NumberOfForums
		{
			get
			{
				return (int)licensedValues[PropertyKeys.NumberOfForums];
			}
			internal set
			{
				licensedValues[PropertyKeys.NumberOfForums] = value;
			}
		}

		public int NumberOfGalleries
		{
			get
			{
				return (int)licensedValues[PropertyKeys.NumberOfGalleries];
			}
			internal set
			{
				licensedValues[PropertyKeys.NumberOfGalleries] = value;
			}
		}

		public int NumberOfGroups
		{
			get
			{
				return (int)licensedValues[PropertyKeys.NumberOfGroups];
			}
			internal set
			{
				licensedValues[PropertyKeys.NumberOfGroups] = value;
			}
		}

		public int NumberOfContentMirrors
		{
			get
			{
				return (int)licensedValues[PropertyKeys.NumberOfContentMirrors];
			}
			internal set
			{
				licensedValues[PropertyKeys.NumberOfContentMirrors] = value;
			}
		}

		/// <summary>
		/// Components match case-insensitively as dot-delimited names: a stored ".Blogs.Forums."
		/// enables "forums" but not "blog".
		/// </summary>
		public bool IsComponentEnabled(string component)
		{
			if (!licensedValues.ContainsKey(PropertyKeys.ComponentsEnabled))
				return false;

			string components = (licensedValues[PropertyKeys.ComponentsEnabled] as string);
			if(components == null) return false;
			return (components.ToLower().Contains("." + component.ToLower() + "."));
		}

		public EditionType Edition
		{
			get
			{
				return (EditionType)licensedValues[PropertyKeys.Edition]; 
			}
			internal set
			{
				licensedValues[PropertyKeys.Edition] = (byte)value;
			}
		}

		/// <summary>
		/// True when every bit of the requested edition is set in the licensed one. Enterprise 0x1C
		/// &amp; Professional 0x0C gives 0x0C, so true. Personal 0x03 &amp; SmallBusiness 0x04
		/// gives 0, so false. ALaCarte is 0 and matches any edition.
		/// </summary>
		public bool IsEdition(EditionType edition)
		{
			return (((byte)Edition & (byte)edition) == (byte)edition);
		}

		public bool IsEditionOrLocal(EditionType edition)
		{
			return (IsEdition(edition) || IsLocal);
		}

		public bool IsCommercial
		{
			get
			{
				// Commercial means the Express bit 0x01 is clear, so Express and Personal are not
				// commercial, while SmallBusiness, Professional, Enterprise and ALaCarte are.
				return (((Edition & EditionType.Express) == EditionType.Express) == false);
			}
		}

		public bool IsLocal
		{
			get
			{
				// Outside a request HttpContext.Current is null, and any exception from reading it
				// is swallowed, so both cases count as not local.
				HttpContext context = null;
				try
				{
                    context = HttpContext.Current;
				}
				catch { }
				if(context != null && context.Request.IsLocal)
					return true;

				return false;
			}
		}

		public override string GetDescriptiveValue(string key)
		{
			if (!licensedValues.ContainsKey(key))
				return string.Empty;

			switch (key)
			{
				case PropertyKeys.Edition:
					return ((EditionType)licensedValues[key]).ToString();
				case PropertyKeys.ComponentsEnabled:
					// Entries are split on ';' with empty ones dropped: "blogs;forums;" gives
					// "blogs, forums", and ";" alone gives "none".
					string[] components = ((string)licensedValues[key]).Split(new [] { ';' },StringSplitOptions.RemoveEmptyEntries);
					if (components.Length > 0)
						return string.Join(", ",components);
					else
						return "none";
				default:
					return base.GetDescriptiveValue(key);
			}
		}
		#endregion
	}
	#endregion

	
}
