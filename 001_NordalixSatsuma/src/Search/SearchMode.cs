namespace Nordalix.Satsuma.Search
{
	public enum SearchMode
	{
		/// <summary>
		/// Only search for records that correspond to the current selection.
		/// </summary>
		Current,

		/// <summary>
		/// Search for records that correspond to the current selection and
		/// records connected to the current registration date in SOS_module.
		/// </summary>
		Any,

		/// <summary>
		/// Update the current record: the name the search manager uses for <see cref="Current"/>.
		/// </summary>
		Update = Current,
	}
}
