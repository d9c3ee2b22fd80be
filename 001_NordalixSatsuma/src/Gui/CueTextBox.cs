using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Nordalix.Satsuma.Gui
{
    /// <summary>
    /// Sets a send query-style cue text to a TextBox.
    /// </summary>
    /// <value>Cue text in grey italic style is displayed until the TextBox contains text.</value>
    class CueTextBox : TextBox
    {
        protected static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(String),
                                        typeof(CueTextBox));

        private string _cueText = string.Empty;

        /// <summary>
        /// Creates a new CueTextBox and sets default Style.
        /// </summary>
        public CueTextBox()
        {
            // Paste text from clipboard
            CommandBindings.Add(new CommandBinding(
               ApplicationCommands.Paste,
               null,
               OnPaste
               ));

            // Set grey italic unless there is normal style in resources
            SetResourceReference(CueTextBox.StyleProperty, typeof(TextBox));
        }

        /// <summary>
        /// Unique key of the text box.
        /// </summary>
        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        /// <summary>
        /// Text to appear in the text box when the user empties it.
        /// </summary>
        public string CueText
        {
            get
            {
                return _cueText;
            }
            set
            {
                if (string.Compare(value, _cueText) != 0)
                {
                    _cueText = value;

                    if (string.IsNullOrEmpty(_cueText))
                    {
                        if (IsStyleCaption)
                            SetStyleNormal();
                    }
                    else if (string.IsNullOrEmpty(base.Text) || IsStyleCaption)
                        SetStyleCaption(_cueText);
                }
            }
        }

        /// <summary>
        /// Style is Italic when the cue text is displayed.
        /// </summary>
        private bool IsStyleCaption { get { return FontStyles.Italic == FontStyle; } }

        /// <summary>
        /// Getter hides the CueText when it is displayed. Setter depicts the style caption when text is empty.
        /// </summary>
        public new string Text
        {
            get
            {
                return (IsStyleCaption) ? string.Empty : base.Text;
            }
            set
            {
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(_cueText) && !IsFocused)
                    SetStyleCaption(_cueText);
                else
                    SetStyleNormal(value);
            }
        }

        /// <summary>
        /// Make cue text visible when the text box looses focus.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(_cueText))
                SetStyleCaption(_cueText);
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Delete style caption and cue text when the user pastes text.
        /// </summary>
        private void OnPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsStyleCaption)
                SetStyleNormal(string.Empty);
        }

        /// <summary>
        /// Ignore editing and caret keys while the cue text is displayed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsStyleCaption && (e.Key == System.Windows.Input.Key.Back || e.Key == System.Windows.Input.Key.Delete ||
                e.Key == System.Windows.Input.Key.Home || e.Key == System.Windows.Input.Key.End ||e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right))
                e.Handled = true;
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Put the caret at the beginning of the Text property. The cue text is not included in the Text property.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (IsStyleCaption)
            {
                if (!IsFocused) Focus();
                CaretIndex = 0;
                e.Handled = true;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Delete style caption and cue text when input enters.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (IsStyleCaption)
                SetStyleNormal(string.Empty);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Show Cue text in grey italic style when text box is empty.
        /// </summary>
        public void SetCueStyle()
        {
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(_cueText))
                SetStyleCaption(_cueText);
        }

        /// <summary>
        /// Set style Italic, grey text color.
        /// </summary>
        /// <param name="text"></param>
        private void SetStyleCaption(string text)
        {
            BrushConverter bc = new BrushConverter();
            this.FontStyle = FontStyles.Italic;
            this.Foreground = bc.ConvertFrom("#FF828790") as Brush;
            base.Text = text;
        }

        /// <summary>
        /// Set style normal and text color black.
        /// </summary>
        private void SetStyleNormal()
        {
            this.FontStyle = FontStyles.Normal;
            this.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Set style normal, text color black and text = text.
        /// </summary>
        /// <param name="text"></param>
        private void SetStyleNormal(string text)
        {
            this.FontStyle = FontStyles.Normal;
            this.Foreground = Brushes.Black;
            base.Text = text;
        }
    }
}
