using System;

namespace Valbeto.Registration
{
	/// <summary>
	/// Exceptions thrown by the licensing system.
	/// </summary>
	public class LicensingException : Exception
	{
		/// <summary>
		/// Create a new licensing exception with the specified message and inner exception.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="e">The inner exception.</param>
		public LicensingException(string message, Exception e) : base(message, e) {}
	}
}
