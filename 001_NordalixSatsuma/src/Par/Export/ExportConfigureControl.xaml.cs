/*
 * A WPF user control that lets the user map client Company and Person fields onto fixed export
 * slots, and saves those choices in the client configuration. Setup stores the dispatcher and, the
 * first time it runs, builds one ExportFieldControl per slot. Each visible slot gets a sorted list
 * of field display names, and each slot's saved choice is read back from its stored expression.
 * ApplyAndClose turns the selections back into expressions, writes one entry per slot, saves the
 * configuration and raises the bubbling Apply event; the Cancel button only raises Cancel. Setup
 * has to run before ApplyAndClose, because both use _dispatcher and the child controls that Setup
 * creates.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using log4net;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par.Export
{
  /// <summary>
  /// Interaction logic for ExportConfigureControl.xaml
  /// </summary>
  public partial class ExportConfigureControl
  {
    #region Constants

    /// <summary>
    /// Slot numbers are 1-based: slot i lives at CompanyMappings.Children[i - 1] and is stored
    /// under the key "Field-i". The count must equal the number of children Setup creates, because
    /// the loops index the children directly.
    /// </summary>
    const int CompanyFieldCount = 28;
    const int CompanyNameField = 1;
    const int CompanyAddress1Field = 7;
    const int CompanyAddress2Field = 8;
    const int CompanyZipCodeField = 9;
    const int CompanyCityField = 10;
    const int CompanyLeadReferenceField = 18;
    const int CompanyCreatedByField = 19;
    const int CompanyModifiedByField = 20;

    /// <summary>
    /// Person slots follow the same rules against PersonMappings.Children and the
    /// ExportPersonFields section.
    /// </summary>
    const int PersonFieldCount = 23;
    const int PersonCompanyNameField = 1;
    const int PersonKeyField = 3;
    const int PersonLeadReferenceField = 13;
    #endregion

    // Dependency Properties
    #region Static Fields

    static readonly log4net.ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Raised only after the mappings have been written and saved; it bubbles, so any ancestor
    /// element can handle it.
    /// </summary>
    public static readonly RoutedEvent ApplyEvent = EventManager.RegisterRoutedEvent(
      "Apply", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportConfigureControl));
    public static readonly RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent(
      "Cancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportConfigureControl));
    public static readonly DependencyProperty ApplyTextProperty =
      DependencyProperty.Register("ApplyText", typeof(string), typeof(ExportConfigureControl));
    public static readonly DependencyProperty CancelTextProperty =
      DependencyProperty.Register("CancelText", typeof(string), typeof(ExportConfigureControl));
    public static readonly DependencyProperty CompanyHeaderTextProperty =
      DependencyProperty.Register("CompanyHeaderText", typeof(string), typeof(ExportConfigureControl));
    public static readonly DependencyProperty HeaderTextProperty =
      DependencyProperty.Register("HeaderText", typeof(string), typeof(ExportConfigureControl));
    public static readonly DependencyProperty InformationTextProperty =
      DependencyProperty.Register("InformationText", typeof(string), typeof(ExportConfigureControl));
    public static readonly DependencyProperty PersonHeaderTextProperty =
      DependencyProperty.Register("PersonHeaderText", typeof(string), typeof(ExportConfigureControl));
    #endregion

    #region Private Fields

    /// <summary>
    /// Assigned only by Setup, and used for the table structure, the configuration and the message
    /// box caption.
    /// </summary>
    IExportDispatcher _dispatcher;
    #endregion

    #region Constructors

    public ExportConfigureControl()
    {
      InitializeComponent();
      // Bindings in the markup then resolve against this control's own dependency properties, such
      // as ApplyText and HeaderText.
      DataContext = this;
    }
    #endregion

    public event RoutedEventHandler Apply
    {
      add { AddHandler(ApplyEvent, value); }
      remove { RemoveHandler(ApplyEvent, value); }
    }
    public event RoutedEventHandler Cancel
    {
      add { AddHandler(CancelEvent, value); }
      remove { RemoveHandler(CancelEvent, value); }
    }

    #region Public Properties

    public string ApplyText
    {
      get { return (string)GetValue(ApplyTextProperty); }
      set { SetValue(ApplyTextProperty, value); }
    }

    public string CancelText
    {
      get { return (string)GetValue(CancelTextProperty); }
      set { SetValue(CancelTextProperty, value); }
    }

    public string CompanyHeaderText
    {
      get { return (string)GetValue(CompanyHeaderTextProperty); }
      set { SetValue(CompanyHeaderTextProperty, value); }
    }

    public string HeaderText
    {
      get { return (string)GetValue(HeaderTextProperty); }
      set { SetValue(HeaderTextProperty, value); }
    }

    public string InformationText
    {
      get { return (string)GetValue(InformationTextProperty); }
      set { SetValue(InformationTextProperty, value); }
    }

    public string PersonHeaderText
    {
      get { return (string)GetValue(PersonHeaderTextProperty); }
      set { SetValue(PersonHeaderTextProperty, value); }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Builds an expression for each slot from its selection. For example, choosing a field named
    /// "phone" gives "\"&lt;phone&gt;\"", written as "4#\"&lt;phone&gt;\"" for slot 4. An empty
    /// selection writes "4#". Hidden slots are overridden: company slot 1 always maps to the
    /// company primary key. The wait cursor is reset in finally, so it never stays after a failure.
    /// </summary>
    public void ApplyAndClose()
    {
      Cursor = Cursors.Wait;

      try
      {
        _log.Debug("Saving export mappings.");

        var clientCompanyFields = _dispatcher.Client.DataStructure.Tables.Lookup(TableType.Company);
        var clientContactFields = _dispatcher.Client.DataStructure.Tables.Lookup(TableType.Person);

        // Person mappings are written only when the link field chosen in CompanyLinkField resolves
        // to a person field; otherwise the ExportPersonFields section is left as it was.
        var companyLinkField = clientContactFields.Fields.Lookup(CompanyLinkField.SelectedField);

        // Filled while the company loop handles slot 18 and reused for person slot 13, so the
        // company loop must run first.
        string leadReferenceField = string.Empty;

        _log.Debug("Saving company mappings.");

        // Company Fields
        for (var i = 1; i <= CompanyFieldCount; i++)
        {
          _log.DebugFormat("Saving mapping for field index {0}.", (i - 1));

          var exportField = CompanyMappings.Children[i - 1] as ExportFieldControl;
          var field = clientCompanyFields.Fields.Lookup(exportField.SelectedField);

          // The default expression is the quoted field name in angle brackets; a field that does
          // not resolve yields an empty mapping.
          var mapping = field != null ? string.Format("\"<{0}>\"", field.Name) : string.Empty;

          switch (i)
          {
            case CompanyNameField:
              // Company slot 1 is hidden in the UI and always maps to the company table's primary
              // key, whatever the slot holds.
              mapping = string.Format("\"<{0}>\"", clientCompanyFields.PrimaryKeyFieldName);
              break;
            case CompanyAddress1Field:
              if (field != null && field.Height > 1)
                mapping = string.Format("GetAddressLineBeforeZip(\"<{0}>\", 1)", field.Name);
              break;
            case CompanyAddress2Field:
              if (field != null && field.Height > 1)
                mapping = string.Format("GetAddressLineBeforeZip(\"<{0}>\", 2)", field.Name);
              break;
            case CompanyZipCodeField:
              if (field != null && field.Height > 1)
                mapping = string.Format("GetZipCodeFromAddress(\"<{0}>\")", field.Name);
              break;
            case CompanyCityField:
              if (field != null && field.Height > 1)
                mapping = string.Format("GetCityFromAddress(\"<{0}>\")", field.Name);
              break;
            // The lead reference slot keeps its plain mapping, but its field name is kept for
            // person slot 13.
            case CompanyLeadReferenceField:
              if (field != null)
                leadReferenceField = field.Name;

              break;
          }

          _log.DebugFormat("Adding mapping '{0}'.", mapping);

          // Every company slot is written, even when its mapping is empty, so each key Field-1 to
          // Field-28 is overwritten on every apply.
          _dispatcher.Client.Config.Write(
            "ExportCompanyFields", string.Format("Field-{0}", i.ToString()),
            string.Format("{0}#{1}", i.ToString(), mapping));
        }

        if (companyLinkField != null)
        {
          _log.Debug("Saving contact person mappings.");

          // Contact Person Fields
          for (var i = 1; i <= PersonFieldCount; i++)
          {
            _log.DebugFormat("Saving mapping for field index {0}.", (i - 1));

            var exportField = PersonMappings.Children[i - 1] as ExportFieldControl;
            var field = clientContactFields.Fields.Lookup(exportField.SelectedField);

            var mapping = field != null ? string.Format("\"<{0}>\"", field.Name) : string.Empty;

            if (exportField != null)
            {
              // Person values reach company fields through the link field as a dotted path. Slot 1
              // becomes "\"<link.companyKey>\"" and slot 3 the person primary key. Slot 13 points
              // at the company's lead reference field; when none was chosen, slot 13 keeps
              // whatever its own selection produced.
              switch (i)
              {
                case PersonCompanyNameField:
                  mapping = string.Format("\"<{0}.{1}>\"", companyLinkField.Name, clientCompanyFields.PrimaryKeyFieldName);
                  break;
                case PersonKeyField:
                  mapping = string.Format("\"<{0}>\"", clientContactFields.PrimaryKeyFieldName);
                  break;
                case PersonLeadReferenceField:
                  if (!string.IsNullOrEmpty(leadReferenceField))
                    mapping = string.Format("\"<{0}.{1}>\"", companyLinkField.Name, leadReferenceField);
                  
                  break;
              }

              _log.DebugFormat("Adding mapping '{0}'.", mapping);

              _dispatcher.Client.Config.Write(
                "ExportPersonFields", string.Format("Field-{0}", i.ToString()),
                string.Format("{0}#{1}", i.ToString(), mapping));
            }
          }
        }

        // Save persists all the Write calls above, and Apply is raised only after it returns.
        _dispatcher.Client.Config.Save();

        _log.Debug("Successfully export mappings.");

        RaiseEvent(new RoutedEventArgs(ApplyEvent));
      }
      catch (Exception ex)
      {
        // On any failure Apply is not raised, and the message is shown with the client name as
        // caption.
        _log.Error("Failed to save export mappings.", ex);

        // The cursor is reset before the modal box, so the wait cursor does not show while the
        // message is open.
        Cursor = Cursors.Arrow;

        MessageBox.Show(
          ex.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
      finally
      {
        Cursor = Cursors.Arrow;
      }
    }
    #endregion

    #region Private Methods

    void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
      ApplyAndClose();
    }

    void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      RaiseEvent(new RoutedEventArgs(CancelEvent));
    }

    /// <summary>
    /// Splits the expression on '&lt;' and, for each piece, takes the text before the first '&gt;'
    /// as a field name. It returns the display name of the first name that resolves. For
    /// "GetCityFromAddress(\"&lt;addr&gt;\")" the pieces are "GetCityFromAddress(\"" and
    /// "addr&gt;\")", so "addr" is looked up. Empty tags "&lt;&gt;" are skipped by pos &gt; 0. A
    /// null or empty expression, or one with no resolvable name, returns an empty string.
    /// </summary>
    string ExtractField(string expression, FieldsBase clientFields)
    {
      var result = string.Empty;

      if (!string.IsNullOrEmpty(expression))
      {
        var exps = expression.Split('<');

        foreach (var item in exps)
        {
          var pos = item.IndexOf('>');

          if (pos > 0)
          {
            var field = clientFields.Lookup(item.Substring(0, pos));
            if (field != null)
              result = field.DisplayName;
          }

          if (!string.IsNullOrEmpty(result))
            break;
        }
      }

      return result;
    }

    /// <summary>
    /// Builds the drop-down list of display names. The leading empty entry lets the user pick no
    /// field. Duplicate display names are added only once, and the listed field types are left out.
    /// </summary>
    StringCollection GetFieldItems(FieldsBase clientFields)
    {
      var result = new StringCollection();
      result.Add(string.Empty);

      foreach (var field in clientFields)
      {
        if (field != null && !result.Contains(field.DisplayName))
        {
          var fieldType = field.Type;

          switch (fieldType)
          {
            case (FieldType.System):
            case (FieldType.Link):
            case (FieldType.User):
            case (FieldType.Set):
            case (FieldType.Color):
            case (FieldType.MultiLink):
            case (FieldType.TimeStamp):
            case (FieldType.Document):
            case (FieldType.SQL):
            case (FieldType.LimeURL):
              break;
            default:
              // Types whose numeric value is 39 to 43 are also left out of the list.
              if ((int)fieldType < 39 || (int)fieldType > 43)
                result.Add(field.DisplayName);
              break;
          }
        }
      }

      // The adapter lets ArrayList.Sort reorder the StringCollection in place; the empty entry
      // sorts first.
      ArrayList.Adapter(result).Sort();
      return result;
    }

    /// <summary>
    /// Follows the same path as the Apply button.
    /// </summary>
    public void InvokeReturn()
    {
      ApplyAndClose();
    }

    /// <summary>
    /// Prepares the control for a dispatcher and loads the saved mappings into it. On later calls
    /// the existing child controls and their field lists are kept, and only the selections are
    /// reloaded from the configuration.
    /// </summary>
    public void Setup(IExportDispatcher dispatcher)
    {
      try
      {
        Cursor = Cursors.Wait;

        _dispatcher = dispatcher;

        var clientCompanyFields = _dispatcher.Client.DataStructure.Tables.Lookup(TableType.Company);
        var clientContactFields = _dispatcher.Client.DataStructure.Tables.Lookup(TableType.Person);

        // Children are created only when the panel is empty, so the field lists always come from
        // the first call.
        if (CompanyMappings.Children.Count == 0)
        {
          // Company Fields
          var fieldItems = GetFieldItems(clientCompanyFields.Fields);

          for (var i = 1; i <= CompanyFieldCount; i++)
          {
            var control = new ExportFieldControl();
            control.HeaderText = string.Format("{0}:", LanguageBundle.GetString(string.Format("ExportCompany.{0}", i.ToString())));
            switch (i)
            {
              case CompanyNameField:
              case CompanyCreatedByField:
              case CompanyModifiedByField:
                // Hidden fixed slots get no field list; their values are computed in
                // ApplyAndClose.
                control.Visibility = Visibility.Collapsed; // Fixed Fields
                break;
              default:
                control.FieldItems = fieldItems;
                break;
            }
            CompanyMappings.Children.Add(control);
          }
        }

        if (PersonMappings.Children.Count == 0)
        {
          // Contact Person Fields
          var fieldItems = GetFieldItems(clientContactFields.Fields);

          for (var i = 1; i <= PersonFieldCount; i++)
          {
            var control = new ExportFieldControl();
            control.HeaderText = string.Format("{0}:", LanguageBundle.GetString(string.Format("ExportPerson.{0}", i.ToString())));

            switch (i)
            {
              case PersonCompanyNameField:
              case PersonKeyField:
              case PersonLeadReferenceField:
              // Slots 15 to 18 are hidden as well and are skipped when settings load;
              // ApplyAndClose has no special case for them.
              case 15:
              case 16:
              case 17:
              case 18:
                control.Visibility = Visibility.Collapsed; // Fixed Fields
                break;
              default:
                control.FieldItems = fieldItems;
                break;
            }

            PersonMappings.Children.Add(control);
          }

          // Gathers person Link fields whose relation field is a MultiLink on the Company table,
          // without duplicates. The sorted list becomes the choices for CompanyLinkField.
          var contactLinkFields = new StringCollection();
          foreach (var field in clientContactFields.Fields)
          {
            if (field.Type == FieldType.Link)
            {
              var relationField = field.RelationField;
              if (relationField != null)
              {
                if (relationField.Type == FieldType.MultiLink
                  && relationField.Table.Type == TableType.Company
                  && !contactLinkFields.Contains(field.DisplayName))
                  contactLinkFields.Add(field.DisplayName);
              }
            }
          }

          ArrayList.Adapter(contactLinkFields).Sort();
          CompanyLinkField.FieldItems = contactLinkFields;
        }

        // Load Settings

        // Company
        for (var i = 1; i <= CompanyFieldCount; i++)
        {
          var exportField = CompanyMappings.Children[i - 1] as ExportFieldControl;
          // Fixed company slots are skipped; every other slot shows the field that ExtractField
          // finds in its stored expression.
          switch (i)
          {
            case CompanyNameField:
            case CompanyCreatedByField:
            case CompanyModifiedByField:
              break;
            default:
              if (exportField != null)
                exportField.SelectedField = ExtractField(
                  (string)_dispatcher.Client.Config.Read(
                    "ExportCompanyFields", string.Format("Field-{0}", i.ToString()), string.Empty),
                  clientCompanyFields.Fields);
              
              break;
          }
        }

        // The link field selection comes from the configuration's Person-to-Company link, not from
        // a saved export entry. When it does not resolve, the selection is empty.
        var companyLinkField = clientContactFields.Fields.Lookup(
          _dispatcher.Client.Config.GetLinkField(TableType.Person, TableType.Company));

        CompanyLinkField.SelectedField = companyLinkField != null ? companyLinkField.DisplayName : string.Empty;

        // Contact Person
        for (var i = 1; i <= PersonFieldCount; i++)
        {
          var exportField = PersonMappings.Children[i - 1] as ExportFieldControl;
          // Slot 13 is not in this skip list, so its hidden control still gets whatever
          // ExtractField resolves from its stored value.
          switch (i)
          {
            case PersonCompanyNameField:
            case PersonKeyField:
            case 15:
            case 16:
            case 17:
            case 18:
              break;
            default:
              if (exportField != null)
                exportField.SelectedField = ExtractField(
                  (string)_dispatcher.Client.Config.Read(
                    "ExportPersonFields", string.Format("Field-{0}", i.ToString()), string.Empty),
                  clientContactFields.Fields);
              
              break;
          }
        }
      }
      finally
      {
        Cursor = Cursors.Arrow;
      }
    }

    /// <summary>
    /// A failure while fetching localized text is only logged at debug level, so loading goes on
    /// without those labels.
    /// </summary>
    void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        ApplyText = LanguageBundle.GetString("ExportConfigureControl.Apply");
        CancelText = LanguageBundle.GetString("ExportConfigureControl.Cancel");
        CompanyHeaderText = LanguageBundle.GetString("ExportConfigureControl.CompanyHeader");
        PersonHeaderText = LanguageBundle.GetString("ExportConfigureControl.PersonHeader");
        CompanyLinkField.HeaderText = LanguageBundle.GetString("ExportConfigureControl.CompanyLinkHeader");
        HeaderText = LanguageBundle.GetString("ExportConfigureControl.Header");
      }
      catch (Exception ex)
      {
        _log.Debug(ex.Message);
      }
    }
    #endregion
  }
}
