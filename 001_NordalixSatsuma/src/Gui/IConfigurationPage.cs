namespace Nordalix.Satsuma.Gui
{
	public interface IConfigurationPage
	{
		void Apply();

		/// <summary>
		/// The name of the application that this configuration is for.
		/// </summary>
		/// <remarks>
		/// This is currently used when translating the page name.
		/// </remarks>
		string ApplicationName
		{
			get;
		}

		/// <summary>
		/// The name of the configuration page.
		/// </summary>
		/// <remarks>
		/// This is currently used when translating the page name.
		/// </remarks>
		string PageName
		{
			get;
		}
	}
}
