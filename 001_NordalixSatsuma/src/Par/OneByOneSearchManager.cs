/*
 * Builds and runs the search form for the company search: it creates text boxes and option
 * controls from the SearchOptions client settings and the store's current CRM record, lays them
 * out in a UniformGrid, and turns what the user typed into query-string parameters.
 * LayoutSearchBoxGrid must run once first; it fills _searchControls, whose order sets tab order,
 * grid position and the order of URL parameters. ApplyOptions writes the options-panel checkboxes
 * back to settings and then rebuilds the search controls through RefreshSearchBoxLayout, keeping
 * the text already typed. Typing updates a tri-state cache and raises IsSearchEnabledChanged,
 * Enter raises InvokeSearch, and choosing another database raises InvalidateSearch. In update mode
 * with a worksite id, the form shows only that id, read-only, and the URL targets just that
 * worksite.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.JScript;
using log4net;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Gui;
using Nordalix.Satsuma.Search;
using Nordalix.Satsuma.Utility.Core;
using ComboBox = System.Windows.Controls.ComboBox;
using Grid = System.Windows.Controls.Grid;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using CheckBox = System.Windows.Controls.CheckBox;

namespace Nordalix.Satsuma.Par
{
	public class OneByOneSearchManager : ISearchManager
	{
		#region Defined Constants
		private static readonly log4net.ILog _log = ClientLog.GetLog(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		/// <summary>
		/// Non-empty only in update mode, where it is the current CRM record's id, trimmed. A
		/// non-empty value switches the form into single-worksite mode: search always enabled, no
		/// search options, no database parameter.
		/// </summary>
		public string BipId
		{
			get
			{
				if (Mode == SearchMode.Update)
				{
					return _store.CurrentCrmRecord.BipId.Trim();
				}

				return String.Empty;
			}
		}

		public String CompanyNumber
		{
			get
			{
				return GetSearchBoxValue("companyNumber");
			}
		}

		public String ContactFirstName
		{
			get
			{
				return GetSearchBoxValue("contactFirstName");
			}
		}

		/// <summary>
		/// The setter always stores the value, but the getter hides it while a worksite id is
		/// present, so AddParametersToUrl sends an empty systemId, which adds nothing to the URL.
		/// </summary>
		public string Database
		{
			get
			{
				return String.IsNullOrEmpty(BipId) // Cannot use Database when searching for a specific company
						? _database
						: String.Empty;
			}
			set
			{
				_database = value;
			}
		}

		public String Email
		{
			get
			{
				return GetSearchBoxValue("email");
			}
		}

		public bool OnlyIncludeItemsWithActiveStatus
		{
			get
			{
				return ClientSettings.Settings.GetValue("statusOption", false, "SearchOptions");
			}
		}

		/// <summary>
		/// A worksite id enables search at once. Otherwise a cached value of -1 triggers one scan
		/// of the text boxes; any non-blank box caches 1, else 0. Later changes reach the cache
		/// through OnSearchBoxTextChanged, and RefreshSearchBoxLayout resets it to -1.
		/// </summary>
		public bool IsSearchEnabled
		{
			get
			{
				if (!String.IsNullOrEmpty(BipId))
				{
					return true;
				}

				if (_isSearchEnabled == -1)
				{
					_isSearchEnabled = 0;
					foreach (Control control in _searchControls)
					{
						var cueTextBox = control as CueTextBox;
						if (cueTextBox != null
							&& !String.IsNullOrWhiteSpace(cueTextBox.Text))
						{
							_isSearchEnabled = 1;
						}
					}
				}

				return _isSearchEnabled > 0;
			}
		}

		public bool IsSearchOptionsSupported
		{
			get
			{
				return String.IsNullOrEmpty(BipId);
			}
		}

		public SearchMode Mode
		{
			get
			{
				// Read from the dispatcher on each access, so BipId and AddSearchBox follow the
				// current mode without caching it.
				return _store.Dispatcher.Mode;
			}
		}

		public String Phone
		{
			get
			{
				return GetSearchBoxValue("phone");
			}
		}

		public String WorksiteGeneralAddress
		{
			get
			{
				return GetSearchBoxValue("worksiteGeneralAddress");
			}
		}

		public String WorksiteGeneralCity
		{
			get
			{
				return GetSearchBoxValue("worksiteGeneralCity");
			}
		}

		public String WorksitePostalZipCode
		{
			get
			{
				return GetSearchBoxValue("worksitePostalZipCode");
			}
		}

		/// <summary>
		/// Starts from the configured default database. AddDatabaseOptions may later replace it
		/// with the first listed database when the default is not in the list.
		/// </summary>
		public OneByOneSearchManager(OneByOneStore store)
		{
			_store = store;
			_database = _store.Config.OneByOneDefaultDatabase;
			_companyTypeCodes = new Dictionary<string, string>();

			// Fills the name-to-code map used by AddParametersToUrl. companyTypeAll maps to an
			// empty code, and AddParameterToUrl adds nothing for an empty value.
			foreach (var companyType in _companyTypeNames)
			{
				switch (companyType)
				{
					case "companyTypeHeadOffice":
						_companyTypeCodes.Add(companyType, "10");
						break;
					case "companyTypeBranch":
						_companyTypeCodes.Add(companyType, "20");
						break;
					case "companyTypeAll":
						_companyTypeCodes.Add(companyType, "");
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Shown only when showStatusOption is set. Its TabIndex is the count before adding, so it
		/// takes the next grid position after the controls already added.
		/// </summary>
		public void AddStatusOptionCheckbox()
		{
			if (ClientSettings.Settings.GetValue("showStatusOption", false, "SearchOptions"))
			{
				var statusOptionCheckbox = new CheckBox {
					TabIndex = _searchControls.Count,
					Name = "checkBoxStatusOption",
					VerticalAlignment = VerticalAlignment.Center,
					VerticalContentAlignment = VerticalAlignment.Center,
					Content = LanguageBundle.GetString("ParSearchField.statusOption"),
					ToolTip = LanguageBundle.GetString("ParSearchField.statusOption"),
				};

				statusOptionCheckbox.Click += OnStatusSelectionChanged;
				statusOptionCheckbox.IsChecked = ClientSettings.Settings.GetValue("statusOption", false, "SearchOptions");
				_searchControls.Add(statusOptionCheckbox);
			}
			else
			{
				// With the checkbox hidden, the stored filter is forced off so that
				// OnlyIncludeItemsWithActiveStatus cannot keep filtering with no visible control.
				ClientSettings.Settings.SetValue("statusOption", false, "SearchOptions");
			}
		}

		/// <summary>
		/// Builds a combo box with one item per entry of _companyTypeNames, in array order. Each
		/// item's Name is the setting key, which OnCompanyTypeSelectionChanged and
		/// AddParametersToUrl use to find the stored flag and the code.
		/// </summary>
		private void AddCompanyTypeOptions()
		{
			if (ClientSettings.Settings.GetValue("companyType", false, "SearchOptions"))
			{
				var companyTypeOptions = new ComboBox {
					SelectedValue = LanguageBundle.GetString("ParSearchField.companyType"),
					TabIndex = _searchControls.Count,
					ToolTip = LanguageBundle.GetString("ParSearchField.companyType"),
					Name = "comboBoxCompanyType"
				};

				bool searchTypeSelected = false;

				companyTypeOptions.SelectionChanged += OnCompanyTypeSelectionChanged; 
				foreach (var companyType in _companyTypeNames)
				{
					var companyBoxItem = new ComboBoxItem()
					{
						Content = LanguageBundle.GetString(string.Format("ParSearchCompanyType.{0}", companyType)),
						Name = companyType,
						IsSelected = IsCompanyTypeBoxItemSelected(companyType)
					};

					companyTypeOptions.Items.Add(companyBoxItem);

					if (companyBoxItem.IsSelected)
					{
						searchTypeSelected = true;
					}
				}

				// Index 2 is both the third combo item and _companyTypeNames[2], companyTypeAll,
				// so the fallback selection and the stored flag agree only while both keep the
				// array order.
				if (!searchTypeSelected) // i.e. no search types selected currently, fall back to "All"
				{
					((ComboBoxItem)companyTypeOptions.Items[2]).IsSelected = true;
					ClientSettings.Settings.SetValue(_companyTypeNames[2], true, "SearchOptions");
				}

				_searchControls.Add(companyTypeOptions);
			}
			else
			{
				// Disabling the feature clears all three type flags, so a later re-enable starts
				// from the "All" fallback.
				foreach (var companyType in _companyTypeNames)
				{
					ClientSettings.Settings.SetValue(companyType, false, "SearchOptions");
				}
			}
		}

		/// <summary>
		/// Example: with systemDatabases on and only one database configured, the box is hidden,
		/// unless _database is not among the configured ids, in which case it is shown anyway.
		/// </summary>
		private void AddDatabaseOptions()
		{
			// Add the database option box if the setting is true and
			// if there are at least two databases declared in the registry.
			bool addDatabaseOption = ClientSettings.Settings.GetValue("systemDatabases", true, "SearchOptions");
			if (addDatabaseOption && _store.Config.OneByOneDatabases.Count <= 1)
			{
				addDatabaseOption = false;
			}

			// Always add the database option box if the last active database is excluded in the
			// databases declared in the registry. This is done in order to let the user work with
			// the last active database even if the 'system databases' option box isn't checked.
			if (!addDatabaseOption && _store.Config.OneByOneDatabases.LookupById(_database) == null)
			{
				addDatabaseOption = true;
			}

			if (addDatabaseOption)
			{
				// Items show only the database name; OnDatabaseSelectionChanged recovers the id by
				// looking that name up.
				var databaseBox = new ComboBox {
					TabIndex = _searchControls.Count,
					ToolTip	= LanguageBundle.GetString("ParSearchField.systemDatabases"),
				};

				databaseBox.SelectionChanged += OnDatabaseSelectionChanged;
				foreach (var database in _store.Config.OneByOneDatabases)
				{
					var item = new ComboBoxItem();
					item.Content = database.Name;
					// Ids match case-insensitively, so an item is preselected when its id equals
					// _database in any letter case.
					item.IsSelected = String.Compare(database.Id, _database, true) == 0;
					databaseBox.Items.Add(item);
				}

				// No item matched _database, so the first database is chosen. The selection
				// handler is already attached, so this assignment goes through
				// OnDatabaseSelectionChanged, which stores that id in _database and as the
				// configured default.
				if (databaseBox.SelectedItem == null
					&& databaseBox.Items.Count > 0)
				{
					databaseBox.SelectedItem = databaseBox.Items[0];
				}

				_searchControls.Add(databaseBox);
			}
		}

		/// <summary>
		/// Builds one options-panel checkbox, checked from the stored setting or the given default,
		/// keyed by the same setting name that ApplyOptions later writes back.
		/// </summary>
		private void AddOptionBox(string key, bool isCheckedByDefault)
		{
			var optionBox = new CheckBox();
			optionBox.Content = LanguageBundle.GetString(String.Format("ParSearchFieldOption.{0}", key));
			optionBox.IsChecked = ClientSettings.Settings.GetValue(key, isCheckedByDefault, "SearchOptions");
			optionBox.TabIndex = _optionControls.Count;
			optionBox.Margin = new Thickness(0, 0, 0, 6);

			_optionControls.Add(key, optionBox);
		}

		/// <summary>
		/// Returns true only if a search field, worksite id, status or company type was added; the
		/// systemId parameter never counts. Example: priority Phone with the phone box holding
		/// "08-123 45" appends "&amp;phone=0812345" and returns true. The logging in the finally
		/// block also runs for the early worksite-id return.
		/// </summary>
		public bool AddParametersToUrl(OneByOneSearchPriority priority, ref string url)
		{
			var success = false;
			try
			{
				
				if (!String.IsNullOrEmpty(BipId)) // Provide a worskite id to go to a specific company
				{
					success = AddParameterToUrl("worksiteId", BipId, ref url);
					return success;
				}
				else
				{
					AddParameterToUrl("systemId", Database, ref url); // provide Database, but don't check success status
				}

				// For All, each control is visited in _searchControls order, so the URL parameters
				// follow the grid order. Non-text controls count only when they are the status
				// checkbox or the company-type combo box.
				if (priority == OneByOneSearchPriority.All)
				{
					foreach (var control in _searchControls)
					{
						var cueTextBox = control as CueTextBox;
						if (cueTextBox != null)
						{
							if (AddParameterToUrl(cueTextBox.Key, cueTextBox.Text, ref url))
							{
								success = true;
							}
						}
						else
						{
							if (String.Equals(control.Name, "checkBoxStatusOption"))
							{
								// The status filter is appended only while the stored statusOption
								// is true, not by reading the checkbox directly;
								// OnStatusSelectionChanged keeps the two in step.
								if (OnlyIncludeItemsWithActiveStatus && AddParameterToUrl("worksiteStatus", "00", ref url))
								{
									success = true;	
								}
							}

							if (String.Equals(control.Name, "comboBoxCompanyType"))
							{
								var currentBox = ((ComboBox)control).SelectedItem as ComboBoxItem;
								// With companyTypeAll selected the code is empty, so nothing is
								// appended and success stays unchanged.
								if (currentBox != null && AddParameterToUrl("worksiteType", _companyTypeCodes[currentBox.Name], ref url))
								{
									success = true;
								}
							}
						}
					}
				}
				else
				{
					// Other priorities use only one field. A priority outside the three cases
					// leaves field empty, adds no search parameter and returns false.
					var field = String.Empty;

					switch (priority)
					{
						case OneByOneSearchPriority.CompanyNumber:
							field = "companyNumber";
							break;
						case OneByOneSearchPriority.Phone:
							field = "phone";
							break;
						case OneByOneSearchPriority.CompanyName:
							field = "worksiteName";
							break;
						default:
							break;
					}

					if (!String.IsNullOrEmpty(field))
					{
						// GetSearchBoxValue returns empty when that field has no box, and
						// AddParameterToUrl then adds nothing.
						success = AddParameterToUrl(field, GetSearchBoxValue(field), ref url);
					}
				}
			}
			finally
			{
				// Log
				if (_log.IsDebugEnabled)
				{
					_log.DebugFormat("Created url for searching companies. [url={0}, priority={1}, success={2}]",
						                    url, priority.ToString(), success.ToString());
				}
			}
			
			return success;
		}

		/// <summary>
		/// Trims, normalises through ToSearchValue, then escapes with the JScript global escape
		/// function before appending "&amp;field=value". The result is true only when something was
		/// appended. Example: a company number of "  - " trims to "-", which normalises to empty,
		/// so nothing is added and the result is false.
		/// </summary>
		private bool AddParameterToUrl(string field, string value, ref string url)
		{
			value = value.Trim();
			if (!String.IsNullOrEmpty(value))
			{
				value = GlobalObject.escape(ToSearchValue(field, value));
				if (!String.IsNullOrEmpty(value))
				{
					url += String.Format("&{0}={1}", field, value);
				}
			}

			return !String.IsNullOrEmpty(value);
		}

		/// <summary>
		/// In the Easy client's update mode, a box is added only for a field with exactly one
		/// mapped field and a mapped expression. It takes the record's value for the XML-safe field
		/// name when that is non-blank, else the mapped value. Outside update mode, the
		/// SearchOptions setting, with addByDefault as fallback, decides.
		/// </summary>
		private void AddSearchBox(string searchField, bool addByDefault)
		{
			// Outside an existing CRM record, add the search box for the search field if it is enabled in the registry.
			// For an existing CRM record, add the search box only if there is a mapping from the field in the CRM-system.

			var configField = _store.Config.SearchFields.ItemByName(searchField);

			if (_store.Dispatcher.Client.ClientApplicationType == ClientApplicationType.Easy)
			{
				// The Easy client is application-wide and is not aware of any company data,
				//   so Par Easy needs separate logic.

				if (Mode == SearchMode.Update
					&& configField != null
					&& configField.MappedFields.Count == 1) // i.e. a single mapped field
				{
					string xmlSafeFieldName = _store.Dispatcher.GetXmlSafeParFieldNameForEasy(configField);

					// Reads the raw record value first; the mapped expression is evaluated only
					// when that value is blank.
					var valueFromCrm = _store.CurrentCrmRecord.GetValue(xmlSafeFieldName).ToString();

					if (!String.IsNullOrEmpty(configField.MappedExpression)) {
						if (!String.IsNullOrWhiteSpace(valueFromCrm)) {
							AddSearchBox(searchField, valueFromCrm, false);
						}else {
							AddSearchBox(searchField, _store.CurrentCrmRecord.GetMappedValue(configField, String.Empty), false);
						}
					}
				}
				else if (ClientSettings.Settings.GetValue(searchField, addByDefault, "SearchOptions"))
				{
					AddSearchBox(searchField, String.Empty, false);
				}
			}
			else
			{
				// not Par Easy

				if (Mode == SearchMode.Update)
				{
					// In update mode outside Easy, the setting is ignored: a box appears only when
					// the field has a mapped expression, and it is prefilled with that mapping's
					// value.
					if (configField != null
						&& !String.IsNullOrEmpty(configField.MappedExpression))
					{
						AddSearchBox(searchField, _store.CurrentCrmRecord.GetMappedValue(configField, String.Empty), false);
					}
				}
				else if (ClientSettings.Settings.GetValue(searchField, addByDefault, "SearchOptions"))
				{
					// New-record mode: the box is empty and present only when the setting,
					// defaulting to addByDefault, is on.
					AddSearchBox(searchField, String.Empty, false);
				}

			}
		}
		
		/// <summary>
		/// Used when rebuilding. The setting default here is false, but ApplyOptions has just
		/// written every field checkbox to settings before the rebuild, so the stored value
		/// decides. Text typed before the rebuild is restored from values.
		/// </summary>
		private void AddSearchBox(string searchField, Dictionary<string, string> values)
		{
			string value = String.Empty;

			if (ClientSettings.Settings.GetValue(searchField, false, "SearchOptions"))
			{
				values.TryGetValue(searchField, out value);
				AddSearchBox(searchField, value, false);
			}
		}


		/// <summary>
		/// TabIndex equals the box's position in _searchControls. A box with the worksiteId key
		/// gets no handlers, so it never changes the search-enabled cache or starts a search on
		/// Enter; IsSearchEnabled covers that case through BipId.
		/// </summary>
		public void AddSearchBox(string key, string value, bool isReadOnly)
		{
			var cueTextBox = new CueTextBox();
			cueTextBox.Key = key;
			cueTextBox.CueText = LanguageBundle.GetString(String.Format("ParSearchField.{0}", key));
			cueTextBox.ToolTip = LanguageBundle.GetString(String.Format("ParSearchField.{0}", key));
			cueTextBox.IsEnabled = !isReadOnly;
			cueTextBox.Text = value;
			cueTextBox.TabIndex = _searchControls.Count;
			if (String.Compare("worksiteId", key, true) != 0) // Exclude worksite id, which never can be typed in the input box anyway
			{
				cueTextBox.TextChanged += OnSearchBoxTextChanged;
				cueTextBox.PreviewKeyDown += OnSearchBoxPreviewKeyDown;
			}

			_searchControls.Add(cueTextBox);
		}

		/// <summary>
		/// Persists every options-panel checkbox, with an unset checkbox stored as false, then
		/// rebuilds the form. This throws if LayoutSearchBoxGrid has not run yet, because the grid
		/// is still null.
		/// </summary>
		public void ApplyOptions()
		{
			foreach (var optionBox in _optionControls)
			{
				ClientSettings.Settings.SetValue(optionBox.Key, optionBox.Value.IsChecked ?? false, "SearchOptions");
			}

			RefreshSearchBoxLayout();
		}

		/// <summary>
		/// Example: 4 controls give 2 columns with 2 rows; 5 give 3 columns with 2 rows; 1 or 2
		/// give that many columns. The form holds at most nine text boxes plus three option
		/// controls, so 4 rows of 3 hold every case.
		/// </summary>
		private int GetColumnCount()
		{
			if (_searchControls.Count < 3)
			{
				return _searchControls.Count;
			}
			else if (_searchControls.Count == 4)
			{
				return 2;
			}
			else
			{
				return 3;
			}
		}

		private int GetRowCount()
		{
			if (_searchControls.Count <= 3)
			{
				return 1;
			}
			else if (_searchControls.Count <= 6)
			{
				return 2;
			}
			else if (_searchControls.Count <= 9)
			{
				return 3;
			}
			else
			{
				return 4;
			}
		}

		/// <summary>
		/// A worksiteId key is answered from BipId rather than a box. Otherwise the first text box
		/// whose key matches case-insensitively wins; a field with no box yields empty.
		/// </summary>
		private String GetSearchBoxValue(string key)
		{
			if (String.Compare("worksiteId", key, true) == 0) // Return Worksite Id of current Crm company
			{
				return BipId;
			}

			foreach (var control in _searchControls)
			{
				var cueTextBox = control as CueTextBox;
				if (cueTextBox != null && String.Compare(key, cueTextBox.Key, true) == 0)
				{
					return cueTextBox.Text.Trim();
				}
			}

			return String.Empty;
		}

		/// <summary>
		/// True only when the stored flag for this company type is set; a missing setting counts as
		/// false.
		/// </summary>
		private bool IsCompanyTypeBoxItemSelected(string nameInRegistry) 
		{
			if (ClientSettings.Settings.GetValue(nameInRegistry, false, "SearchOptions"))
			{
				return true;
			}
			return false;		
		}

		/// <summary>
		/// Runs once per instance; later rebuilds go through ApplyOptions and
		/// RefreshSearchBoxLayout.
		/// </summary>
		public void LayoutSearchBoxGrid(Grid grid)
		{
			if (_searchControls.Count > 0)
			{
				throw new Exception("This method has already been called. Use method RefreshSearchBoxGridLayout to refresh the layout.");
			}

			if (!String.IsNullOrEmpty(BipId)) // i.e. edit mode / already saved to selected CRM system
			{
				AddSearchBox("worksiteId", BipId, true); // add read-only (worksite id is NEVER opened for editing)
			}
			else
			{
				// worksite name might be mapped to first field name in registry which might by an expression like [The Company Name] + [Another Name]
				// user may then not alter this value, but definately may do so if not mapped -> searchBox with empty value
				AddSearchBox("worksiteName", true);

				AddSearchBox("phone", false);
				AddSearchBox("companyNumber", false);
				AddSearchBox("worksiteGeneralAddress", false);
				AddSearchBox("worksitePostalZipcode", false);
				AddSearchBox("worksiteGeneralCity", true);
				AddSearchBox("contactFirstName", false);
				AddSearchBox("contactLastName", false);
				AddSearchBox("email", false);

				// add the following option GUIs, each only if enabled in registry
				AddDatabaseOptions();
				AddCompanyTypeOptions(); 
				AddStatusOptionCheckbox();
			}

			var stackPanel = new StackPanel();
			stackPanel.Margin = new Thickness(0, 0, 0, 0);
			stackPanel.Orientation = Orientation.Vertical;
			grid.Children.Add(stackPanel);

			// The grid is kept so that RefreshSearchBoxLayout can clear and refill it in place.
			_searchControlsGrid = new UniformGrid();
			_searchControlsGrid.Columns = GetColumnCount();
			_searchControlsGrid.Rows = GetRowCount();
			stackPanel.Children.Add(_searchControlsGrid);

			int index = 0;
			foreach (var control in _searchControls)
			{
				// Controls that start a grid row get no left margin, and the rest get 6 for
				// spacing. Example: with 3 columns, indexes 0, 3 and 6 start rows.
				if (index == 0 || index % _searchControlsGrid.Columns == 0)
				{
					control.Margin = new Thickness(0, 0, 0, 9);
				}
				else
				{
					control.Margin = new Thickness(6, 0, 0, 9);
				}
				_searchControlsGrid.Children.Add(control);

				if (control is CueTextBox)
				{
					(control as CueTextBox).SetCueStyle();
				}
				index++;
			}
		}

		/// <summary>
		/// Builds the options panel only once; a second call returns, and RefreshSearchOptions
		/// updates the existing checkboxes.
		/// </summary>
		public void LayoutSearchOptionsGrid(Grid grid)
		{
			if (_optionControls.Count > 0)
			{
				return;
			}

			var stackPanel = new StackPanel();
			stackPanel.Margin = new Thickness(0, 0, 0, 0);
			stackPanel.Orientation = Orientation.Vertical;
			grid.Children.Add(stackPanel);

			AddOptionBox("worksiteName", true);
			// Should be defined as searchBoxes in the same order as in LayoutSearchBoxGrid, otherwise screen layout is different
			AddOptionBox("phone", false);
			AddOptionBox("companyNumber", false);
			AddOptionBox("worksiteGeneralAddress", false);
			AddOptionBox("worksitePostalZipcode", false);
			AddOptionBox("worksiteGeneralCity", true);
			AddOptionBox("contactFirstName", false);
			AddOptionBox("contactLastName", false);
			AddOptionBox("email", false);
			AddOptionBox("showStatusOption", false);
			AddOptionBox("companyType", false);
			// The database option is offered only when there is a choice. With a single database
			// it has no checkbox, and RefreshSearchOption skips it.
			if (_store.Config.OneByOneDatabases.Count > 1) 
			{
				AddOptionBox("systemDatabases", true);
			}

			foreach (var checkbox in _optionControls.Values)
			{
				stackPanel.Children.Add(checkbox);
			}
		}

		/// <summary>
		/// Stores the checkbox state at once, so OnlyIncludeItemsWithActiveStatus and the URL
		/// follow it without ApplyOptions.
		/// </summary>
		private void OnStatusSelectionChanged(object sender, System.EventArgs eventArgs)
		{
			if (sender != null) 
			{
				ClientSettings.Settings.SetValue("statusOption", ((CheckBox)sender).IsChecked, "SearchOptions");
			}
		}

		private void OnCompanyTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (sender != null)
			{
				// Clears all three flags before setting the chosen one, so at most one company
				// type stays stored as selected.
				foreach (var type in _companyTypeNames)
				{
					ClientSettings.Settings.SetValue(type, false, "SearchOptions");
				}

				var selectedCompanyName = ((ComboBoxItem)((ComboBox)sender).Items[((ComboBox)sender).SelectedIndex]).Name;

				if (!String.IsNullOrWhiteSpace(selectedCompanyName))
				{
					ClientSettings.Settings.SetValue(selectedCompanyName, true, "SearchOptions");
				}
			}
		}

		/// <summary>
		/// Only the first newly selected item is used. A name with no matching database leaves
		/// _database, the default and the search unchanged.
		/// </summary>
		private void OnDatabaseSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				var item = e.AddedItems[0] as ComboBoxItem;
				if (item != null)
				{
					var database = _store.Config.OneByOneDatabases.LookupByName(item.Content.ToString());
					if (database != null)
					{
						// The new id is stored both for this search and as the configured default.
						// InvalidateSearch lets listeners drop results from the old database.
						_database = database.Id;

						// Save the newly selected system db as default for next time
						_store.Config.OneByOneDefaultDatabase = _database;

						// Raise the invalidate search event.
						if (InvalidateSearch != null)
						{
							InvalidateSearch(this, new EventArgs());
						}
					}
				}
			}
		}

		/// <summary>
		/// Marking Enter as handled stops the text box from processing it further before
		/// InvokeSearch is raised.
		/// </summary>
		private void OnSearchBoxPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				e.Handled = true;

				// Raise the invoke search event.
				if (InvokeSearch != null)
				{
					InvokeSearch(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Keeps _isSearchEnabled in step without a full rescan on each keystroke. Text appearing
		/// while the cache is 0 or -1 sets it to 1. A box emptied while the cache is 1 rescans the
		/// others, and the event is raised only when the value actually changes.
		/// </summary>
		private void OnSearchBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			var cueTextBox = sender as CueTextBox;

			if (cueTextBox != null)
			{
				// With the cache at -1, the first non-blank text still raises the event, even if
				// the state the caller last saw was already enabled.
				if (!String.IsNullOrWhiteSpace(cueTextBox.Text)
					&& _isSearchEnabled < 1)
				{
					_isSearchEnabled = 1;

					// Raise the isSearchEnabled event.
					if (IsSearchEnabledChanged != null)
					{
						IsSearchEnabledChanged(this, new EventArgs());
					}
				}
				else if (String.IsNullOrWhiteSpace(cueTextBox.Text)
						&& (_isSearchEnabled > 0))
				{
					int temp = 0;

					// Check if there are any other text boxes with value, if yes then it's enabled
					foreach (var control in _searchControls)
					{
						var box = control as CueTextBox;
						if (box != null && !String.IsNullOrWhiteSpace(box.Text))
						{
							temp = 1;
							break;
						}
					}

					if (_isSearchEnabled != temp)
					{
						_isSearchEnabled = temp;
						// Raise the isSearchEnabled event.
						if (IsSearchEnabledChanged != null)
						{
							IsSearchEnabledChanged(this, new EventArgs());
						}
					}
				}
			}
		}

		/// <summary>
		/// Hack to reposition search textboxes and status options checkbox in response to what the enduser has enabled or disabled in matchcodes reg.
		/// </summary>
		private void RefreshSearchBoxLayout()
		{
			// Needs the grid built by LayoutSearchBoxGrid.
			if (_searchControlsGrid == null)
			{
				throw new Exception("The variable _searchOptionsGrid is null.");
			}

			// Saves non-blank typed text by box key so that it survives the rebuild. The rebuilt
			// boxes get only that text, not CRM-mapped values.
			var values = new Dictionary<string, string>();

			foreach (var control in _searchControls)
			{
				var cueTextBox = control as CueTextBox;
				if (cueTextBox != null && !String.IsNullOrWhiteSpace(cueTextBox.Text))
				{
					values.Add(cueTextBox.Key, cueTextBox.Text);
				}
			}

			// -1 makes the next IsSearchEnabled read rescan the rebuilt boxes, since the old boxes
			// are discarded.
			_isSearchEnabled = -1;
			_searchControlsGrid.Children.Clear();
			_searchControls.Clear(); // Empty search controls Collection!

			AddSearchBox("worksiteName", values);
			AddSearchBox("phone", values);
			AddSearchBox("companyNumber", values);
			AddSearchBox("worksiteGeneralAddress", values);
			AddSearchBox("worksitePostalZipcode", values);
			AddSearchBox("worksiteGeneralCity", values);
			AddSearchBox("contactFirstName", values);
			AddSearchBox("contactLastName", values);
			AddSearchBox("email", values);
			AddDatabaseOptions();
			AddCompanyTypeOptions();
			AddStatusOptionCheckbox();

			// Grid size is recalculated because the number of enabled controls may have changed.
			// Margins use the same row-start rule as the first layout.
			_searchControlsGrid.Columns = GetColumnCount();
			_searchControlsGrid.Rows = GetRowCount();

			var index = 0;
			foreach (var control in _searchControls)
			{
				if (index == 0 || index % _searchControlsGrid.Columns == 0)
				{
					control.Margin = new Thickness(0, 0, 0, 9);
				}
				else
				{
					control.Margin = new Thickness(6, 0, 0, 9);
				}
				_searchControlsGrid.Children.Add(control);

				if (control is CueTextBox)
				{
					(control as CueTextBox).SetCueStyle();
				}
				index++;
			}
		}

		/// <summary>
		/// A key with no checkbox is ignored, for example systemDatabases when only one database
		/// exists.
		/// </summary>
		public void RefreshSearchOption(string key, bool isCheckedByDefault)
		{
			CheckBox optionBox = null;
			if (_optionControls.TryGetValue(key, out optionBox))
			{
				optionBox.IsChecked = ClientSettings.Settings.GetValue(key, isCheckedByDefault, "SearchOptions");
			}
		}

		/// <summary>
		/// Refreshes the current settings in the search options control.
		/// </summary>
		public void RefreshSearchOptions()
		{
			// Nothing to refresh before LayoutSearchOptionsGrid has built the checkboxes.
			if (_optionControls.Count == 0)
			{
				return;
			}

			RefreshSearchOption("worksiteName", true);
			// Should be defined as searchBoxes in the same order as in LayoutSearchBoxGrid, otherwise screen layout is different
			RefreshSearchOption("phone", false);
			RefreshSearchOption("companyNumber", false);
			RefreshSearchOption("worksiteGeneralAddress", false);
			RefreshSearchOption("worksitePostalZipcode", false);
			RefreshSearchOption("worksiteGeneralCity", true);
			RefreshSearchOption("contactFirstName", false);
			RefreshSearchOption("contactLastName", false);
			RefreshSearchOption("email", false);
			RefreshSearchOption("systemDatabases", true);
			RefreshSearchOption("showStatusOption", false);
			RefreshSearchOption("companyType", false);
		}

		public void SetInitialFocus()
		{
			// Focus goes to the first control only when it is a text box; if every field is
			// disabled and a combo box or checkbox comes first, no focus is set.
			if (_searchControls.Count > 0 && _searchControls[0] is CueTextBox)
			{
				_searchControls[0].Focus();
			}
		}

		private string ToDisplayValue(string field, string value)
		{
			if (!String.IsNullOrEmpty(value))
			{
				var newValue = String.Empty;

				switch (field.ToLower())
				{
					case "companynumber":
						newValue = ToSearchValue(field, value);
						if (newValue.Length == 10)
						{
							value = String.Format("{0}-{1}", newValue.Substring(0, 6), newValue.Substring(6));
						}
						break;
					case "phone":
						newValue = ToSearchValue(field, value);
						if (newValue.Length > 7)
						{
							value = String.Format("{0}-", newValue.Substring(0, 3));
							newValue = newValue.Substring(3);

							if (newValue.Length % 2 != 0)
							{
								value = String.Format("{0}{1}", value, newValue.Substring(0, 3));
								newValue = newValue.Substring(3);
							}
							else
							{
								value = String.Format("{0}{1}", value, newValue.Substring(0, 2));
								newValue = newValue.Substring(2);
							}

							for (int i = 0; i < newValue.Length; i += 2)
							{
								value = String.Format("{0} {1}", value, newValue.Substring(i, 2));
							}
						}
						break;
					default:
						break;
				}
			}

			return value;
		}

		/// <summary>
		/// worksiteName turns hyphens into spaces; companyNumber and phone keep only the ASCII
		/// digits 0 to 9; other fields pass through unchanged. Example: "North-West Trading"
		/// becomes "North West Trading", and "556-123 45" becomes "55612345".
		/// </summary>
		private string ToSearchValue(string field, string value)
		{
			if (!String.IsNullOrEmpty(value))
			{
				var newValue = String.Empty;

				switch (field.ToLower())
				{
					case "worksitename":
						value = value.Replace('-', ' ');
						break;
					case "companynumber":
					case "phone":
						for (int i = 0; i < value.Length; i++)
						{
							switch (value.Substring(i, 1))
							{
								case "0":
								case "1":
								case "2":
								case "3":
								case "4":
								case "5":
								case "6":
								case "7":
								case "8":
								case "9":
									newValue += value.Substring(i, 1);
									break;
								default:
									break;
							}
						}
						value = newValue;
						break;
					default:
						break;
				}
			}

			return value;
		}

		/// <summary>
		/// Validate the search options.
		/// </summary>
		public void ValidateOptions()
		{
			// Counts checked options other than systemDatabases, so the showStatusOption or
			// companyType checkbox alone also satisfies the check. With none checked, it throws
			// with the localized message.
			var selected = 0;

			foreach (var optionBox in _optionControls)
			{
				if (String.Compare(optionBox.Key, "systemDatabases", true) != 0)
				{
					if (optionBox.Value.IsChecked ?? false)
					{
						selected++;
					}
				}
			}

			if (selected == 0)
			{
				throw new Exception(LanguageBundle.GetString("ParSearchFieldOption.NoFieldSelected"));
			}
		}
		
		/// <summary>
		/// Company-type setting name mapped to the code sent as worksiteType, filled once in the
		/// constructor.
		/// </summary>
		private Dictionary<string, string> _companyTypeCodes;

		/// <summary>
		/// Order matters: AddCompanyTypeOptions uses index 2 as the "All" fallback, and the combo
		/// items appear in this order.
		/// </summary>
		private string[] _companyTypeNames = {
			"companyTypeHeadOffice",
			"companyTypeBranch",
			"companyTypeAll" 
		};

		private string _database = String.Empty;
		private int _isSearchEnabled = -1; // -1 means not defined (i.e. please analyze all boxes to decide), 0 means false (i.e. just leave search button as is), 1 means true (i.e enable it)
		/// <summary>
		/// Options-panel checkboxes keyed by their SearchOptions setting name; ApplyOptions writes
		/// each one back under that key.
		/// </summary>
		private Dictionary<string, CheckBox> _optionControls = new Dictionary<string, CheckBox>();
		private UniformGrid _searchControlsGrid;
		/// <summary>
		/// The live form controls in layout order. Each control's TabIndex is its index here, and
		/// AddParametersToUrl and GetSearchBoxValue read values from this list.
		/// </summary>
		private List<Control> _searchControls = new List<Control>();
		private OneByOneStore _store;

		/// <summary>
		/// Raised when the selected database changes, so results from the previous database no
		/// longer apply.
		/// </summary>
		public event EventHandler InvalidateSearch;

		/// <summary>
		/// Raised when Enter is pressed in an editable search box.
		/// </summary>
		public event EventHandler InvokeSearch;

		/// <summary>
		/// Raised only when the cached enabled state actually changes, from typing or clearing
		/// search text.
		/// </summary>
		public event EventHandler IsSearchEnabledChanged;
	}
}
