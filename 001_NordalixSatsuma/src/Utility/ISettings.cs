/*
 * Typed settings store contract in which each getter and setter comes in string, int, bool and
 * object forms, plus an overload that takes params section names to address a nested location.
 */
namespace Nordalix.Satsuma.Utility
{
	public interface ISettings
	{
		string GetValue(string name, string defaultValue);

		/// <summary>
		/// The static type of defaultValue picks the overload, so a string literal or null binds
		/// here rather than to object. With no sections given, C# prefers the overload without
		/// sections.
		/// </summary>
		string GetValue(string name, string defaultValue, params string[] sections);

		int GetValue(string name, int defaultValue);

		int GetValue(string name, int defaultValue, params string[] sections);

		bool GetValue(string name, bool defaultValue);

		bool GetValue(string name, bool defaultValue, params string[] sections);
		object GetValue(string name, object defaultValue);

		object GetValue(string name, object defaultValue, params string[] sections);

		void SetValue(string name, string value);

		void SetValue(string name, string value, params string[] sections);

		void SetValue(string name, int value);

		void SetValue(string name, int value, params string[] sections);

		void SetValue(string name, bool value);

		void SetValue(string name, bool value, params string[] sections);

		void SetValue(string name, object value);

		void SetValue(string name, object value, params string[] sections);
	}
}
