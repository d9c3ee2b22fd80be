using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par.Core.OneByOne
{
	/// <summary>
	/// A CRM record in a list, shown as its fields with their display names; or, made from a
	/// table type, the row that stands for creating a new record (its <see cref="Record"/> is null).
	/// </summary>
	public partial class ClientItem : ListBoxItem
	{
		public static readonly DependencyProperty CaptionProperty =
			DependencyProperty.Register("Caption", typeof(string), typeof(ClientItem));

		private readonly CrmXmlRecord _record;

		public ClientItem(IClientDispatcher dispatcher, CrmXmlRecord record)
		{
			InitializeComponent();
			DataContext = this;

			_record = record;

			// The caption is the table's name field; the other fields are listed below it.
			ITable table = dispatcher.Client.DataStructure != null ? dispatcher.Client.DataStructure.Tables.Lookup(record.Type) : null;
			IField nameField = table != null ? table.Fields.Lookup(FieldLabel.Name) : null;
			string keyField = nameField != null ? nameField.Name : string.Empty;
			Caption = record.GetValue(keyField, string.Empty);
			if (string.IsNullOrEmpty(Caption))
				Caption = record.Id;

			XmlElement element = record.Node as XmlElement;
			if (element != null)
			{
				foreach (XmlAttribute attribute in element.Attributes)
				{
					if (attribute.Name.StartsWith("sys__", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(attribute.Value)
						|| string.Compare(attribute.Name, keyField, StringComparison.OrdinalIgnoreCase) == 0)
						continue;

					IField field = table != null ? table.Fields.Lookup(attribute.Name, LookupBy.Name) : null;
					ValuesPanel.Children.Add(new ClientItemValue(field != null ? field.DisplayName : attribute.Name, attribute.Value));
				}
			}
		}

		public ClientItem(IClientDispatcher dispatcher, TableType type)
		{
			InitializeComponent();
			DataContext = this;

			Caption = LanguageBundle.GetString(type == TableType.Person ? "ClientItem.NewPerson" : "ClientItem.NewCompany",
				dispatcher.Client.ClientApplicationName);
		}

		public string Caption
		{
			get { return (string)GetValue(CaptionProperty); }
			set { SetValue(CaptionProperty, value); }
		}

		public CrmXmlRecord Record
		{
			get { return _record; }
		}
	}
}
