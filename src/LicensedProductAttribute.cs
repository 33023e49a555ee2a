using System;

namespace Valbeto.Registration
{
	/// <summary>
	/// A custom attribute used to designate a particular license as in-use by a given dependent assembly
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class LicensedProductAttribute : Attribute
	{
		/// <summary>
		/// The type name must match a License's LicenseType, or the version is never used in the
		/// check.
		/// </summary>
		internal string licenseTypeName;
		/// <summary>
		/// Null or empty means the assembly's own version is used.
		/// </summary>
		internal string versionText = null;

		/// <summary>
		/// Create a new licensed product attribute.
		/// </summary>
		/// <param name="licenseType">The type of license that is required to enable the module product.</param>
		public LicensedProductAttribute(string licenseType) { this.licenseTypeName = licenseType; }

		/// <summary>
		/// Return the license type that is required to enable this module product.
		/// </summary>
		public string LicenseType { get { return licenseTypeName; } }

		/// <summary>
		/// Return the version of the module product.
		/// </summary>
		public string Version { get { return versionText; } set { versionText = value; } }
	}
}
