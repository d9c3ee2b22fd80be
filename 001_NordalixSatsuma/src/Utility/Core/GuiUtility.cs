/*
 * Finds a descendant of a WPF element by type, and optionally by name, in a depth-first walk of
 * the visual tree.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
 
namespace Nordalix.Satsuma.Utility.Core
{
    internal static class GuiUtility
    {
        public static T FindChild<T>(DependencyObject parent, string childName) where T:DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T child = null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject o = VisualTreeHelper.GetChild(parent, i);
                // Children that are not T are searched recursively; a T child is never descended
                // into, so a match nested inside a non-matching T is not found.
                if ((o as T) == null)
                {
                    child = FindChild<T>(o, childName);
                    if (child != null)
                    {
                        break;
                    }
                    continue;
                }
                // With a name given, only a FrameworkElement with exactly that Name matches; with
                // no name, the first T found is returned.
                if (!string.IsNullOrEmpty(childName))
                {
                    FrameworkElement f = o as FrameworkElement;
                    if (f != null && f.Name == childName)
                    {
                        child = (T)o;
                        break;
                    }
                    continue;
                }
                child = (T)o;
                break;
            }

            return child;
        }
    }
}
