using System;

namespace Valbeto.Registration
{
    /// <summary>
    /// Provides a license information object.
    /// </summary>
	public struct LicenseInfo
	{
		public string LicenseType;
		public string Name;
        public string Version;

        /// <summary>
        /// Gets or sets the level of the license.
        /// </summary>
        /// <value>The level.</value>
		public string Level;

        /// <summary>
        /// Gets or sets the expiration date of the license.
        /// </summary>
        /// <value>The expires.</value>
		public DateTime Expires;
	}
}
