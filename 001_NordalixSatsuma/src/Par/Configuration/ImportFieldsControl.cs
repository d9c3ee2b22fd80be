/*
 * A WPF configuration page that edits how import input fields of the company or person table map
 * onto expressions. It also chooses the text field that identifies a record and, for the person
 * table outside the Easy application type, the field linking a person to a company. On load it
 * builds working lists from the table's writable fields: fields still free for mapping, id field
 * candidates and company link candidates. Fields already used by the mappings stored in the
 * ParConfig are taken out of the free and candidate lists, then the combos are filled and their
 * stored values selected. Adding, editing and removing mappings moves field names between these
 * lists. Apply validates the page and writes mappings, id field and link field back to the
 * ParConfig.
 */
#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Gui;
using Nordalix.Satsuma.Par.Configuration;
using Nordalix.Satsuma.Par.Specification;
using Nordalix.Satsuma.Utility.Core;
#endregion

namespace Nordalix.Satsuma.Par.Configuration
{
    /// <summary>
    /// Interaction logic for ImportFieldsControl.xaml
    /// </summary>
    public partial class ImportFieldsControl : UserControl, IConfigurationPage
    {
        #region -- Private Members --
        private IClient _client = null; // The Satsuma client object
        private SpecFields _specFields = null; // Used to store this specifications fields
        /// <summary>
        /// Holds the raw ToString text of combo selection items; ClientFieldChanged is the only
        /// code that reads or changes it.
        /// </summary>
        private StringCollection _clientFields = new StringCollection(); // A collection of the client fields that been deselected by the user
        private ITable _table; // The table object (person or company)
        /// <summary>
        /// Holds internal field names, not display names; LoadField1 turns them into sorted display
        /// names for Field1Combo when the page loads.
        /// </summary>
        private StringCollection _field1Items = new StringCollection(); // Used to store valid ParId fields
        /// <summary>
        /// Filled in UserControl_Loaded with person link fields whose relation is a multilink on
        /// the company table.
        /// </summary>
        private StringCollection _field2Items = new StringCollection(); // Used to store valid company id fields
        /// <summary>
        /// Internal names of writable fields not yet used by a mapping; this list is handed to the
        /// item editor each time it opens.
        /// </summary>
        private StringCollection _freeFields = new StringCollection(); // Used to store free fields
        private string _pageName = string.Empty; // Used to store the page name
        #endregion

        #region -- Public Constructors --
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">The satsuma table used in this control.</param>
        /// <param name="client">The satsuma client object (SLCore).</param>
        public ImportFieldsControl(
            Data.TableType type,
            IClient client)
        {
            // Initialize component
            this.InitializeComponent();

            // Check the parameters
            if (client == null)
            {
                throw new Exception("The parameter [client] cannot be null.");
            }

            // Only company and person tables are accepted; the page name comes from the language
            // bundle for the chosen table.
            switch (type)
            {
                case Data.TableType.Company:
                    _pageName = LanguageBundle.GetString("ImportFieldsControl.Company");
                    break;
                case Data.TableType.Person:
                    _pageName = LanguageBundle.GetString("ImportFieldsControl.Person");
                    break;
                default:
                    throw new Exception(
                        "The parameter [type] is invalid. Valid types are [company, person].");
            }

            // Setup current page as data binding source
            this.DataContext = this;

            // Setup client object
            _client = client;
            // Every handler and Apply use _table without looking it up again, so it is resolved
            // once here from the client's data structure.
            _table = client.DataStructure.Tables.Lookup(type);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pageName">The page name of this configuration page.</param>
        /// <param name="type">The satsuma table used in this control.</param>
        /// <param name="client">The satsuma client object (SLCore).</param>
        public ImportFieldsControl(
            string pageName,
            Data.TableType type,
            IClient client)
        {
            // Initialize component
            this.InitializeComponent();

            // Check the parameters
            if (client == null)
            {
                throw new Exception("The parameter [client] cannot be null.");
            }

            // Accepts the same two table types as the other constructor, but keeps the caller's
            // page name instead of a localized one.
            if (type != Data.TableType.Company && type != Data.TableType.Person)
            {
                throw new Exception(
                    "The parameter [type] must be [company, person].");
            }

            // Setup current page as data binding source
            this.DataContext = this;

            // Setup client object
            _client = client;
            _pageName = pageName;
            _table = client.DataStructure.Tables.Lookup(type);
        }
        #endregion

        #region -- Protected Dependency Properties --
        // Defines values used in the XAML code
        public static readonly DependencyProperty EditProperty = DependencyProperty.Register(
            "Edit",
            typeof(string),
            typeof(ImportFieldsControl));
        /// <summary>
        /// These string dependency properties hold localized label texts for the XAML;
        /// UserControl_Loaded sets them from the language bundle.
        /// </summary>
        protected string Edit
        {
            get
            {
                return (string)this.GetValue(EditProperty);
            }
            set
            {
                this.SetValue(EditProperty, value);
            }
        }

        public static readonly DependencyProperty Field1Property = DependencyProperty.Register(
            "Field1",
            typeof(string),
            typeof(ImportFieldsControl));
        protected string Field1
        {
            get
            {
                return (string)this.GetValue(Field1Property);
            }
            set
            {
                this.SetValue(Field1Property, value);
            }
        }

        public static readonly DependencyProperty Field2Property = DependencyProperty.Register(
            "Field2",
            typeof(string),
            typeof(ImportFieldsControl));
        protected string Field2
        {
            get
            {
                return (string)this.GetValue(Field2Property);
            }
            set
            {
                this.SetValue(Field2Property, value);
            }
        }

        public static readonly DependencyProperty FieldMappingProperty = DependencyProperty.Register(
            "FieldMapping",
            typeof(string),
            typeof(ImportFieldsControl));
        protected string FieldMapping
        {
            get
            {
                return (string)this.GetValue(FieldMappingProperty);
            }
            set
            {
                this.SetValue(FieldMappingProperty, value);
            }
        }

        public static readonly DependencyProperty NewProperty = DependencyProperty.Register(
            "New",
            typeof(string),
            typeof(ImportFieldsControl));
        protected string New
        {
            get
            {
                return (string)this.GetValue(NewProperty);
            }
            set
            {
                this.SetValue(NewProperty, value);
            }
        }

        public static readonly DependencyProperty RemoveProperty = DependencyProperty.Register(
            "Remove",
            typeof(string),
            typeof(ImportFieldsControl));
        protected string Remove
        {
            get
            {
                return (string)this.GetValue(RemoveProperty);
            }
            set
            {
                this.SetValue(RemoveProperty, value);
            }
        }
        #endregion

        #region -- Public Properties --
        /// <summary>
        /// The client application name.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                // Used as the caption of every message box shown by the handlers below.
                if (_client == null)
                {
                    return string.Empty;
                }

                return _client.ClientName;
            }
        }

        /// <summary>
        /// The page name.
        /// </summary>
        public string PageName
        {
            get
            {
                return _pageName;
            }
        }

        public SpecFields SpecFields
        {
            get
            {
                // Resolved lazily on first read; if the dispatcher is neither an import nor a
                // one-by-one dispatcher, the value stays null and is tried again on the next read.
                if (_specFields == null)
                {
                    if (_client.Dispatcher is IImportDispatcher)
                    {
                        _specFields = Specification.Specification.GetInputFields(_table.Type, ParClientType.Import);
                    }
                    else if (_client.Dispatcher is IOneByOneDispatcher)
                    {
                        _specFields = Specification.Specification.GetInputFields(_table.Type, ParClientType.OneByOne);
                    }
                }
                return _specFields;
            }
        }
        #endregion

        #region -- Public Methods --
        /// <summary>
        /// Applies the changes made in the configuration screen.
        /// </summary>
        public void Apply()
        {
            // Checks run in a fixed order, and each failure moves keyboard focus to the offending
            // combo before throwing the localized message. The combo text is a display name: it is
            // checked against the table fields here and resolved with Lookup further down.
            if (string.IsNullOrEmpty(Field1Combo.Text))
            {
                Keyboard.Focus(Field1Combo);
                throw new Exception(LanguageBundle.GetString("ImportFieldsControl.NoParidField"));
            }

            if (!_table.Fields.Contains(Field1Combo.Text))
            {
                Keyboard.Focus(Field1Combo);
                throw new Exception(LanguageBundle.GetString("ImportFieldsControl.InvalidParidField"));
            }

            // The company link field is required only in the same case where LoadField2 shows
            // Field2Panel, so a hidden combo never blocks Apply.
            if (_table.Type == TableType.Person && _client.ClientApplicationType != ClientApplicationType.Easy)
            {
                if (string.IsNullOrEmpty(Field2Combo.Text))
                {
                    Keyboard.Focus(Field2Combo);
                    throw new Exception(LanguageBundle.GetString("ImportFieldsControl.NoCompanyField"));
                }

                if (!_table.Fields.Contains(Field2Combo.Text))
                {
                    Keyboard.Focus(Field2Combo);
                    throw new Exception(LanguageBundle.GetString("ImportFieldsControl.InvalidCompanyField"));
                }
            }

            // At least one mapping is required; nothing is written to the configuration until
            // every check above has passed.
            if (FieldMapList.Items.Count == 0)
            {
                throw new Exception(LanguageBundle.GetString("ImportFieldsControl.NoFieldMap"));
            }

            // Add mapped fields
            ConfigFields<ConfigField> fields = new ConfigFields<ConfigField>(_table.Type);

            foreach (object item in FieldMapList.Items)
            {
                FieldItem meta = item as FieldItem;

                if (meta != null)
                {
                    // Add mapped field
                    IField field = _table.Fields.Lookup(meta.Header);
                    ParField par = new ParField(_table.Type);
                    // The item header holds a display name; Lookup turns it into the internal
                    // name, and the header text itself is used when no table field matches.
                    par.Name = field != null ? field.Name : meta.Header;
                    par.DisplayMappedExpression = meta.Value;

                    fields.Add(par);
                }
            }

            // Save fields
            (_client.Config as ParConfig).SetInputFields(fields);

            // Check if paridfield has changed
            IField parid = _table.Fields.Lookup(Field1Combo.Text);

            // The compare ignores case, so the stored id field is rewritten only when it names a
            // different field.
            if (String.Compare(parid.Name, (_client.Config as ParConfig).GetParField(_table.Type), true) != 0)
            {
                (_client.Config as ParConfig).SetParField(_table.Type, parid.Name);
            }

            // Save valid company field
            if (_table.Type == TableType.Person && _client.ClientApplicationType != ClientApplicationType.Easy)
            {
                // Same case-insensitive check as above, but for the person-to-company link field.
                parid = _table.Fields.Lookup(Field2Combo.Text);

                if (String.Compare(parid.Name, (_client.Config as ParConfig).GetLinkField(_table.Type, TableType.Company), true) != 0)
                {
                    (_client.Config as ParConfig).SetLinkField(_table.Type, TableType.Company, parid.Name);
                }
            }
        }
        #endregion

        #region -- Private Methods --
        /// <summary>
        /// Occurs when the combo focuses and another client field is selected.
        /// </summary>
        /// <param name="e">The selectionchangedeventargs contains event data.</param>
        public void ClientFieldChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Verify antecedent selected value
            if (e.RemovedItems.Count == 1 && _clientFields.Contains(e.RemovedItems[0].ToString()) == false)
            {
                // Add prevous seleted field to list
                _clientFields.Add(e.RemovedItems[0].ToString());
            }

            // Verify new selected value
            if (e.AddedItems.Count == 1 && _clientFields.Contains(e.AddedItems[0].ToString()) == true)
            {
                // Remove field from list
                _clientFields.Remove(e.AddedItems[0].ToString());
            }
        }

        /// <summary>
        /// Occurs when selected is changed in a combo box.
        /// </summary>
        /// <param name="sender">The combo box.</param>
        /// <param name="e">The selection changed event arguments.</param>
        private void Field1Combo_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // The field that was deselected goes back to the free list and the newly chosen one
            // leaves it. For example, switching from Email to Phone frees Email and reserves
            // Phone. _field1Items is left unchanged, so every candidate stays selectable in the
            // combo.
            if (e.RemovedItems.Count == 1)
            {
                // Add field to list
                IField field = _table.Fields.Lookup(e.RemovedItems[0].ToString());

                if (field != null)
                {
                    if (!_freeFields.Contains(field.Name))
                    {
                        _freeFields.Add(field.Name);
                    }
                }
            }

            if (e.AddedItems.Count == 1)
            {
                // Remove field to list
                IField field = _table.Fields.Lookup(e.AddedItems[0].ToString());

                if (field != null)
                {
                    if (_freeFields.Contains(field.Name))
                    {
                        _freeFields.Remove(field.Name);
                    }
                }
            }

            // Once an id field has been chosen, New is always allowed, and Edit and Remove follow
            // the mapping list selection, as in FieldMapList_SelectionChanged.
            EditButton.IsEnabled = FieldMapList.SelectedItems.Count > 0;
            RemoveButton.IsEnabled = EditButton.IsEnabled;
            NewButton.IsEnabled = true;
        }

        private void Field2Combo_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
        }

        private void FieldItemEditor_Apply(
            object sender,
            RoutedEventArgs e)
        {
            try
            {
                FieldItem meta = FieldItemEditor.Item;

                // An existing item is edited in place, so only the field lists need updating; a
                // new item must also be appended to the mapping list.
                if (meta != null && !FieldItemEditor.IsItemNew)
                {
                    // Update field utilization list
                    if (String.Compare(FieldItemEditor.OldClientField, meta.Header, true) != 0)
                    {
                        // Add to available list
                        IField field = _table.Fields.Lookup(FieldItemEditor.OldClientField);

                        if (field != null)
                        {
                            if (!_freeFields.Contains(field.Name))
                            {
                                _freeFields.Add(field.Name);
                            }

                            if (!_field1Items.Contains(field.Name) && IsValidParidField(field))
                            {
                                _field1Items.Add(field.Name);
                            }
                        }

                        // Remove from available list
                        field = _table.Fields.Lookup(meta.Header);

                        if (field != null)
                        {
                            if (_freeFields.Contains(field.Name))
                            {
                                _freeFields.Remove(field.Name);
                            }

                            if (_field1Items.Contains(field.Name))
                            {
                                _field1Items.Remove(field.Name);
                            }
                        }
                    }
                }
                else if (meta != null)
                {
                    // Add to a list
                    FieldMapList.Items.Add(meta);
                    // Scrolled into view so that the item just added at the end of the list is
                    // visible.
                    FieldMapList.ScrollIntoView(meta);

                    // Remove from available list
                    IField field = _table.Fields.Lookup(meta.Header);

                    if (field != null)
                    {
                        if (_freeFields.Contains(field.Name))
                        {
                            _freeFields.Remove(field.Name);
                        }

                        if (_field1Items.Contains(field.Name))
                        {
                            _field1Items.Remove(field.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported in a message box rather than passed up, because this runs as
                // an event handler.
                MessageBox.Show(
                    ex.Message,
                    this.ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
            finally
            {
                // Runs after an error too, so the editor never stays open after its Apply event.
                if (FieldItemEditor.Visibility == Visibility.Visible)
                {
                    FieldItemEditor.Visibility = Visibility.Hidden;
                }
            }
        }

        private void FieldItemEditor_Cancel(
            object sender,
            RoutedEventArgs e)
        {
            // Cancel only hides the editor; no list or item is changed.
            if (FieldItemEditor.Visibility == Visibility.Visible)
            {
                FieldItemEditor.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Event thrown by components that start field item editor.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event messsage.</param>
        private void FieldMapList_EditItem(
            object sender,
            RoutedEventArgs e)
        {
            // The sender is either a FieldItem raising its OnEdit event, which is wired in
            // UserControl_Loaded and NewButton_Click, or the Edit button, in which case the
            // selected list item is edited.
            this.Cursor = Cursors.Wait;

            try
            {
                FieldItem field = sender as FieldItem;

                if (field == null)
                {
                    if (FieldMapList.SelectedItem != null)
                    {
                        field = FieldMapList.SelectedItem as FieldItem;
                    }
                }

                // Edit current field item
                if (field != null)
                {
                    // false marks the item as existing, so FieldItemEditor_Apply takes the
                    // in-place branch when the edit is confirmed.
                    FieldItemEditor.EditItem(field, false, _freeFields);
                }
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Arrow;

                MessageBox.Show(
                    ex.Message,
                    this.ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }

            // Resets the cursor after both success and error.
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Occurs when selection is changed in the FieldMapList.
        /// </summary>
        /// <param name="sender">The list box.</param>
        /// <param name="e">The selection changed event arguments.</param>
        private void FieldMapList_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // All three buttons stay disabled until the id combo names a field that exists in the
            // table.
            if (String.IsNullOrEmpty(Field1Combo.Text) || _table.Fields.Contains(Field1Combo.Text) == false)
            {
                EditButton.IsEnabled = false;
                RemoveButton.IsEnabled = false;
                NewButton.IsEnabled = false;
            }
            else
            {
                EditButton.IsEnabled = FieldMapList.SelectedItems.Count > 0;
                RemoveButton.IsEnabled = EditButton.IsEnabled;
                NewButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Check if the field is a valid parid field.
        /// </summary>
        /// <param name="field">The relation field.</param>
        /// <returns>True if a valid relation field, false otherwise.</returns>
        private bool IsValidParidField(IField field)
        {
            // A candidate must be a text field at least 13 long with no label or an Email or
            // Telephone label. For example, an Email text field of length 20 passes, while one of
            // length 12 or a Date label fails.
            if (field.Type != FieldType.Text)
            {
                return false;
            }

            if (field.Length < 13)
            {
                return false;
            }

            switch (field.Label)
            {
                case FieldLabel.Nothing:
                case FieldLabel.Email:
                case FieldLabel.Telephone:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Loads the parid field items into the first combo.
        /// </summary>
        private void LoadField1()
        {
            // Called only from UserControl_Loaded, so later changes to _field1Items do not refill
            // the combo.
            Field1Combo.Items.Clear();

            // Create list of sorted display names
            StringCollection items = new StringCollection();

            foreach (string name in _field1Items)
            {
                IField field = _table.Fields.Lookup(name);

                if (field != null)
                {
                    // Distinct internal names can share a display name; each display name is added
                    // only once, because the combo and Apply work with display names.
                    if (!items.Contains(field.DisplayName))
                    {
                        items.Add(field.DisplayName);
                    }
                }
            }

            // Fill combo with sorted items
            if (items.Count > 0)
            {
                ArrayList list = new ArrayList(items);
                // ArrayList.Sort uses the default comparer, which compares strings by the current
                // culture.
                list.Sort();

                // Custom code for Easy
                if (_client.ClientApplicationType == ClientApplicationType.Easy)
                {
                    foreach (string header in list)
                    {
                        // For the Easy application type, only display names accepted by
                        // VerifyXmlSafety are offered.
                        if (VerifyXmlSafety(header))
                        {
                            Field1Combo.Items.Add(header);
                        }
                    }
                }
                else
                {
                    foreach (string header in list)
                    {
                        Field1Combo.Items.Add(header);
                    }
                }
            }
        }

        /// <summary>
        /// Check if the supplied string can be used as an xml attribute.
        /// </summary>
        /// <param name="fieldName">name of the field to check</param>
        /// <returns>True if string can be used as an xml attribute.</returns>
        private bool VerifyXmlSafety(string fieldName)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                // Any exception from CreateAttribute counts as a name that cannot be used; the
                // document is thrown away afterwards.
                xmlDoc.CreateAttribute(fieldName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the company id field items into the second combo.
        /// </summary>
        private void LoadField2()
        {
            // For the company table, or the Easy application type, nothing is filled and the panel
            // keeps the visibility it has in the XAML.
            if (_table.Type == TableType.Person && _client.ClientApplicationType != ClientApplicationType.Easy)
            {
                // Show combo
                Field2Panel.Visibility = Visibility.Visible;

                // Create list of sorted display names
                StringCollection items = new StringCollection();

                foreach (string name in _field2Items)
                {
                    IField field = _table.Fields.Lookup(name);

                    if (field != null)
                    {
                        if (!items.Contains(field.DisplayName))
                        {
                            items.Add(field.DisplayName);
                        }
                    }
                }

                // Fill combo with sorted items
                if (items.Count > 0)
                {
                    ArrayList list = new ArrayList(items);
                    list.Sort();

                    foreach (string header in list)
                    {
                        Field2Combo.Items.Add(header);
                    }
                }

                // Select parid
                string link = (_client.Config as ParConfig).GetLinkField(TableType.Person, TableType.Company);

                if (!string.IsNullOrEmpty(link))
                {
                    if (_table.Fields.Contains(link))
                    {
                        Field2Combo.SelectedItem = _table.Fields.Lookup(link).DisplayName;
                    }
                }
            }
        }

        /// <summary>
        /// Event thrown by evoking new.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event messsage.</param>
        private void NewButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            try
            {
                // The new item subscribes to OnEdit so that a later edit request from the list
                // reopens it in the editor. It only joins the mapping list when
                // FieldItemEditor_Apply runs with IsItemNew true.
                FieldItem field = new FieldItem();
                field.OnEdit += new RoutedEventHandler(FieldMapList_EditItem);
                FieldItemEditor.EditItem(field, true, _freeFields);
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Arrow;

                MessageBox.Show(
                    ex.Message,
                    this.ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
            finally
            {
                // The cursor is reset in finally as well, so it returns to the arrow even after
                // the catch branch.
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// OnPreviewKeyDown event handler.
        /// </summary>
        /// <param name="e">The event contains the event data.</param>
        /// <remarks>Occurs when the user presses a key.</remarks>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Handled only while the item editor is visible. Escape closes it without raising its
            // Cancel event, and Return is marked handled so the key press goes no further through
            // the routing.
            if (FieldItemEditor.Visibility == Visibility.Visible)
            {
                // Check if user pressses escape
                if (e.Key == Key.Escape)
                {
                    // Set FieldItemEditor control hidden
                    FieldItemEditor.Visibility = Visibility.Hidden;

                    // Set key handled to true
                    e.Handled = true;
                }
                else if (e.Key == Key.Return)
                {
                    // Set key handled to true
                    e.Handled = true;
                }
            }

            // The base handler is always called, even for keys marked as handled.
            base.OnPreviewKeyDown(e);
        }

        private void RemoveButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            try
            {
                // Only the selected item is removed. Its field goes back to the free list and, if
                // IsValidParidField accepts it, to the id candidates.
                FieldItem meta = FieldMapList.SelectedItem as FieldItem;

                if (meta != null)
                {
                    FieldMapList.Items.Remove(meta);

                    // Add to available list
                    IField field = _table.Fields.Lookup(meta.Header);

                    if (field != null)
                    {
                        if (!_freeFields.Contains(field.Name))
                        {
                            _freeFields.Add(field.Name);
                        }

                        if (!_field1Items.Contains(field.Name) && IsValidParidField(field))
                        {
                            _field1Items.Add(field.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    ex.Message,
                    this.ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
        }

        private void UserControl_Loaded(
            object sender,
            RoutedEventArgs e)
        {
            // Steps run in order. Set labels, wire up the editor, build the field lists, take out
            // fields used by stored mappings, fill and select the id combo, fill the link combo,
            // then set the buttons.
            EditButton.IsEnabled = false;
            RemoveButton.IsEnabled = false;

            this.Field1 = LanguageBundle.GetString("ImportFieldsControl.Field1");
            this.Field2 = LanguageBundle.GetString("ImportFieldsControl.Field2");
            this.FieldMapping = LanguageBundle.GetString(
                "ImportFieldsControl.FieldMapping");
            this.New = LanguageBundle.GetString("ImportFieldsControl.New");
            this.Edit = LanguageBundle.GetString("ImportFieldsControl.Edit");
            this.Remove = LanguageBundle.GetString("ImportFieldsControl.Remove");

            // The editor is initialized and its Apply and Cancel events are wired before any
            // button can open it.
            FieldItemEditor.Initialize(_client, _table);
            FieldItemEditor.Apply += new RoutedEventHandler(FieldItemEditor_Apply);
            FieldItemEditor.Cancel += new RoutedEventHandler(FieldItemEditor_Cancel);

            // Set FieldItemEditor properties
            if (_table.Type == TableType.Company || _table.Type == TableType.Person)
            {
                FieldItemEditor.AllowFields = true;
                FieldItemEditor.AllowGuessing = true;
            }

            // Only fields whose Access flags include Write are taken into the free, id candidate
            // and company link lists.
            foreach (IField field in _table.Fields)
            {
                if ((field.Access & Access.Write) == Access.Write)
                {
                    if (!_freeFields.Contains(field.Name))
                    {
                        _freeFields.Add(field.Name);
                    }

                    if (!_field1Items.Contains(field.Name) && IsValidParidField(field))
                    {
                        _field1Items.Add(field.Name);
                    }

                    // A person link field counts as a company link candidate when its relation
                    // field is a multilink on the company table.
                    if (_table.Type == TableType.Person && field.Type == FieldType.Link)
                    {
                        IField relation = field.RelationField;

                        if (relation != null)
                        {
                            if (relation.Type == FieldType.MultiLink && relation.Table.Type == TableType.Company)
                            {
                                if (!_field2Items.Contains(field.Name))
                                {
                                    _field2Items.Add(field.Name);
                                }
                            }
                        }
                    }
                }
            }

            // Stored mappings are shown by display name when the field still exists and by their
            // stored original name otherwise. Existing fields are taken out of the free and id
            // candidate lists.
            foreach (ParField field in (_client.Config as ParConfig).GetInputFields(_table.Type))
            {
                IField fld = _table.Fields.Lookup(field.OriginalName);
                FieldItem meta = new FieldItem(fld != null ? fld.DisplayName : field.OriginalName, field.DisplayMappedExpression);
                meta.OnEdit += new RoutedEventHandler(FieldMapList_EditItem);
                FieldMapList.Items.Add(meta);

                if (fld != null)
                {
                    if (_freeFields.Contains(fld.Name))
                    {
                        _freeFields.Remove(fld.Name);
                    }

                    if (_field1Items.Contains(fld.Name))
                    {
                        _field1Items.Remove(fld.Name);
                    }
                }
            }

            // Must run after the stored mappings are processed, so id candidates already used by a
            // mapping are not offered.
            LoadField1();

            if (_table.Type == TableType.Company || _table.Type == TableType.Person)
            {
                // Select parid
                string header = (_client.Config as ParConfig).GetParField(_table.Type);

                if (!string.IsNullOrEmpty(header))
                {
                    if (_table.Fields.Contains(header))
                    {
                        Field1Combo.SelectedItem = _table.Fields.Lookup(header).DisplayName;

                        if (_freeFields.Contains(header))
                        {
                            _freeFields.Remove(header);
                        }
                    }
                }
            }

            // Filled after the id combo, although its lists do not depend on it.
            LoadField2();

            // Default enabling of buttons
            if (!string.IsNullOrEmpty(Field1Combo.Text) && _table.Fields.Contains(Field1Combo.Text))
            {
                EditButton.IsEnabled = FieldMapList.SelectedItems.Count > 0;
                RemoveButton.IsEnabled = EditButton.IsEnabled;
                NewButton.IsEnabled = true;
            }
            else
            {
                EditButton.IsEnabled = false;
                RemoveButton.IsEnabled = false;
                NewButton.IsEnabled = false;
            }
        }
        #endregion
    }
}
