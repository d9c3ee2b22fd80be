/*
 * Maps a bound bool to a WPF Visibility. With no parameter, true shows and false collapses, and a
 * parameter of true reverses that. Anything unparseable, or any failure, stays Visible.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Nordalix.Satsuma.Utility
{
    public class BoolToCollapsedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
			Visibility result = Visibility.Visible;

			try
			{
				bool input = true;
				bool setting = false;

				// Get the conversion argument.
				if (parameter != null)
				{
					if (!bool.TryParse(parameter.ToString(), out setting))
					{
						input = false;
					}
				}

				if (value != null)
				{
					if (bool.TryParse(value.ToString(), out input))
					{
						// Collapses when the value equals the setting. For example, value false
						// with no parameter (setting false) collapses, and value true with
						// parameter "True" also collapses.
						if ((!input && !setting) || (input && setting))
						{
							result = Visibility.Collapsed;
						}
					}
				}
			}
			catch
			{
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value;
		}
	}
}
