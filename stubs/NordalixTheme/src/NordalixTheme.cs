// Stand-in for the maker's theme library (namespace Nordalix.Themes): the three resource
// dictionaries part 001 merges into its windows, one per SatsumaTheme. Each holds the theme's
// background, foreground and accent brushes and an implicit Button style that uses them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Nordalix.Themes
{
    public static class NordalixTheme
    {
        public static readonly ResourceDictionary Blue = Create(Color.FromRgb(0xEA, 0xF1, 0xFB), Color.FromRgb(0x1F, 0x3A, 0x60), Color.FromRgb(0x3C, 0x7F, 0xB1));
        public static readonly ResourceDictionary Silver = Create(Color.FromRgb(0xF2, 0xF2, 0xF2), Color.FromRgb(0x30, 0x30, 0x30), Color.FromRgb(0x8A, 0x8A, 0x8A));
        public static readonly ResourceDictionary Britney = Create(Color.FromRgb(0xFD, 0xEE, 0xF4), Color.FromRgb(0x5A, 0x1F, 0x3A), Color.FromRgb(0xD0, 0x64, 0x8C));

        static ResourceDictionary Create(Color background, Color foreground, Color accent)
        {
            var dictionary = new ResourceDictionary();
            dictionary["BackgroundBrush"] = new SolidColorBrush(background);
            dictionary["ForegroundBrush"] = new SolidColorBrush(foreground);
            dictionary["AccentBrush"] = new SolidColorBrush(accent);

            var button = new Style(typeof(Button));
            button.Setters.Add(new Setter(Control.BackgroundProperty, dictionary["BackgroundBrush"]));
            button.Setters.Add(new Setter(Control.ForegroundProperty, dictionary["ForegroundBrush"]));
            button.Setters.Add(new Setter(Control.BorderBrushProperty, dictionary["AccentBrush"]));
            dictionary[typeof(Button)] = button;

            return dictionary;
        }
    }
}
