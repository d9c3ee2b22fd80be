/*
 * Shows one cart company record as a list-box item, with its name, its address and a nested list
 * of the cart's person records that belong to it. Persons are held twice: a record list from the
 * Store and a matching collection of PersonCartItem controls. The add and remove helpers keep the
 * two in step. The lists are filled when the item loads and then updated from the Store's
 * CartChanged event, while the undo button asks the Store to drop the company itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Search;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par.Core.OneByOne
{
	/// <summary>
	/// Interaction logic for CompanyCartItem.xaml
	/// </summary>
	internal partial class CompanyCartItem : ListBoxItem
	{
		protected static readonly ILog _log = ClientLog.GetLog(MethodBase.GetCurrentMethod().DeclaringType);

		protected static readonly DependencyProperty Address1Property = 
			DependencyProperty.Register("Address1", typeof(string), typeof(CompanyCartItem));
		
		protected static readonly DependencyProperty Address2Property =
			DependencyProperty.Register("Address2", typeof(string), typeof(CompanyCartItem));

		protected static readonly DependencyProperty NameProperty = 
			DependencyProperty.Register("Name", typeof(string), typeof(CompanyCartItem));
		
		protected static readonly DependencyProperty PersonItemsProperty = 
			DependencyProperty.Register("PersonItems", 
			typeof(ObservableCollection<PersonCartItem>), typeof(CompanyCartItem));
		
		protected static readonly DependencyProperty HasPersonItemsProperty = 
			DependencyProperty.Register("HasPersonItems", typeof(bool), typeof(CompanyCartItem));

		private BipXmlRecord _bipRecord;
		/// <summary>
		/// Null means persons have not been fetched since construction or the last unload, and
		/// ShowPersons then fetches them from the store.
		/// </summary>
		private XmlRecords<BipXmlRecord> _bipPersonRecords = null;
		private Store _store = null;

		public CompanyCartItem(Store store, BipXmlRecord bipRecord)
		{
			this.InitializeComponent();
			
			DataContext = this;
			_bipRecord = bipRecord;
			_store = store;
			_store.CartChanged += Store_CartChanged;
			// Detaching before attaching keeps a single subscription, both after the constructor
			// has subscribed and when the item is loaded again after an unload.
			Loaded += delegate { _store.CartChanged -= Store_CartChanged; _store.CartChanged += Store_CartChanged; };
			// Clearing the record list on unload makes the next ShowPersons fetch afresh instead
			// of reusing a list that missed events while detached.
			Unloaded += delegate { _store.CartChanged -= Store_CartChanged; _bipPersonRecords = null; };
			// Each item needs its own collection, because the property has no default and would
			// otherwise be null when the helpers add to it.
			PersonItems = new ObservableCollection<PersonCartItem>();
		}

		protected string Address1
		{
			get { return (string)GetValue(Address1Property); }
			set { SetValue(Address1Property, value); }
		}
		
		protected string Address2
		{
			get { return (string)GetValue(Address2Property); }
			set { SetValue(Address2Property, value); }
		}
		
		protected string Name
		{
			get { return (string)GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}
		
		protected ObservableCollection<PersonCartItem> PersonItems
		{
			get { return (GetValue(PersonItemsProperty) as ObservableCollection<PersonCartItem>); }
			set { SetValue(PersonItemsProperty, value); }
		}

		protected bool HasPersonItems
		{
			get { return (bool)GetValue(HasPersonItemsProperty); }
			set { SetValue(HasPersonItemsProperty, value); }
		}

		public BipXmlRecord BipRecord
		{
			get { return _bipRecord; }
		}

		/// <summary>
		/// Requires _bipPersonRecords to be non-null. Each list is checked separately, so adding
		/// the same record twice leaves one record entry and one PersonCartItem.
		/// </summary>
		private void AddCartPerson(BipXmlRecord bipRecord)
		{
			if (!_bipPersonRecords.Contains(bipRecord))
			{
				_bipPersonRecords.Add(bipRecord);
			}

			if (GetPerson(bipRecord) == null)
			{
				this.PersonItems.Add(new PersonCartItem(_store, bipRecord));
			}

			if (_bipPersonRecords.Count > 0)
			{
				HasPersonItems = true;
			}
		}

		/// <summary>
		/// Linear scan that matches the wrapped record by Equals. It returns null when no control
		/// wraps the record, and the add and remove helpers rely on that.
		/// </summary>
		private PersonCartItem GetPerson(BipXmlRecord bipRecord)
		{
			foreach (object item in this.PersonItems)
			{
				PersonCartItem personItem = item as PersonCartItem;
				if (personItem != null && personItem.BipRecord != null && personItem.BipRecord.Equals(bipRecord))
				{
					return personItem;
				}
			}

			return null;
		}
		
		private void RemoveCartPerson(BipXmlRecord bipRecord)
		{
			if (_bipPersonRecords.Contains(bipRecord))
			{
				_bipPersonRecords.Remove(bipRecord);
			}

			PersonCartItem person = GetPerson(bipRecord);
			if (person != null)
			{
				this.PersonItems.Remove(person);
			}

			// The flag follows the record list, not the control collection.
			if (_bipPersonRecords.Count == 0)
			{
				HasPersonItems = false;
			}
		}

		private void ShowPersons()
		{
			
			// On the first call after construction or unload, the list is rebuilt from the store.
			// Otherwise, if records gathered from events exist but no controls do, controls are
			// recreated for them.
			if (_bipPersonRecords == null)
			{
				// Hämta personer i korgen för aktuellt företag
				_bipPersonRecords = _store.GetPersonsFromCart(_bipRecord);

				// Rensa nuvarande lista
				this.PersonItems.Clear();

				// Lägg till personer i den gemensamma listan
				foreach (BipXmlRecord bipRecord in _bipPersonRecords)
				{
					this.PersonItems.Add(new PersonCartItem(_store, bipRecord));
				}
			}
			else if (_bipPersonRecords.Count > 0 && this.PersonItems.Count == 0)
			{
				foreach (ParXmlRecord personItem in _bipPersonRecords)
				{
					this.AddCartPerson(personItem);
				}
			}

			if (_bipPersonRecords != null && _bipPersonRecords.Count > 0)
			{
				HasPersonItems = true;
			}
			else
			{
				HasPersonItems = false;
			}
		}

		private void Store_CartChanged(object sender, CartChangedEventArgs e)
		{
			try
			{
				if (e.BipRecord != null && e.BipRecord.Type == TableType.Person)
				{
					// Only person records that are children of this company are handled. A change
					// that arrives before loading creates a non-null list, so ShowPersons keeps
					// that list rather than fetching from the store.
					if (_bipRecord.IsChild(e.BipRecord))
					{
						// Kolla efter personer i korgen för aktuellt företag
						if (_bipPersonRecords == null)
						{
							_bipPersonRecords = new XmlRecords<BipXmlRecord>(TableType.Person);
						}

						if (e.Change == CartChange.Added)
						{
							// Lägg till 
							AddCartPerson(e.BipRecord);
						}
						else if (e.Change == CartChange.Removed)
						{
							// Ta bort 
							RemoveCartPerson(e.BipRecord);
						}
					}
				}
			}
			catch (Exception er)
			{
				System.Windows.MessageBox.Show(er.Message, LanguageBundle.GetString("Application.OneByOne"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}
		
		private void UndoBuyButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.Cursor = Cursors.Wait;
				// The cursor change and the wait at Background priority come before the removal,
				// and the finally block restores the arrow cursor whether the removal succeeds or
				// throws.
				Threading.WaitForPriority(DispatcherPriority.Background);

				_store.RemoveRecordFromCart(_bipRecord);
			}
			catch (Exception er)
			{
				this.Cursor = Cursors.Arrow;
				MessageBox.Show(er.Message, LanguageBundle.GetString("Application.OneByOne"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Name = _bipRecord.GetValue("field-46", string.Empty);
				Address1 = _bipRecord.GetValue("field-15", string.Empty);
				// Joining with a space and trimming turns "A" and "" into "A", and two empty
				// values into an empty string.
				Address2 = string.Format("{0} {1}", 
					_bipRecord.GetValue("field-16", string.Empty), 
					_bipRecord.GetValue("field-17", string.Empty)).Trim();
				
				ShowPersons();
			}
			catch (Exception er)
			{
				// Failures here are only logged, while the other handlers show a message box.
				_log.Error("CompanyListItem.UserControl_Loaded", er);
			}
		}
	}
}
