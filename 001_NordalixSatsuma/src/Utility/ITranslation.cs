/*
 * Translation lookup by key, optionally filling in values, for a settable language.
 */
namespace Nordalix.Satsuma.Utility
{
	public interface ITranslation
	{
		string Application { get; }
		string Language { get; set; }

		string GetString(string key);
		string GetString(string key, params string[] values);
	}
}
