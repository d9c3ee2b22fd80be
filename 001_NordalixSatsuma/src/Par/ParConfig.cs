namespace Nordalix.Satsuma.Par {
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using Nordalix.Satsuma.Client;
  using Nordalix.Satsuma.Data;
  using Nordalix.Satsuma.Utility;
  using Nordalix.Satsuma.Utility.Core;

  /// <summary>
  /// Represents the plugin's configuration settings.
  /// </summary>
  public class ParConfig : IniFile {

    #region Fields

    /// <summary>
    /// The one-by-one databases.
    /// </summary>
    private OneByOneDatabases _databases = null;

    /// <summary>
    /// The one-by-one search fields.
    /// </summary>
    private ConfigFields<ConfigField> _searchFields = null;

    /// <summary>The max numberof hits in a search.
    /// </summary>
    private int _maxNumberOfHits;

    /// <summary>The one-by-one setting for allowing duplicates.
    /// The setting is actuall a true/false statement,
    /// but if not initialized it has the value '-1'.
    /// </summary>
    private int _oneByOneAllowDuplicates = -1;

    /// <summary>The one-by-one setting for allowing multi-level selection.
    /// The setting is actuall a true/false statement,
    /// but if not initialized it has the value '-1'.
    /// </summary>
    private int _oneByOneAllowMultiSelect = -1;

    /// <summary>The one-by-one setting for allowing search targeted against
    /// record of type person.
    /// The setting is actually a true/false statement,
    /// but if not initialized it has the value '-1'.
    /// </summary>
    private int _oneByOneAllowSearchPerson = -1;

    /// <summary>
    /// The one-by-one password.
    /// </summary>
    private string _oneByOnePassword = string.Empty;

    /// <summary>
    /// The one-by-one proxy password.
    /// </summary>
    private string _oneByOneProxyPassword = string.Empty;

    /// <summary>The PAR-fields.
    /// </summary>
    private readonly Dictionary<TableType, string> _parFields = new Dictionary<TableType, string>();

    /// <summary>The PAR-input fields.
    /// </summary>
    private readonly Dictionary<TableType, ConfigFields<ConfigField>> _parInputFields = new Dictionary<TableType, ConfigFields<ConfigField>>();
    #endregion Fields

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="ParConfig"/> class.
    /// </summary>
    public ParConfig() {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParConfig"/> class.
    /// </summary>
    /// <param name="filename">The name of the file.</param>
    public ParConfig(string filename)
      : base(filename) {
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the priority of company relations.
    /// </summary>
    /// <value>The company relation priority.</value>
    public RelationPriority CompanyRelationPriority {
      get {
        return (RelationPriority)this.Read("Import", "CompanyRelationPriority", (int)RelationPriority.InlineRelation);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether or not the encryption should be disabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if [disable encryption]; otherwise, <c>false</c>.
    /// </value>
    public bool DisableEncryption {
      get {
        return Read("Application", "DisableEncryption", false);
      }
      set {
        Write("Application", "DisableEncryption", value);
      }
    }

    /// <summary>
    /// Gets or sets the import folder.
    /// </summary>
    /// <value>The import folder.</value>
    public string ImportFolder
    {
      get
      {
        return Read("Application", "ImportPath", "");
      }
      set
      {
        Write("Application", "ImportPath", value);
      }
    }

    /// <summary>
    /// Gets or sets the relative import history path.
    /// </summary>
    /// <value>The import history path.</value>
    public string ImportHistoryFolder {
      get {
        return Read("Application", "ImportHistoryPath", this.ImportFolder);
      }
      set {
        Write("Application", "ImportHistoryPath", value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the configuration updates should be allowed.
    /// </summary>
    /// <value>
    /// <c>true</c> if configuration updates are allowed; otherwise, <c>false</c>.
    /// </value>
    public bool OneByOneAllowConfiguration
    {
      get
      {
        return Read("OneByOne", "AllowConfiguration", Read("Application", "AllowConfiguration", true));
      }
      set
      {
        Write("OneByOne", "AllowConfiguration", value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether duplicate accounts are allowed.
    /// </summary>
    /// <value>
    /// <c>true</c> if duplicate accounts are allowed; otherwise, <c>false</c>.
    /// </value>
    public bool OneByOneAllowDuplicates
    {
      get
      {
        if (_oneByOneAllowDuplicates < 0)
        {
          _oneByOneAllowDuplicates = Read("OneByOne", "AllowDuplicates", Read("Application", "AllowDuplicates", true)) ? 1 : 0;
        }

        return _oneByOneAllowDuplicates > 0;
      }

      set
      {
        _oneByOneAllowDuplicates = value ? 1 : 0;
        Write("OneByOne", "AllowDuplicates", value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the export to one-by-one should be allowed.
    /// </summary>
    /// <value>
    /// <c>true</c> if the export is allowed; otherwise, <c>false</c>.
    /// </value>
    public bool OneByOneAllowExport {
      get {
        return this.Read("OneByOne", "AllowExport", false);
      }
      set {
        Write("OneByOne", "AllowExport", value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether multi-selection of records is allowed.
    /// </summary>
    /// <value>
    /// <c>true</c> if multi-selection of records is allowed; otherwise, <c>false</c>.
    /// </value>
    public bool OneByOneAllowMultiSelect
    {
      get
      {
        if (_oneByOneAllowMultiSelect < 0)
        {
          _oneByOneAllowMultiSelect = Read("OneByOne", "AllowMultiSelect", true) ? 1 : 0;
        }

        return _oneByOneAllowMultiSelect > 0;
      }

      set
      {
        _oneByOneAllowMultiSelect = value ? 1 : 0;
        Write("OneByOne", "AllowMultiSelect", value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether search targeted against record of type person
    /// should be allowed.
    /// </summary>
    /// <value>
    /// <c>true</c> if the search is allowed; otherwise, <c>false</c>.
    /// </value>
    public bool OneByOneAllowSearchPerson
    {
      get
      {
        if (_oneByOneAllowSearchPerson < 0)
        {
          _oneByOneAllowSearchPerson = Read("OneByOne", "AllowSearchPerson", true) ? 1 : 0;
        }

        return _oneByOneAllowSearchPerson > 0;
      }

      set
      {
        _oneByOneAllowSearchPerson = value ? 1 : 0;
        Write("OneByOne", "AllowSearchPerson", value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one company.
    /// </summary>
    /// <value>The one by one company.</value>
    public string OneByOneCompanyUrl
    {
      get
      {
        return Read("OneByOne", "CompanyUrl", "https://obo.par.se/itb/doc/WorksiteBlock.xml?");
      }
      set
      {
        Write("OneByOne", "CompanyUrl", value);
      }
    }

    /// <summary>
    /// Gets a value indicating whether PAR OneByOne functionality is allowed.
    /// </summary>
    /// <value><c>true</c> if one by one integration is allowed; otherwise, <c>false</c>.</value>
    public bool OneByOneIsAllowed
    {
      get
      {
        return Read("OneByOne", "AllowOneByOne", true);
      }
      set
      {
        Write("OneByOne", "AllowOneByOne", value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one company search.
    /// </summary>
    /// <value>The one by one company search.</value>
    public string OneByOneCompanySearchUrl
    {
      get
      {
        return Read("OneByOne", "CompanySearchUrl", "https://obo.par.se/itb/doc/S-W-4.xml?");
      }
      set
      {
        Write("OneByOne", "CompanySearchUrl", value);
      }
    }

    /// <summary>
    /// Gets the maximum number of hits in a search.
    /// </summary>
    /// <value>The maximum number of hits.</value>
    public int MaxNumberOfHits
    {
      get
      {
        if (_maxNumberOfHits == 0)
        {
          _maxNumberOfHits = Read("Application", "MaxNumberOfHits", 50);

          if (_maxNumberOfHits < 1)
          {
            // Set the maximum number of hits to it's default value.
            _maxNumberOfHits = 50;
          }
        }

        return _maxNumberOfHits;
      }
    }

    /// <summary>
    /// Gets the one by one databases.
    /// </summary>
    /// <value>The one by one databases.</value>
    public OneByOneDatabases OneByOneDatabases
    {
      get
      {
        if (_databases == null)
        {
          this.RefreshDatabases(true);
        }

        return _databases;
      }
      set
      {
        _databases = value;
        string systemDatabases = string.Empty;

        if (_databases != null)
        {
          foreach (var database in _databases)
          {
            systemDatabases += string.Format("{0};", database.Id);
          }
        }
      }
    }

    /// <summary>
    /// Gets the default one by one database.
    /// </summary>
    /// <value>The default one by one database.</value>
    public string OneByOneDefaultDatabase
    {
      get
      {
        string databaseId = Read("OneByOne", "DefaultParDatabase", string.Empty);

        if (string.IsNullOrEmpty(databaseId))
        {
          databaseId = ClientSettings.Settings.GetValue("DefaultDatabase", "1");
        }

        return databaseId;
      }
      set
      {
        if (string.IsNullOrEmpty(Read("OneByOne", "DefaultParDatabase", string.Empty)))
        {
          ClientSettings.Settings.SetValue("DefaultDatabase", value);
        }
      }
    }

    /// <summary>
    /// Gets or sets the action taken for new email-addresses found from subscriptions.
    /// </summary>
    /// <value>
    /// The action taken for new email-addresses found from subscriptions.
    /// </value>
    public OneByOneNewAction OneByOneNewAction
    {
      get
      {
        return (OneByOneNewAction)Read("OneByOne", "NewAction", Read("Application", "NewAction", (int)OneByOneNewAction.Create));
      }
      set
      {
        Write("OneByOne", "NewAction", (int)value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one password.
    /// </summary>
    /// <value>The one by one password.</value>
    public string OneByOnePassword
    {
      get
      {
        if (string.IsNullOrEmpty(_oneByOnePassword))
        {
          // Load the value from the ini-file.
          _oneByOnePassword = this.EncryptDecrypt(Read("OneByOne", "OneByOnePassword", string.Empty), false);
        }

        return _oneByOnePassword;
      }

      set
      {
        // Only save the value if it's different from the old value.
        if (string.IsNullOrEmpty(_oneByOnePassword) || string.Compare(_oneByOnePassword, value, false) != 0)
        {
          _oneByOnePassword = value;
          Write("OneByOne", "OneByOnePassword", this.EncryptDecrypt(value, true));
        }
      }
    }

    /// <summary>
    /// Gets or sets the one by one person.
    /// </summary>
    /// <value>The one by one person.</value>
    public string OneByOnePersonUrl
    {
      get
      {
        return Read("OneByOne", "PersonUrl", "https://obo.par.se/itb/doc/ContactBlock.xml?");
      }
      set
      {
        Write("OneByOne", "PersonUrl", value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one person search.
    /// </summary>
    /// <value>The one by one person search.</value>
    public string OneByOnePersonSearchUrl
    {
      get
      {
        return Read("OneByOne", "PersonSearchUrl", "https://obo.par.se/itb/doc/S-C-1.xml?");
      }
      set
      {
        Write("OneByOne", "PersonSearchUrl", value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one proxy address.
    /// </summary>
    /// <value>The one by one proxy address.</value>
    public string OneByOneProxyAddress
    {
      get
      {
        return Read("OneByOne", "ProxyAddress", "");
      }
      set
      {
        Write("OneByOne", "ProxyAddress", value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one proxy password.
    /// </summary>
    /// <value>The one by one proxy password.</value>
    public string OneByOneProxyPassword
    {
      get
      {
        if (string.IsNullOrEmpty(_oneByOneProxyPassword))
        {
          // Load the value from the ini-file.
          _oneByOneProxyPassword = this.EncryptDecrypt(Read("OneByOne", "ProxyPassword", string.Empty), false);
        }

        return _oneByOneProxyPassword;
      }

      set
      {
        // Only save the value if it's different from the old value.
        if (string.IsNullOrEmpty(_oneByOneProxyPassword) || string.Compare(_oneByOneProxyPassword, value, false) != 0)
        {
          _oneByOneProxyPassword = value;
          Write("OneByOne", "ProxyPassword", this.EncryptDecrypt(value, true));
        }
      }
    }

    /// <summary>
    /// Gets or sets the one by one proxy account's username.
    /// </summary>
    /// <value>The 'yy' in 'xx\yy' if proxy is activated.</value>
    public string OneByOneProxyUsername
    {
      get
      {
        return Read("OneByOne", "ProxyUsername", "");
      }
      set
      {
        Write("OneByOne", "ProxyUsername", value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one query unsubscribe URL.
    /// </summary>
    /// <value>The one by one query unsubscribe URL.</value>
    public string OneByOneQueryUnsubscribeUrl
    {
      get
      {
        return Read("OneByOne", "QueryUnsubscribeUrl", "https://obo.par.se/itb/doc/queryUnsubscribe.xml?");
      }
      set
      {
        Write("OneByOne", "QueryUnsubscribeUrl", value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one unsubscribe URL.
    /// </summary>
    /// <value>The one by one unsubscribe URL.</value>
    public string OneByOneUnsubscribeUrl
    {
      get
      {
        return Read("OneByOne", "UnsubscribeUrl", "https://obo.par.se/itb/doc/unsubscribe.xml?");
      }
      set
      {
        Write("OneByOne", "UnsubscribeUrl", value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one user configuration URL.
    /// </summary>
    /// <value>The one by one user configuration URL.</value>
    public string OneByOneUserConfigUrl
    {
      get
      {
        return Read("OneByOne", "UserConfigUrl", "https://obo.par.se/itb/doc/UserConfig.xml");
      }
      set
      {
        Write("OneByOne", "UserConfigUrl", value);
      }
    }

    /// <summary>
    /// Gets or sets the one by one username.
    /// </summary>
    /// <value>The one by one username.</value>
    public string OneByOneUsername
    {
      get
      {
        string userName = base.Read("OneByOne", "Username", string.Empty);

        if (string.IsNullOrEmpty(userName))
        {
          userName = this.Read("Application", "Username", string.Empty);
        }

        return userName;
      }

      set
      {
        Write("OneByOne", "Username", value);
      }
    }

    /// <summary>
    /// Gets or sets the fields to use in a search.
    /// </summary>
    /// <value>The search fields.</value>
    public ConfigFields<ConfigField> SearchFields
    {
      get
      {
        if (_searchFields == null)
        {
          _searchFields = new ConfigFields<ConfigField>();
          string[] expressions = ReadSection("OneByOneSearch");

          foreach (string expression in expressions)
          {
            string key = string.Empty;
            string name = string.Empty;
            string parField = string.Empty;
            
            if (ParseMappedField(expression, out key, out name, out parField))
            {
              ConfigField field = new ConfigField(TableType.Company);
              field.Key = key;
              field.Name = name;
              field.MappedExpression = parField;

              if (!_searchFields.Contains(field))
              {
                _searchFields.Add(field);
              }
            }
          }
        }

        return _searchFields;
      }
      set
      {
        // First delete the old field-settings.
        if (_searchFields != null)
        {
          foreach (ConfigField field in _searchFields)
          {
            if (!string.IsNullOrEmpty(field.Key))
            {
              Write("OneByOneSearch", field.Key, (string)null);
            }
          }
        }

        // Then write the new settings.
        if (value != null)
        {
          int fieldCount = 1;

          foreach (ConfigField field in value)
          {
            field.Key = string.Format("CompanySearch-{0}", fieldCount++);
            Write("OneByOneSearch", field.Key, string.Format("{0}#{1}", field.OriginalName, field.MappedExpression));
          }
        }

        // Reset the old settings.
        _searchFields = value;
      }
    }

    /// <summary>
    /// Gets or sets the smtp domain.
    /// </summary>
    /// <value>The smtp domain.</value>
    public string SmtpDomain {
      get {
        return Read("Import", "SmtpDomain", string.Empty);
      }
      set {
        Write("Import", "SmtpDomain", value);
      }
    }

    /// <summary>
    /// Gets or sets the smtp-from address.
    /// </summary>
    /// <value>The smtp-from address.</value>
    public string SmtpFrom {
      get {
        return Read("Import", "SmtpFrom", string.Empty);
      }
      set {
        Write("Import", "SmtpFrom", value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [smtp is enabled].
    /// </summary>
    /// <value><c>true</c> if [smtp is enabled]; otherwise, <c>false</c>.</value>
    public bool SmtpIsEnabled {
      get {
        return Read("Import", "SmtpIsEnabled", false);
      }
      set {
        Write("Import", "SmtpIsEnabled", value);
      }
    }

    /// <summary>
    /// Gets or sets the smtp password.
    /// </summary>
    /// <value>The smtp password.</value>
    public string SmtpPassword {
      get {
        return Read("Import", "SmtpPassword", string.Empty);
      }
      set {
        Write("Import", "SmtpPassword", value);
      }
    }

    /// <summary>
    /// Gets or sets the smtp port.
    /// </summary>
    /// <value>The smtp port.</value>
    public int SmtpPort {
      get {
        return Read("Import", "SmtpPort", 25);
      }
      set {
        Write("Import", "SmtpPort", value);
      }
    }

    /// <summary>
    /// Gets or sets the smtp server.
    /// </summary>
    /// <value>The smtp server.</value>
    public string SmtpServer {
      get {
        return Read("Import", "SmtpServer", string.Empty);
      }
      set {
        Write("Import", "SmtpServer", value);
      }
    }

    /// <summary>
    /// Gets or sets the smtp to.
    /// </summary>
    /// <value>The smtp to.</value>
    public string SmtpTo {
      get {
        return Read("Import", "SmtpTo", string.Empty);
      }
      set {
        Write("Import", "SmtpTo", value);
      }
    }

    /// <summary>
    /// Gets or sets the smtp username.
    /// </summary>
    /// <value>The smtp username.</value>
    public string SmtpUsername {
      get {
        return Read("Import", "SmtpUsername", string.Empty);
      }
      set {
        Write("Import", "SmtpUsername", value);
      }
    }

    /// <summary>
    /// Gets a value indicating whether service should use the history files or not.
    /// </summary>
    /// <value><c>true</c> if the service should use history files; otherwise, <c>false</c>.</value>
    public bool UseHistory {
      get {
        return Read("Import", "UseHistory", true);
      }
      set {
        Write("Import", "UseHistory", value);
      }
    }
    #endregion Properties

    #region Methods
    /// <summary>
    /// Decrypts the given string if encryption is enabled.
    /// </summary>
    /// <param name="value">The value to decrypt.</param>
    /// <param name="encrypt">set to <c>true</c> to encrypt, <c>false</c> to decrypt.</param>
    /// <returns>The encrypted or decrypted string or <c>string.empty</c>.</returns>
    protected string EncryptDecrypt(string value, bool encrypt) {
      string salt = "<encryption-salt>";
      string key = "<encryption-key>";

      if (!this.DisableEncryption) {
        if (encrypt) {
          value = Crypto.Encrypt(value, salt, key);
        }
        else {
          value = Crypto.Decrypt(value, salt, key);
        }
      }

      return value;
    }

    /// <summary>
    /// Gets the maps for input fields.
    /// </summary>
    /// <param name="type">The table type.</param>
    /// <returns>A <see cref="ConfigFields"/> containing the input fields,
    /// or <c>null</c> if something went wrong.</returns>
    public override ConfigFields<ConfigField> GetInputFields(TableType type) {
      // Check if the list of input fields already has been retrieved.
      if (_parInputFields.ContainsKey(type)) {
        return _parInputFields[type];
      }

      string[] expressions = ReadSection(GetSectionName(type));
      ConfigFields<ConfigField> fields = new ConfigFields<ConfigField>(type);

      foreach (string expression in expressions) {
        string key = string.Empty;
        string map = string.Empty;
        string parField = string.Empty;
        ParseMappedField(expression, out key, out map, out parField);

        ParField field = new ParField(type);
        field.Key = key;
        field.Name = map;
        field.MappedExpression = parField;

        if (!fields.Contains(field)) {
          fields.Add(field);
        }
      }

      _parInputFields.Add(type, fields);
      return fields;
    }

    /// <summary>
    /// Gets the link field.
    /// </summary>
    /// <param name="linkFromType">Type of the link from.</param>
    /// <param name="linkToType">Type of the link to.</param>
    /// <returns>The link field.</returns>
    public override string GetLinkField(TableType linkFromType, TableType linkToType) {
      if (TableType.Company == linkToType) {
        switch (linkFromType) {
          case TableType.Person:
            return Read("Person", "CompanyField", string.Empty);

          case TableType.ToDo:
          case TableType.Note:
          case TableType.Document:
          case TableType.History:
            return Read("History", "CompanyField", string.Empty);
        }
      }
      else if (TableType.Person == linkToType) {
        switch (linkFromType) {
          case TableType.ToDo:
          case TableType.Note:
          case TableType.Document:
          case TableType.History:
            return Read("History", "PersonField", string.Empty);
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Gets the maps for output fields.
    /// </summary>
    /// <param name="type">The table type.</param>
    /// <returns>Returns a <see cref="ConfigFields"/> containing the output fields,
    /// or <c>null</c> if something went wrong.</returns>
    public override ConfigFields<ConfigField> GetOutputFields(TableType type) {
      ConfigFields<ConfigField> fields = new ConfigFields<ConfigField>(type);
      string[] expressions = ReadSection(string.Format("Export{0}Fields", type.ToString()));

      foreach (string expression in expressions) {
        string key = string.Empty;
        string value = string.Empty;
        string parField = string.Empty;
        ParseMappedField(expression, out key, out value, out parField);

        ConfigField field = new ConfigField(type);
        field.Key = key.ToLower().Replace("field-", "");
        field.Name = LanguageBundle.GetString(string.Format("Export{0}.{1}", type.ToString(), field.Key));
        field.MappedExpression = parField;
        fields.Add(field);
      }

      return fields;
    }

    /// <summary>
    /// Gets the par field.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>The par field.</returns>
    public string GetParField(TableType type) {
      if (!_parFields.ContainsKey(type)) {
        if (TableType.Company == type) {
          _parFields.Add(type, Read("Company", "parid", string.Empty));
        }
        else if (TableType.Person == type) {
          _parFields.Add(type, Read("Person", "connectionid", string.Empty));
        }
        else {
          _parFields.Add(type, string.Empty);
        }
      }

      return _parFields[type];
    }

    /// <summary>
    /// Gets the name of the section.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>The name of the ini-file section.</returns>
    private string GetSectionName(TableType type) {
      switch (type) {
        case TableType.Company:
          return "ImportCompanyFields";

        case TableType.Person:
          return "ImportPersonFields";

          case TableType.ToDo:
          case TableType.Note:
          case TableType.Document:
          case TableType.History:
             return "ImportHistoryFields";
      }
      return string.Empty;
    }

    /// <summary>
    /// The ini-file has been refreshed. Place any code you need to make sure
    /// the data is refreshed here.
    /// </summary>
    protected override void IniFileRefreshed() {
      base.IniFileRefreshed();
      _maxNumberOfHits = 0;
      _databases = null;
      _oneByOneAllowDuplicates = -1;
      _oneByOneAllowMultiSelect = -1;
      _oneByOneAllowSearchPerson = -1;
      _oneByOnePassword = string.Empty;
      _oneByOneProxyPassword = string.Empty;
      _parFields.Clear();
      _parInputFields.Clear();
      _searchFields = null;
    }

    /// <summary>
    /// Parses a mapped field.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <param name="key">The key.</param>
    /// <param name="value1">The first field.</param>
    /// <param name="value2">The seconds field.</param>
    /// <returns><b>true</b> if the parsing of the field succeced otherwise <b>false</b>.</returns>
    protected bool ParseMappedField(string expression, out string key, out string value1, out string value2) {
      key = string.Empty;
      value1 = string.Empty;
      value2 = string.Empty;

      if (string.IsNullOrEmpty(expression)) {
        return false;
      }

      int index = expression.IndexOf('=');

      if (index < 0) {
        key = expression;
        return false;
      }

      key = expression.Substring(0, index);

      if (string.IsNullOrEmpty(key)) {
        return false;
      }

      expression = expression.Substring(index + 1);
      index = expression.IndexOf('#');

      if (index < 0) {
        return false;
      }

      value1 = expression.Substring(0, index);
      value2 = expression.Substring(index + 1);
      return !string.IsNullOrEmpty(value1) && !string.IsNullOrEmpty(value2);
    }

    /// <summary>
    /// Refreshes one-by-one databases.
    /// </summary>
    /// <param name="force">if set to <c>true</c> forces the loading.</param>
    internal void RefreshDatabases(bool force) {
      string databaseIds = string.Empty;

      try {
        _databases = new OneByOneDatabases();

        if (!force) {
          // Get the database's id's from ClientSetting's value "SystemDatabases".
          databaseIds = ClientSettings.Settings.GetValue("SystemDatabases", string.Empty);

          if (!string.IsNullOrEmpty(databaseIds)) {
            foreach (string id in databaseIds.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries)) {
              _databases.Add(new OneByOneDatabase(id, string.Empty));
            }
          }
        }

        if (_databases.Count == 0) {
          // Retrieve the database's id's from PAR (Get-UserConfig).
          OneByOneRequest request = new OneByOneRequest(this, null);
          XmlNodeList nodes = XmlUtility.SelectNodes(request.GetUserConfig(), "//database", false);

          if (nodes != null) {
            _databases = new OneByOneDatabases();

            foreach (XmlNode node in nodes) {
              string id = XmlUtility.GetAttribute(node, "systemId");
              string name = XmlUtility.GetAttribute(node, "description");

              if (!string.IsNullOrEmpty(id)) {
                _databases.Add(new OneByOneDatabase(id, name));
                databaseIds += string.Format("{0};", id);
              }
            }
          }
        }

        if (_databases.Count > 0) {
          _databases.Sort();
        }
      }
      catch (Exception ex) {
        Config._log.Error("Failed to retrieve account configuration from PAR.", ex);
      }
    }

    /// <summary>
    /// Sets the input fields.
    /// </summary>
    /// <param name="newFields">The map fields.</param>
    public void SetInputFields(ConfigFields<ConfigField> newFields) {
      string sectionName = GetSectionName(newFields.Type);
      ConfigFields<ConfigField> oldFields = GetInputFields(newFields.Type);

      if (oldFields != null) {
        // First delete the old field-settings.
        foreach (ConfigField field in oldFields) {
          Write(sectionName, field.Key, (string)null);
        }
      }

      if (newFields != null) {
        // Then write the new settings.
        int fieldCount = 1;

        foreach (ConfigField field in newFields) {
          field.Key = string.Format("Field-{0}", fieldCount++);
          Write(sectionName, field.Key, string.Format("{0}#{1}", field.OriginalName, field.MappedExpression));
        }

        // Reset the old settings.
        if (_parInputFields.ContainsKey(newFields.Type)) {
          _parInputFields[newFields.Type] = newFields;
        }
        else {
          _parInputFields.Add(newFields.Type, newFields);
        }
      }
    }

    /// <summary>
    /// Sets the link field.
    /// </summary>
    /// <param name="linkFromType">Type of the link from.</param>
    /// <param name="linkToType">Type of the link to.</param>
    /// <param name="field">The name of the par-field to use for linking.</param>
    public void SetLinkField(TableType linkFromType, TableType linkToType, string field) {
      if (TableType.Company == linkToType) {
        switch (linkFromType) {
          case TableType.Person:
            Write("Person", "CompanyField", field);
            break;

          case TableType.ToDo:
          case TableType.Note:
          case TableType.Document:
          case TableType.History:
            Write("History", "CompanyField", field);
            break;
        }
      }
      else if (TableType.Person == linkToType) {
        switch (linkFromType) {
          case TableType.ToDo:
          case TableType.Note:
          case TableType.Document:
          case TableType.History:
            Write("History", "PersonField", field);
            break;
        }
      }
   }

    /// <summary>
    /// Sets the par field.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <param name="field">The par field.</param>
    public void SetParField(TableType type, string field) {
      if (TableType.Company == type) {
        Write("Company", "parid", field);
      }
      else if (TableType.Person == type) {
        Write("Person", "connectionid", field);
      }

      if (_parFields.ContainsKey(type)) {
        _parFields[type] = field;
      }
      else {
        _parFields.Add(type, field);
      }
    }

    #endregion Methods
  }
}
