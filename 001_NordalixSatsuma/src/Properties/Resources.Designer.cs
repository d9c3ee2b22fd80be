namespace Nordalix.Satsuma.Properties
{
	using System.Resources;

	/// <summary>
	/// The part's string resources (Resources.resx), read by name through a ResourceManager:
	/// the language bundle "Satsuma" (Satsuma.xml), the field specification "par_specification"
	/// (par_specification.xml) and the theme dictionaries "Blue", "Silver" and "Britney".
	/// </summary>
	internal class Resources
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
					_resourceManager = new ResourceManager(typeof(Resources));

				return _resourceManager;
			}
		}
	}
}
