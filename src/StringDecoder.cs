namespace Valbeto.Registration
{
	/// <summary>
	/// Gives back the strings that the code passes through it.
	/// </summary>
	internal static class StringDecoder
	{
		/// <summary>
		/// Returns the text unchanged.
		/// </summary>
		public static string Decode(string text)
		{
			return text;
		}
	}
}
