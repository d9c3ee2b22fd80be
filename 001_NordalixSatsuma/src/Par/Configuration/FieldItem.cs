/*
 * A list box item that holds a header and a value as string dependency properties and passes a
 * double-click to whichever handler was assigned to OnEdit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Nordalix.Satsuma.Par.Configuration
{
	public partial class FieldItem : ListBoxItem
	{
		#region Constructors and destructors

		public FieldItem()
		{
			InitializeComponent();

			// Binding to itself lets the item's XAML reach Header and Value directly.
			this.DataContext = this;
		}

		public FieldItem(String header, String value)
		{
			InitializeComponent();

			this.DataContext = this;

			this.Header = header;
			this.Value = value;
		}

		#endregion

		#region Properties

		public String Header
		{
			get
			{
				return (String)this.GetValue(HeaderProperty);
			}

			set
			{
				this.SetValue(HeaderProperty, value);
			}
		}

		public String Value
		{
			get
			{
				return (String)this.GetValue(ValueProperty);
			}

			set
			{
				this.SetValue(ValueProperty, value);
			}
		}

		#endregion

		#region Methods

		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			base.OnMouseDoubleClick(e);

			// Runs after the base handling; with no handler assigned, the double-click does
			// nothing more.
			if (this.OnEdit != null)
			{
				this.OnEdit(this, new RoutedEventArgs());
			}
		}

		#endregion

		#region Fields

		public static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register("Header", typeof(String), typeof(FieldItem));

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(String), typeof(FieldItem ));

		#endregion

		#region Events

		/// <summary>
		/// Called with the item as sender and empty routed event args.
		/// </summary>
		public RoutedEventHandler OnEdit;

		#endregion
	}
}
