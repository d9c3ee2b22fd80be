/*
 * Shows the records that an unsubscribe request will affect and lets the user unregister them. The
 * constructor opens a batch on the dispatcher, and after the window first renders a one-shot timer
 * runs the lookup. The lookup parses the dispatcher's unsubscription XML, queries related ids for
 * each record, loads the matching companies and persons, lists them, and picks a count-based
 * message. Unregister sends each affected record's unsubscribe request, passes both lists to the
 * dispatcher and calls EndBatch only when at least one record was handled. Window size and
 * position are restored on open and saved on closing, and failures in either are ignored.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using log4net;

using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Par.Core.OneByOne;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par
{
  /// <summary>
  /// Interaction logic for UnsubscriberDialog.xaml
  /// </summary>
  public partial class UnsubscriberDialog : Window
  {
    /// <summary>
    /// Logger named after the declaring type, used by the error paths in Unregister_Click and
    /// Window_Loaded.
    /// </summary>
    private static readonly log4net.ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>Backing store for cancellation text to display in the dialog.</summary>
    protected static readonly DependencyProperty CancelTitleProperty = DependencyProperty.Register("CancelTitle", typeof(string), typeof(UnsubscriberDialog));

    /// <summary>Backing store for information title displayed in the dialog.</summary>
    protected static readonly DependencyProperty InformationTitleProperty = DependencyProperty.Register("InformationTitle", typeof(string), typeof(UnsubscriberDialog));

    /// <summary>Backing store for unregister text to display in the dialog.</summary>
    protected static readonly DependencyProperty UnregisterTitleProperty = DependencyProperty.Register("UnregisterTitle", typeof(string), typeof(UnsubscriberDialog));

    /// <summary>
    /// Assigned only in Timer_Tick when client records exist. Unregister_Click reads its Count,
    /// which works because the Unregister button is enabled only after Timer_Tick has filled the
    /// list.
    /// </summary>
    private XmlRecords<CrmXmlRecord> _affectedCompanies;

    /// <summary>
    /// Filled the same way as _affectedCompanies from the person lookup. Entries are matched to
    /// companies through their sys__companyid value.
    /// </summary>
    private XmlRecords<CrmXmlRecord> _affectedPersons;

    /// <summary>
    /// Records parsed from the dispatcher's unsubscription XML. Every entry gets the table type
    /// chosen from the first element, so a mixed list is read as one type.
    /// </summary>
    private XmlRecords<CrmXmlRecord> _clientRecords;

    /// <summary>
    /// The "as" cast leaves this null when the client's config is not a ParConfig.
    /// </summary>
    private ParConfig _config;

    /// <summary>
    /// Supplies the input XML, the record lookups and the batch that Unregister_Click commits.
    /// </summary>
    private IUnsubscribeDispatcher _dispatcher;

    /// <summary>
    /// Created in Window_ContentRendered and stopped on its first tick, so the lookup runs once per
    /// dialog.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer _timer;

    /// <summary>Initializes a new instance of the class.</summary>
    /// <param name="dispatcher">The dispatcher.</param>
    public UnsubscriberDialog(IUnsubscribeDispatcher dispatcher)
    {
      // Checked before InitializeComponent, because every later step dereferences the dispatcher.
      if (dispatcher == null)
      {
        throw new Exception("The parameter [dispatcher] cannot be null.");
      }

      this.InitializeComponent();
      // Pointing the DataContext at the window lets the XAML bind to the title dependency
      // properties declared above.
      this.DataContext = this;
      _dispatcher = dispatcher;
      // The config read here is passed to every ClientXmlRecord and OneByOneRequest this dialog
      // creates.
      _config = _dispatcher.Client.Config as ParConfig;

      // Ensure that the POST is only fired when we commit
      _dispatcher.BeginBatch();
      // A failure to restore the saved placement is swallowed, so the dialog still opens at its
      // default size.
      try
      {
        DialogUtility dialogUtility = new DialogUtility(this);
        dialogUtility.LoadSizeAndPosition();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Wraps CancelTitleProperty; Window_Loaded fills it from the language bundle.
    /// </summary>
    protected string CanceTitle
    {
      get
      {
        return (string)this.GetValue(CancelTitleProperty);
      }

      set
      {
        this.SetValue(CancelTitleProperty, value);
      }
    }

    /// <summary>
    /// Starts as the "prepare" text from Window_Loaded and is replaced by the result message in
    /// Timer_Tick.
    /// </summary>
    protected string InformationTitle
    {
      get
      {
        return (string)this.GetValue(InformationTitleProperty);
      }

      set
      {
        this.SetValue(InformationTitleProperty, value);
      }
    }

    protected string UnregisterTitle
    {
      get
      {
        return (string)this.GetValue(UnregisterTitleProperty);
      }

      set
      {
        this.SetValue(UnregisterTitleProperty, value);
      }
    }

    /// <summary>
    /// Closes with DialogResult false without calling EndBatch, so the batch opened in the
    /// constructor is not committed on this path.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
      try
      {
        string information = string.Empty;

        // Stopped first so the 250 ms interval cannot fire the lookup again while this slow
        // handler runs.
        _timer.Stop();
        _timer.IsEnabled = false;

        System.Xml.XmlDocument document = new System.Xml.XmlDocument();
        // Malformed XML throws here and ends in the message box in the catch below.
        document.LoadXml(_dispatcher.UnsubscriptionRecords);
        // Selects every child element of any records element, whatever its name.
        System.Xml.XmlNodeList unsubscriptionRecords = document.SelectNodes("//records/*");
        if (unsubscriptionRecords.Count > 0)
        {
          // Get the records and create a client records instance
          TableType tableType = TableType.None;
          // Case-insensitive match on the element name, so <Company> or <company> gives Company
          // and any other name gives Person.
          if (string.Compare(unsubscriptionRecords[0].Name, TableType.Company.ToString(), true) == 0)
          {
            tableType = TableType.Company;
          }
          else
          {
            tableType = TableType.Person;
          }

          _clientRecords = new XmlRecords<CrmXmlRecord>(tableType);
          foreach (System.Xml.XmlNode record in unsubscriptionRecords)
          {
            _clientRecords.Add(new ClientXmlRecord(tableType, record, _config));
          }
        }

        // Get the affected records
        if (_clientRecords != null && _clientRecords.Count > 0)
        {
          // Query for the affected records and create a map of unique records
          System.Xml.XmlDocument affectedRecordsDocument = new System.Xml.XmlDocument();
          // Builds one condition element per distinct id. For example, returned ids A, B and A
          // give two conditions, A and B, which then drive both the company and the person
          // lookups.
          affectedRecordsDocument.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><conditions/>");

          OneByOneRequest request = new OneByOneRequest(_config, _dispatcher.Client);

          // StringCollection.Contains is a case-sensitive linear scan that drops repeated ids
          // across all records.
          StringCollection uniqueRecordMap = new StringCollection();
          foreach (ClientXmlRecord record in _clientRecords)
          {
            // Records without a BipId are skipped and contribute no conditions.
            if (!string.IsNullOrEmpty(record.BipId))
            {
              foreach (string parId in request.QueryUnsubscribe(record.BipId))
              {
                if ((!string.IsNullOrEmpty(parId)) && (!uniqueRecordMap.Contains(parId)))
                {
                  uniqueRecordMap.Add(parId);

                  System.Xml.XmlElement condition = affectedRecordsDocument.CreateElement("condition");
                  condition.SetAttribute("sys__parid", parId);
                  affectedRecordsDocument.DocumentElement.AppendChild(condition);
                }
              }
            }
          }

          // Query for the inverse affected records
          _affectedCompanies = new XmlRecords<CrmXmlRecord>(TableType.Company);
          if (_affectedCompanies != null)
          {
            System.Xml.XmlDocument records = new System.Xml.XmlDocument();
            // The same conditions XML is sent for companies here and for persons below.
            records.LoadXml(_dispatcher.GetRecords(TableType.Company, affectedRecordsDocument.OuterXml));

            foreach (System.Xml.XmlNode record in records.SelectNodes("//company"))
            {
              _affectedCompanies.Add(new ClientXmlRecord(TableType.Company, record, _config));
            }
          }

          _affectedPersons = new XmlRecords<CrmXmlRecord>(TableType.Person);
          if (_affectedPersons != null)
          {
            System.Xml.XmlDocument records = new System.Xml.XmlDocument();
            records.LoadXml(_dispatcher.GetRecords(TableType.Person, affectedRecordsDocument.OuterXml));

            foreach (System.Xml.XmlNode record in records.SelectNodes("//person"))
            {
              _affectedPersons.Add(new ClientXmlRecord(TableType.Person, record, _config));
            }
          }

          // Create the items that will be presented in the list
          {
            StringCollection unique = new StringCollection();
            if (_affectedCompanies.Count > 0)
            {
              foreach (ClientXmlRecord company in _affectedCompanies)
              {
                // Add the company to the list
                this.RecordsList.Items.Add(new ClientItem(_dispatcher, company));

                // Each company is listed directly followed by its persons, matched
                // case-insensitively on sys__companyid against company.Id. Those person ids are
                // remembered in unique.
                foreach (ClientXmlRecord person in _affectedPersons)
                {
                  // Check if person belongs to the company
                  if (string.Compare(company.Id, person.GetValue("sys__companyid", String.Empty), true) == 0)
                  {
                    unique.Add(person.Id);
                    this.RecordsList.Items.Add(new ClientItem(_dispatcher, person));
                  }
                }
              }
            }

            // Persons not already placed under a company are appended at the end. For example, C1
            // with P1 linked to it and an unlinked P2 gives the order C1, P1, P2.
            if (_affectedPersons.Count > 0)
            {
              foreach (ClientXmlRecord person in _affectedPersons)
              {
                if (!unique.Contains(person.Id))
                {
                  this.RecordsList.Items.Add(new ClientItem(_dispatcher, person));
                }
              }
            }

            // Unregister becomes usable only when at least one record is listed.
            this.UnregisterButton.IsEnabled = this.RecordsList.Items.Count > 0;

            // "#,0" groups thousands by the current culture, so 1234 becomes "1,234" under en-US.
            string companiesCount = string.Format("{0:#,0}", _affectedCompanies.Count);
            string personsCount = string.Format("{0:#,0}", _affectedPersons.Count);

            if (this.RecordsList.Items.Count > 0)
            {
              // The key encodes singular or plural per table. For example, 3 companies and 1
              // person select UnregisterCSP with "3".
              if ((_affectedCompanies.Count > 0) && (_affectedPersons.Count > 0))
              {
                if ((_affectedCompanies.Count > 1) && (_affectedPersons.Count > 1))
                {
                  // Use plural for both companies and persons
                  information = LanguageBundle.GetString("UnsubscriberDialog.UnregisterCP", companiesCount, personsCount);
                }
                else if (_affectedCompanies.Count > 1)
                {
                  // Use plural for companies and singular for persons
                  information = LanguageBundle.GetString("UnsubscriberDialog.UnregisterCSP", companiesCount);
                }
                else if (_affectedPersons.Count > 1)
                {
                  // Use singular for companies and plural for persons
                  information = LanguageBundle.GetString("UnsubscriberDialog.UnregisterSCP", personsCount);
                }
                else
                {
                  // Use singular for both companies and persons
                  information = LanguageBundle.GetString("UnsubscriberDialog.UnregisterSCSP");
                }
              }
              else
              {
                if (_affectedCompanies.Count > 0)
                {
                  if (_affectedCompanies.Count > 1)
                  {
                    // Use plural for companies
                    information = LanguageBundle.GetString("UnsubscriberDialog.UnregisterC", companiesCount);
                  }
                  else
                  {
                    // Use singular for companies
                    information = LanguageBundle.GetString("UnsubscriberDialog.UnregisterSC");
                  }
                }
                else if (_affectedPersons.Count > 0)
                {
                  if (_affectedPersons.Count > 1)
                  {
                    // Use plural for persons
                    information = LanguageBundle.GetString("UnsubscriberDialog.UnregisterP", personsCount);
                  }
                  else
                  {
                    // Use singular for persons
                    information = LanguageBundle.GetString("UnsubscriberDialog.UnregisterSP");
                  }
                }
              }
            }
            else
            {
              // Ids were queried but no matching company or person rows came back.
              if (_clientRecords.Count > 1)
              {
                // Use plural for contact records 
                information = LanguageBundle.GetString("UnsubscriberDialog.MonitorMissingP");
              }
              else
              {
                // Use singular for contact records 
                information = LanguageBundle.GetString("UnsubscriberDialog.MonitorMissingS");
              }
            }
          }
        }
        else
        {
          if ((unsubscriptionRecords != null) && (unsubscriptionRecords.Count > 1))
          {
            // Plural error
            information = LanguageBundle.GetString("UnsubscriberDialog.ParidMissingP");
          }
          else
          {
            // Singular error
            information = LanguageBundle.GetString("UnsubscriberDialog.ParidMissingS");
          }
        }

        // Reached only without an exception; otherwise the prepare text stays and the error is
        // shown instead.
        this.InformationTitle = information;
      }
      catch (Exception exception)
      {
        MessageBox.Show(exception.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
      finally
      {
        // When the client reports that it did not set the cursor, the dialog's own cursor is reset
        // to the arrow.
        if (!_dispatcher.Client.SetCursor(Cursors.Arrow))
        {
          this.Cursor = Cursors.Arrow;
        }
      }
    }

    private void Unregister_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The wait cursor is set before the blocking requests start.
        this.Cursor = Cursors.Wait;
        Threading.WaitForPriority(System.Windows.Threading.DispatcherPriority.Background);

        OneByOneRequest request = new OneByOneRequest(_config, _dispatcher.Client);

        // Unsubscribe for both persons
        int affectedCount = 0;
        // Persons are processed before companies. Each record gets its own OneByOne unsubscribe
        // request, and then the whole list goes to the dispatcher.
        if (_affectedPersons.Count > 0)
        {
          foreach (ClientXmlRecord person in _affectedPersons)
          {
            request.Unsubscribe(person.BipId);
            affectedCount++;
          }

          _dispatcher.Unsubscribe(_affectedPersons);
        }

        if (_affectedCompanies.Count > 0)
        {
          foreach (ClientXmlRecord company in _affectedCompanies)
          {
            request.Unsubscribe(company.BipId);
            affectedCount++;
          }

          _dispatcher.Unsubscribe(_affectedCompanies);
        }

        // This component must remove the POST
        // since it cannot be done from the deletion module
        if (affectedCount > 0)
        {
          // Commit the POST
          _dispatcher.EndBatch();
        }

        // Setting DialogResult on a window shown with ShowDialog also closes it. This is reached
        // only if every request succeeded.
        this.DialogResult = true;
      }
      catch (Exception exception)
      {
        // On failure DialogResult stays unset, so the dialog remains open, and EndBatch is skipped
        // if the exception came before it.
        _log.Error("" + "UnsubscriberDialog.ButtonCancel_Click", exception);
        this.Cursor = Cursors.Arrow;
        MessageBox.Show(exception.Message, LanguageBundle.GetString("Application.OneByOne"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
      finally
      {
        this.Cursor = Cursors.Arrow;
      }
    }

    /// <summary>
    /// Placement is saved on every close path, and errors are ignored so closing is never blocked.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      try
      {
        DialogUtility utility = new DialogUtility(this);
        utility.SaveSizeAndPosition();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Waiting for the first render lets the dialog appear with its prepare text before the lookup
    /// blocks the UI thread. DispatcherTimer ticks run on that thread.
    /// </summary>
    private void Window_ContentRendered(object sender, EventArgs e)
    {
      // Set the timer that triggers the search
      _timer = new System.Windows.Threading.DispatcherTimer();
      _timer.Tick += new EventHandler(this.Timer_Tick);
      // 250 milliseconds.
      _timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
      _timer.Start();
    }

    /// <summary>
    /// Theme and text loading are caught separately, so a missing theme still leaves the localized
    /// text in place.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Load the default theme
      try
      {
        this.Resources.MergedDictionaries.Add(Utility.Core.Themes.GetThemeDictionary());
      }
      catch (Exception exception)
      {
        _log.Error("" + "UnsubscriberDialog.Window_Loaded", exception);
      }

      // Load the localizable text
      try
      {
        this.Title = LanguageBundle.GetString("UnsubscriberDialog.Title");
        this.InformationTitle = LanguageBundle.GetString("UnsubscriberDialog.PrepareUnregister");
        this.CanceTitle = LanguageBundle.GetString("UnsubscriberDialog.Cancel");
        this.UnregisterTitle = LanguageBundle.GetString("UnsubscriberDialog.Unregister");
        // Stays disabled until Timer_Tick has found records to list.
        this.UnregisterButton.IsEnabled = false;
      }
      catch (Exception exception)
      {
        _log.Error("" + "UnsubscriberDialog.Window_Loaded", exception);
      }
    }
  }
}
