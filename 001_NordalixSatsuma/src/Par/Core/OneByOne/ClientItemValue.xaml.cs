/*
 * Shows a caption and a value as a user control, keeping both in dependency properties that its
 * markup can bind to through a DataContext set to itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nordalix.Satsuma.Par.Core.OneByOne
{
	/// <summary>
	/// Interaction logic for ClientItemValue.xaml
	/// </summary>
	internal partial class ClientItemValue : UserControl
	{
		public static readonly DependencyProperty CaptionProperty =
			DependencyProperty.Register("Caption", typeof(string), typeof(ClientItemValue));
		
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(string), typeof(ClientItemValue));
		
		public ClientItemValue(string caption, string value)
		{
			InitializeComponent();

			// The DataContext is set before the properties are assigned. Both properties are
			// registered without metadata, so they start as null.
			DataContext = this;
			Caption = caption;
			Value = value;
		}
		
		public string Caption
		{
			get { return (string)GetValue(CaptionProperty); }
			set { SetValue(CaptionProperty, value); }
		}

		public string Value
		{
			get { return (string)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
	}
}
