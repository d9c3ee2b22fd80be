/*
 * Tracks the current visual theme and serves its resources. On first use, GetThemeResource parses
 * a XAML string resource named after the theme value into a cached ResourceDictionary. Changing
 * Theme drops that cache, so the next lookup loads the new theme. GetThemeDictionary instead
 * returns a ready dictionary from Nordalix.Themes and does not touch the cache.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.IO;
using System.Windows.Markup;

namespace Nordalix.Satsuma.Utility.Core
{
    internal static class Themes
    {
        static private ResourceDictionary _resources = null;
        static private SatsumaTheme _theme = SatsumaTheme.Blue;

        public static SatsumaTheme Theme
        {
            get
            {
                return _theme;
            }
            set
            {
                // Setting the same theme again keeps the cache.
                if (_theme != value)
                {
                    _resources = null;
                    _theme = value;
                }
            }
        }

        public static Brush ConvertToBrush(object value)
        {
            BrushConverter converter = new BrushConverter();
            // Accepts values the WPF converter understands, such as "Red" or "#FF0000"; anything
            // else makes ConvertFrom throw.
            return (Brush)converter.ConvertFrom(value);
        }

        public static Color ConvertToColor(object value)
        {
            ColorConverter converter = new ColorConverter();
            return (Color)converter.ConvertFrom(value);
        }

        internal static Brush GetBrush(string key)
        {
            // Returns null both when the key is missing and when its resource is not a Brush.
            return GetThemeResource(key) as Brush;
        }

        internal static Style GetStyle(string key)
        {
            return GetThemeResource(key) as Style;
        }

        internal static object GetThemeResource(string key)
        {
            if (_resources == null)
            {
                object resource = Globals.GetResource(_theme.ToString(), null);
                // When the resource is missing or empty, the cache stays null, so every later
                // lookup tries to load it again and returns null.
                if (resource != null && !string.IsNullOrEmpty(resource.ToString()))
                {
                    // The parsed root must be a ResourceDictionary, or the cast throws.
                    _resources = (ResourceDictionary)XamlReader.Load(XmlReader.Create(new StringReader(resource.ToString())));
                }
            }

            if (_resources != null && _resources.Contains(key))
            {
                return _resources[key];
            }

            return null;
        }

        internal static ResourceDictionary GetThemeDictionary()
        {
            switch (_theme)
            {
                case SatsumaTheme.Silver:
                    return Nordalix.Themes.NordalixTheme.Silver;
                case SatsumaTheme.Britney:
                    return Nordalix.Themes.NordalixTheme.Britney;
                default:
                    return Nordalix.Themes.NordalixTheme.Blue;
            }
        }
    }
}
