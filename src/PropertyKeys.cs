namespace Valbeto.Registration
{
	/// <summary>
	/// The names under which the products keep their licensed values.
	/// </summary>
	public static class PropertyKeys
	{
		public const string DisplayBranding = "DisplayBranding";
		public const string NumberOfDomains = "NumberOfDomains";
		public const string NumberOfBlogs = "NumberOfBlogs";
		public const string NumberOfForums = "NumberOfForums";
		public const string NumberOfGalleries = "NumberOfGalleries";
		public const string NumberOfGroups = "NumberOfGroups";
		public const string NumberOfContentMirrors = "NumberOfContentMirrors";
		public const string ComponentsEnabled = "ComponentsEnabled";
		public const string ModuleTypes = "ModuleTypes";

		/// <summary>
		/// The key that Licensing reads the edition under when it rebuilds the active licenses.
		/// </summary>
		public const string Edition = "ᒮᓍᓒᓝᓒᓘᓗ";
	}
}
