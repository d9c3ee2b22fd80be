/*
 * A single task row that shows a text beside either a busy indicator or a done image, both in the
 * same grid cell. BeginTask shows the indicator; EndTask swaps in the image and sets the final
 * text.
 */
using System.Windows;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par.Core.Import
{
	/// <summary>
	/// Interaction logic for WorkFileTaskControl.xaml
	/// </summary>
	internal partial class WorkFileTaskControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Text dependency property.
		/// </summary>
		protected static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(WorkFileTaskControl));

		/// <summary>
		/// Constructor:
		/// </summary>
		public WorkFileTaskControl()
		{
			InitializeComponent();

			DataContext = this;

			// Theme overrides.
			Resources.MergedDictionaries.Add(Nordalix.Themes.NordalixTheme.Blue);
		}

		/// <summary>
		/// Task text.
		/// </summary>
		public string Text
		{
			get
			{
				return (string)GetValue(TextProperty);
			}
			set
			{
				SetValue(TextProperty, value);
			}
		}

		/// <summary>
		/// Task begin.
		/// </summary>
		public void BeginTask(string message)
		{
			Text = message;

			// Exactly one of the two elements is visible at a time, since they overlap.
			DoneImage.Visibility = System.Windows.Visibility.Hidden;
			Loader.Visibility = System.Windows.Visibility.Visible;
		}

		/// <summary>
		/// Task end.
		/// </summary>
		public void EndTask(string message, bool succeeded)
		{
			Text = message;

			// Hidden rather than Collapsed keeps the 16 by 16 slot in place, so the text does not
			// shift when the two elements swap.
			Loader.Visibility = System.Windows.Visibility.Hidden;
			DoneImage.Visibility = succeeded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
		}
	}
}
