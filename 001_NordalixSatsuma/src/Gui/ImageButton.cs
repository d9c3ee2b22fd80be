/*
 * Builds the button's content once in the constructor as a horizontal panel of an image and a text
 * block. The change callbacks of the Image and Text dependency properties copy each new value into
 * those children, so values set by code, binding or style all show.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Nordalix.Satsuma.Gui
{
    /// <summary>
    /// A button that shows an image followed by a text.
    /// </summary>
    public class ImageButton : Button
    {
        /// <summary>
        /// With a null default, the callback does not run until a value is set, so the image stays
        /// empty until then.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageButton),
                new PropertyMetadata(null, (d, e) => ((ImageButton)d)._image.Source = (ImageSource)e.NewValue));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ImageButton),
                new PropertyMetadata(string.Empty, (d, e) => ((ImageButton)d)._text.Text = (string)e.NewValue));

        /// <summary>
        /// Field initializers run before the constructor body, so both children exist when they are
        /// added to the panel. The right margin of 4 keeps the image apart from the text.
        /// </summary>
        private readonly Image _image = new Image { Stretch = Stretch.None, Margin = new Thickness(0, 0, 4, 0) };
        private readonly TextBlock _text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

        public ImageButton()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_image);
            panel.Children.Add(_text);
            Content = panel;
        }

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
