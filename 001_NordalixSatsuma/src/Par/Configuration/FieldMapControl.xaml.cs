/*
 * Lets the user map one client field to an expression built from specification input fields,
 * editing the Header and Value of a single FieldItem. Initialize must supply the client and table
 * before EditItem runs. EditItem fills the client-field combo, fills the fields popup once, loads
 * the expression and makes the control visible. Choosing a client field can pre-fill an empty
 * expression through GuessCompanyExpression or GuessPersonExpression when guessing is allowed.
 * Apply copies the combo text and expression back into the item and raises the bubbling Apply
 * event, while Cancel raises Cancel and leaves the item untouched.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using log4net;

using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Par.Specification;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par.Configuration
{
	public partial class FieldMapControl : UserControl
	{
		#region Constructors and destructors

		public FieldMapControl()
		{
			this.InitializeComponent();

			this.DataContext = this;
		}

		#endregion

		#region Events

		/// <summary>
		/// Backed by the routed ApplyEvent, which bubbles, so handlers can also be attached on an
		/// ancestor element.
		/// </summary>
		public event RoutedEventHandler Apply
		{
			add
			{
				this.AddHandler(FieldMapControl.ApplyEvent, value);
			}
			remove
			{
				this.RemoveHandler(FieldMapControl.ApplyEvent, value);
			}
		}

		public event RoutedEventHandler Cancel
		{
			add
			{
				this.AddHandler(FieldMapControl.CancelEvent, value);
			}
			remove
			{
				this.RemoveHandler(FieldMapControl.CancelEvent, value);
			}
		}

		#endregion

		#region Others

		private static readonly log4net.ILog _log =
			ClientLog.GetLog(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Properties

		/// <summary>
		/// Caption texts bound from XAML; UserControl_Loaded fills them from the language bundle.
		/// </summary>
		protected String ApplyTitle
		{
			get
			{
				return (String)this.GetValue(ApplyTitleProperty);
			}

			set
			{
				this.SetValue(ApplyTitleProperty, value);
			}
		}

		protected String CancelTitle
		{
			get
			{
				return (String)this.GetValue(CancelTitleProperty);
			}

			set
			{
				this.SetValue(CancelTitleProperty, value);
			}
		}

		protected String ClientFieldTitle
		{
			get
			{
				return (String)this.GetValue(ClientFieldTitleProperty);
			}

			set
			{
				this.SetValue(ClientFieldTitleProperty, value);
			}
		}

		protected String ExpressionTitle
		{
			get
			{
				return (String)this.GetValue(ExpressionTitleProperty);
			}

			set
			{
				this.SetValue(ExpressionTitleProperty, value);
			}
		}

		protected String FieldsTitle
		{
			get
			{
				return (String)this.GetValue(FieldsTitleProperty);
			}

			set
			{
				this.SetValue(FieldsTitleProperty, value);
			}
		}

		protected String FunctionsTitle
		{
			get
			{
				return (String)this.GetValue(FunctionsTitleProperty);
			}

			set
			{
				this.SetValue(FunctionsTitleProperty, value);
			}
		}

		/// <summary>
		/// Whether EditItem shows the fields button; defaults to true.
		/// </summary>
		public Boolean AllowFields
		{
			get
			{
				return _allowFields;
			}
			set
			{
				_allowFields = value;
			}
		}

		/// <summary>
		/// Whether EditItem shows the functions button; defaults to false, and the button appears
		/// only if FunctionsPopupList already has items.
		/// </summary>
		public Boolean AllowFunctions
		{
			get
			{
				return _allowFunctions;
			}
			set
			{
				_allowFunctions = value;
			}
		}

		/// <summary>
		/// When true, selecting a client field while the expression is empty proposes an
		/// expression; defaults to false.
		/// </summary>
		public Boolean AllowGuessing
		{
			get
			{
				return _allowGuessing;
			}
			set
			{
				_allowGuessing = value;
			}
		}

		/// <summary>
		/// The item passed to the last EditItem call; null before the first call.
		/// </summary>
		public FieldItem Item
		{
			get { return _item; }
		}

		public Boolean IsItemNew
		{
			get { return _isItemNew; }
		}

		/// <summary>
		/// Header of the item as it was when EditItem started, still readable after Apply has
		/// overwritten Header.
		/// </summary>
		public String OldClientField
		{
			get { return _oldClientField; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Writes back the combo's Text rather than its selected item. If an error occurs, it is
		/// logged and shown, and the Apply event is then not raised.
		/// </summary>
		private void Apply_Click(Object sender, RoutedEventArgs e)
		{
			try
			{
				_item.Header = this.ClientFieldsCombo.Text;
				_item.Value = this.Expression.Text;

				// Clearing the popup selection here matches Cancel_Click, so the list starts with
				// nothing selected on the next edit.
				this.FieldsPopupList.SelectedItem = null;

				this.RaiseEvent(new RoutedEventArgs(FieldMapControl.ApplyEvent));
			}
			catch (Exception ex)
			{
				_log.Error("FieldMapControl.Apply_Click", ex);

				System.Windows.MessageBox.Show(ex.Message, _client.ClientName,
					System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Raises Cancel without touching the item, so its Header and Value keep their pre-edit
		/// values.
		/// </summary>
		private void Cancel_Click(Object sender, RoutedEventArgs e)
		{
			this.FieldsPopupList.SelectedItem = null;

			this.RaiseEvent(new RoutedEventArgs(FieldMapControl.CancelEvent));
		}

		/// <summary>
		/// Guessing needs exactly one newly selected item, AllowGuessing on and an empty
		/// expression, so it never overwrites text already in the box. Only company and person
		/// tables are guessed, and only for an import or one-by-one dispatcher; any other
		/// dispatcher leaves specFields null and nothing is proposed.
		/// </summary>
		private void ClientField_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if ((e.AddedItems.Count == 1) && _allowGuessing && String.IsNullOrEmpty(this.Expression.Text))
				{
					if ((_clientTable.Type == TableType.Company) || (_clientTable.Type == TableType.Person))
					{
						SpecFields specFields = null;

						if (_client.Dispatcher is IImportDispatcher)
						{
							specFields = Specification.Specification.GetInputFields(_clientTable.Type, ParClientType.Import);
						}
						else if (_client.Dispatcher is IOneByOneDispatcher)
						{
							specFields = Specification.Specification.GetInputFields(_clientTable.Type, ParClientType.OneByOne);
						}

						if (specFields != null)
						{
							// The combo entry's string is looked up in the table's fields; no
							// match means no guess.
							IField field = _clientTable.Fields.Lookup(e.AddedItems[0].ToString());

							if (field != null)
							{
								if (_clientTable.Type == TableType.Company)
								{
									this.GuessCompanyExpression(specFields, field);
								}
								else
								{
									this.GuessPersonExpression(specFields, field);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Guessing failures are only logged, so the Apply state below is still updated.
				_log.Error("FieldMapControl.Expression_SelectionChanged", ex);
			}

			try
			{
				// Evaluated after guessing, so a guessed expression already counts toward enabling
				// Apply.
				this.ApplyButton.IsEnabled = (e.AddedItems.Count > 0) && (!String.IsNullOrEmpty(this.Expression.Text));
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message, _client.ClientName,
					System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Warning);
			}
		}

		private void Expression_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void Expression_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Apply needs both a client field and an expression.
			this.ApplyButton.IsEnabled = 
				(!String.IsNullOrEmpty(this.ClientFieldsCombo.Text)) &&
				(!String.IsNullOrEmpty(this.Expression.Text));
		}

		private void Fields_Click(object sender, RoutedEventArgs e)
		{
			this.FieldsPopup.IsOpen = true;
		}

		/// <summary>
		/// Inserts the chosen field as "&lt;name&gt;" at the caret, replacing any selected text in
		/// the expression box.
		/// </summary>
		private void FieldsPopup_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (this.FieldsPopupList.SelectedItem != null)
				{
					this.FieldsPopup.IsOpen = false;

					this.Expression.SelectedText = String.Format("\"<{0}>\"", this.FieldsPopupList.SelectedItem.ToString());

					// Resetting the selection lets the same field be picked again, since choosing
					// an already selected item raises no SelectionChanged; the handler call caused
					// by this reset sees null and does nothing.
					this.FieldsPopupList.SelectedItem = null;
				}
			}
			catch (Exception ex)
			{
				this.FieldsPopup.IsOpen = false;

				System.Windows.MessageBox.Show(ex.Message, _client.ClientName,
					System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Warning);
			}
		}

		private void Function_Click(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// _client may still be null at load time, in which case the client field caption gets an
		/// empty application name.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.ApplyTitle = LanguageBundle.GetString("FieldMapControl.Apply");
			this.CancelTitle = LanguageBundle.GetString("FieldMapControl.Cancel");
			this.ClientFieldTitle = LanguageBundle.GetString("FieldMapControl.ClientField", new String[] { _client != null ? _client.ClientApplicationName : String.Empty });
			this.ExpressionTitle = LanguageBundle.GetString("FieldMapControl.Expression");
			this.FieldsTitle = LanguageBundle.GetString("FieldMapControl.Fields");
			this.FunctionsTitle = LanguageBundle.GetString("FieldMapControl.Functions");

			this.ConnectElementsText.Text = LanguageBundle.GetString("FieldMapControl.ConnectElementsText");
		}

		/// <summary>
		/// Each case applies only to text client fields and writes a quoted placeholder for one
		/// spec field, e.g. "&lt;Name&gt;" when that spec field's LocalName is Name; if the spec
		/// field is absent, the expression stays empty.
		/// </summary>
		private void GuessCompanyExpression(SpecFields specFields, IField clientField)
		{
			SpecField specField = null;

			switch (clientField.Label)
			{
				case FieldLabel.Name:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-46"); // Annotation/Organisation

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;

				case FieldLabel.BusinessEmail:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-6"); // Email

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;

				case FieldLabel.BusinessTelephoneNumber:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-47"); // Phone number

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;

				case FieldLabel.BusinessFaxNumber:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-71"); // Fax number

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;

				case FieldLabel.BusinessAddress:

					// Address cases also need a field more than one line high. A missing spec
					// field leaves an empty placeholder: with only %3 missing, the result is
					// CreateAddressLines("<A>", "<B>", "", "<D>").
					if ((clientField.DataType == DataType.Text) && (clientField.Height > 1))
					{
						String expression = "CreateAddressLines(\"%1\", \"%2\", \"%3\", \"%4\")"; // Business address

						specField = specFields.Lookup("field-15"); // Address line 1
						expression = expression.Replace("%1", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						specField = specFields.Lookup("field-14"); // Postal code
						expression = expression.Replace("%2", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						specField = specFields.Lookup("field-16"); // Address line 2
						expression = expression.Replace("%3", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						specField = specFields.Lookup("field-17"); // City
						expression = expression.Replace("%4", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						this.Expression.Text = expression;
					}

					break;

				case FieldLabel.BusinessHomePage:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-107"); // Home page URI

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;

				case FieldLabel.CompanyNumber:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-66"); // Company number

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;

				case FieldLabel.VisitingAddress:

					if ((clientField.DataType == DataType.Text) && (clientField.Height > 1))
					{
						// The first argument joins %1 and %2 with a space, giving five
						// placeholders for four arguments.
						String expression = "CreateAddressLines(\"%1\" & \" \" & \"%2\", \"%3\", \"%4\", \"%5\")"; // Visiting address

						specField = specFields.Lookup("field-53"); // Street name
						expression = expression.Replace("%1", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						specField = specFields.Lookup("field-54"); // Visiting address
						expression = expression.Replace("%2", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						specField = specFields.Lookup("field-52"); // Postal code
						expression = expression.Replace("%3", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						specField = specFields.Lookup("field-55"); // Care of
						expression = expression.Replace("%4", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						specField = specFields.Lookup("field-56"); // City
						expression = expression.Replace("%5", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						this.Expression.Text = expression;
					}

					break;
			}

			// Every case above requires a text field, so a decimal client field always reaches
			// this point with an empty expression, whatever its label; it then gets the spec value
			// scaled by 1000, e.g. ExtractNumber("<X>") * 1000.
			if (String.IsNullOrEmpty(this.Expression.Text))
			{
				if (clientField.DataType == DataType.Decimal)
				{
					specField = specFields.Lookup("field-73"); // Annual Revenue

					if (specField != null)
					{
						this.Expression.Text = String.Format("ExtractNumber(\"<{0}>\") * 1000", specField.LocalName);
					}
				}
			}
		}

		/// <summary>
		/// Person fields get only the switch below, with no fallback for other labels or data
		/// types.
		/// </summary>
		private void GuessPersonExpression(SpecFields specFields, IField clientField)
		{
			SpecField specField = null;

			switch (clientField.Label)
			{
				case FieldLabel.Name:

					if (clientField.DataType == DataType.Text)
					{
						// With LocalNames First and Last, this becomes "<First>" & " " & "<Last>";
						// a missing spec field leaves an empty quoted string in its place.
						String expression = "\"%1\" & \" \" & \"%2\""; // FirstName LastName

						specField = specFields.Lookup("field-4"); // FirstName
						expression = expression.Replace("%1", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						specField = specFields.Lookup("field-5"); // LastName
						expression = expression.Replace("%2", (specField != null) ? String.Format("<{0}>", specField.LocalName) : "");

						this.Expression.Text = expression;
					}

					break;

				case FieldLabel.PrimaryEmailAddress:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-64"); // E-mail (Personal)

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;

				case FieldLabel.JobTitle:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-8"); // Position

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;

				case FieldLabel.FirstName:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-4"); // FirstName

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;

				case FieldLabel.LastName:

					if (clientField.DataType == DataType.Text)
					{
						specField = specFields.Lookup("field-5"); // LastName

						if (specField != null)
						{
							this.Expression.Text = String.Format("\"<{0}>\"", specField.LocalName);
						}
					}

					break;
			}
		}

		/// <summary>
		/// Requires Initialize first, since _clientTable and _client are read here. The current
		/// header enters the list before the offered fields, so it stays selectable even when
		/// clientFields omits it or its type is excluded below.
		/// </summary>
		public void EditItem(FieldItem item, Boolean isItemNew, StringCollection clientFields)
		{
			if (item == null)
			{
				throw new Exception("The parameter [item] cannot be null.");
			}

			_item = item;
			_isItemNew = isItemNew;

			_oldClientField = item.Header;

			this.ClientFieldsCombo.Items.Clear();

			StringCollection list = new StringCollection();

			if (!String.IsNullOrEmpty(_item.Header))
			{
				list.Add(_item.Header);
			}

			if (clientFields != null)
			{
				foreach (String clientField in clientFields)
				{
					// Fields are looked up by the given name but listed by DisplayName, and
					// duplicates by DisplayName are dropped.
					IField tableField = _clientTable.Fields.Lookup(clientField);

					if (tableField != null)
					{
						if (!list.Contains(tableField.DisplayName))
						{
							// These field types are never offered as mapping targets; every other
							// type is listed.
							switch (tableField.Type)
							{
								case FieldType.System:
								case FieldType.Link:
								case FieldType.User:
								case FieldType.Set:
								case FieldType.Color:
								case FieldType.MultiLink:
								case FieldType.TimeStamp:
								case FieldType.Document:
								case FieldType.SQL:
								case FieldType.LimeURL:
								case FieldType.Table0:
								case FieldType.Table1:
								case FieldType.Table2:
								case FieldType.Table3:
								case FieldType.Table4:

									break;

								default:

									list.Add(tableField.DisplayName);

									break;
							}
						}
					}
				}
			}

			if (list.Count > 0)
			{
				// The adapter wraps the StringCollection, so Sort orders the collection itself
				// before the combo is filled.
				ArrayList tmpList = ArrayList.Adapter(list);

				tmpList.Sort();

				foreach (String clientFieldName in tmpList)
				{
					this.ClientFieldsCombo.Items.Add(clientFieldName);
				}
			}

			if (!String.IsNullOrEmpty(_item.Header))
			{
				// Selecting the header raises ClientField_SelectionChanged before the next line
				// loads the item's expression.
				this.ClientFieldsCombo.SelectedItem = _item.Header;
			}

			this.Expression.Text = _item.Value;

			if (_allowFields)
			{
				// The popup is filled only on the first call and kept afterwards; the list is
				// reused as scratch space for the spec field names.
				if (this.FieldsPopupList.Items.Count == 0)
				{
					list.Clear();

					SpecFields specFields = null;

					if (_client.Dispatcher is IImportDispatcher)
					{
						specFields = Specification.Specification.GetInputFields(_clientTable.Type, ParClientType.Import);
					}
					else if (_client.Dispatcher is IOneByOneDispatcher)
					{
						specFields = Specification.Specification.GetInputFields(_clientTable.Type, ParClientType.OneByOne);
					}

					if ((specFields != null) && (specFields.Count > 0))
					{
						foreach (SpecField specField in specFields)
						{
							// Empty LocalNames are skipped and duplicates dropped, then the names
							// are sorted the same way as the combo.
							if (!String.IsNullOrEmpty(specField.LocalName) && (!list.Contains(specField.LocalName)))
							{
								list.Add(specField.LocalName);
							}
						}

						ArrayList tmpList = ArrayList.Adapter(list);

						tmpList.Sort();

						foreach (String fieldName in tmpList)
						{
							this.FieldsPopupList.Items.Add(fieldName);
						}
					}
				}

				if (this.FieldsPopupList.Items.Count > 0)
				{
					this.FieldsButton.Visibility = Visibility.Visible;
				}
			}

			if (_allowFunctions)
			{
				if (this.FunctionsPopupList.Items.Count > 0)
				{
					this.FunctionsButton.Visibility = Visibility.Visible;
				}
			}

			// Recomputed here because the combo and expression were just replaced.
			this.ApplyButton.IsEnabled =
				(!String.IsNullOrEmpty(this.ClientFieldsCombo.Text)) &&
				(!String.IsNullOrEmpty(this.Expression.Text));

			this.Visibility = System.Windows.Visibility.Visible;
		}

		/// <summary>
		/// Supplies the client and table that EditItem, guessing and the error messages read; call
		/// it before EditItem.
		/// </summary>
		public void Initialize(IClient client, ITable clientTable)
		{
			_client = client;
			_clientTable = clientTable;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Bubbling routed events raised by the Apply and Cancel buttons; Apply is raised only
		/// after the item has been updated.
		/// </summary>
		public static readonly RoutedEvent ApplyEvent =
			EventManager.RegisterRoutedEvent("Apply", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FieldMapControl));

		public static readonly RoutedEvent CancelEvent =
			EventManager.RegisterRoutedEvent("Cancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FieldMapControl));

		protected static readonly DependencyProperty ApplyTitleProperty =
			DependencyProperty.Register("ApplyTitle", typeof(String), typeof(FieldMapControl));

		protected static readonly DependencyProperty CancelTitleProperty =
			DependencyProperty.Register("CancelTitle", typeof(String), typeof(FieldMapControl));

		protected static readonly DependencyProperty ClientFieldTitleProperty =
			DependencyProperty.Register("ClientFieldTitle", typeof(String), typeof(FieldMapControl));

		protected static readonly DependencyProperty ExpressionTitleProperty =
			DependencyProperty.Register("ExpressionTitle", typeof(String), typeof(FieldMapControl));

		protected static readonly DependencyProperty FieldsTitleProperty =
			DependencyProperty.Register("FieldsTitle", typeof(String), typeof(FieldMapControl));

		protected static readonly DependencyProperty FunctionsTitleProperty =
			DependencyProperty.Register("FunctionsTitle", typeof(String), typeof(FieldMapControl));

		private bool _allowFields = true;
		private bool _allowFunctions;
		private bool _allowGuessing;

		private IClient _client;
		private ITable _clientTable;

		private FieldItem _item;
		private bool _isItemNew;

		private string _oldClientField = String.Empty;

		#endregion
	}
}
