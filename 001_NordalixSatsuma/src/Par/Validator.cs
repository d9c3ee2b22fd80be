using System;
using System.Collections.Generic;
using System.IO;

using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par
{
  /// <summary>
  /// This class validates the configurations of the client, the database and the dispatcher.
  /// </summary>
  public abstract class Validator : Client.Validator
  {
    private IClient _client;
    private ParClientType _clientType;
    private ParConfig _config;
    private IDatabase _database;
    private IClientDispatcher _dispatcher;

    /// <summary>
    /// Gets the client.
    /// </summary>
    /// <value>The client.</value>
    protected IClient Client
    {
      get
      {
        return _client;
      }
    }

    /// <summary>
    /// Gets the type of client that is being projected.
    /// </summary>
    /// <value>The type of client.</value>
    protected ParClientType ClientType
    {
      get
      {
        return _clientType;
      }
    }

    /// <summary>
    /// Gets the configuration.
    /// </summary>
    /// <value>The configuration.</value>
    protected ParConfig Config
    {
      get
      {
        return _config;
      }
    }

    /// <summary>
    /// Gets the database.
    /// </summary>
    /// <value>The database.</value>
    protected IDatabase Database
    {
      get
      {
        return _database;
      }
    }

    /// <summary>
    /// Gets the dispatcher.
    /// </summary>
    /// <value>The dispatcher.</value>
    protected IClientDispatcher Dispatcher
    {
      get
      {
        return _dispatcher;
      }
    }

    /// <summary>
    /// Gets the structure of the database.
    /// </summary>
    /// <value>The structure.</value>
    protected DatabaseStructure Structure
    {
      get
      {
        return _database.DataStructure;
      }
    }

    /// <summary>
    /// Validates the client configuration
    /// </summary>
    protected abstract void ValidateConfig();

    /// <summary>
    /// Validates the database.
    /// </summary>
    protected abstract void ValidateDatabase();

    /// <summary>
    /// Validates the field.
    /// </summary>
    /// <param name="table">The table to validate.</param>
    /// <param name="fieldType">The expected field type.</param>
    /// <param name="name">The name of the field to validate.</param>
    /// <param name="required">Fail validation if not valid.</param>
    /// <returns>Returns the field to validate.</returns>
    protected IField ValidateField(ITable table, string name, FieldType fieldType, bool required)
    {
      IField field = null;

      if ((table != null) && (!string.IsNullOrEmpty(name)))
      {
        try
        {
          field = this.ValidateField(table, name, required);
          if (field != null)
          {
            if (field.Type != fieldType)
            {
              this.SetValidationMessage(LanguageBundle.GetString("Validation.FieldType", table.DisplayName, field.DisplayName, fieldType.ToString()), true);
            }
          }
        }
        catch (Exception exception)
        {
          this.SetValidationMessage(exception);
        }
      }

      return field;
    }

    /// <summary>
    /// Validates the field.
    /// </summary>
    /// <param name="table">The table to validate.</param>
    /// <param name="length">The expected length.</param>
    /// <param name="name">The name of the field to validate.</param>
    /// <param name="required">Fail validation if not valid.</param>
    /// <returns>Returns the field to validate.</returns>
    protected IField ValidateField(ITable table, string name, int length, bool required)
    {
      IField field = null;

      if ((table != null) && (!string.IsNullOrEmpty(name)))
      {
        try
        {
          field = this.ValidateField(table, name, FieldType.Text, required);
          if (field != null)
          {
            if (field.Length < length)
            {
              this.SetValidationMessage(LanguageBundle.GetString("Validation.FieldLength", table.DisplayName, field.DisplayName, length.ToString(), field.Length.ToString()), true);
            }
          }
        }
        catch (Exception exception)
        {
          this.SetValidationMessage(exception);
        }
      }

      return field;
    }

    /// <summary>
    /// Validates the field.
    /// </summary>
    /// <param name="table">The table to validate.</param>
    /// <param name="name">The name of the field to validate.</param>
    /// <param name="required">Fail validation if not valid.</param>
    /// <returns>Returns the field to validate.</returns>
    protected IField ValidateField(ITable table, string name, bool required)
    {
      IField field = null;

      if ((table != null) && (!string.IsNullOrEmpty(name)))
      {
        try
        {
          field = table.Fields.Lookup(name);
          if (field != null)
          {
            // Check write access to the field
            if ((field.Access & Access.Write) != (Access.Write))
            {
              this.SetValidationMessage(LanguageBundle.GetString("Validation.FieldWrite", table.DisplayName, field.DisplayName), required);
            }
          }

          if (field == null)
          {
            this.SetValidationMessage(LanguageBundle.GetString("Validation.FieldExist", table.DisplayName, name), required);
          }
        }
        catch (Exception exception)
        {
          this.SetValidationMessage(exception);
        }
      }

      return field;
    }

    /// <summary>
    /// Validates the folder.
    /// </summary>
    /// <param name="displayName">The name of the setting.</param>
    /// <param name="required">Fail validation if not valid.</param>
    /// <param name="value">The value of the setting.</param>
    protected void ValidateFolder(string displayName, string value, bool required)
    {
      if (!string.IsNullOrEmpty(value))
      {
        if (!Directory.Exists(value))
        {
          this.SetValidationMessage(LanguageBundle.GetString("Validation.Folder", displayName, value), required);
        }
      }
      else
      {
        this.SetValidationMessage(LanguageBundle.GetString("Validation.Setting", displayName), required);
      }
    }

    /// <summary>
    /// Validates the relation field.
    /// </summary>
    /// <param name="table">The table to validate.</param>
    /// <param name="single">Indicates if it should be a link field.</param>
    /// <param name="name">The name of the field to validate.</param>
    /// <param name="required">Fail validation if not valid.</param>
    /// <param name="relatedType">The expected type of the related table.</param>
    /// <param name="relatedSingle">Indicates if the related field should be a link field.</param>
    /// <returns>Returns the field to validate.</returns>
    protected IField ValidateRelationField(ITable table, string name, bool single, TableType relatedType, bool relatedSingle, bool required)
    {
      IField field = null;

      if ((table != null) && (!string.IsNullOrEmpty(name)))
      {
        try
        {
          field = this.ValidateField(table, name, required);
          if (field != null)
          {
            if (single)
            {
              if (field.Type != FieldType.Link)
              {
                this.SetValidationMessage(LanguageBundle.GetString("Validation.RelationFieldLink", table.DisplayName, field.DisplayName), required);
              }
            }
            else
            {
              if (field.Type != FieldType.MultiLink)
              {
                this.SetValidationMessage(LanguageBundle.GetString("Validation.RelationFieldMultiLink", table.DisplayName, field.DisplayName), required);
              }
            }

            if ((field.RelationField != null) && (field.RelationField.Table.Type != relatedType))
            {
              this.SetValidationMessage(LanguageBundle.GetString("Validation.RelationFieldRelatedTable", table.DisplayName, field.DisplayName, relatedType.ToString()), required);
            }
          }
        }
        catch (Exception exception)
        {
          this.SetValidationMessage(exception);
        }
      }

      return field;
    }

    /// <summary>
    /// Validates the setting.
    /// </summary>
    /// <param name="displayName">The name of the setting.</param>
    /// <param name="required">Fail validation if not valid.</param>
    /// <param name="value">The value of the setting.</param>
    protected void ValidateSetting(string displayName, string value, bool required)
    {
      if (String.IsNullOrEmpty(value))
      {
        this.SetValidationMessage(LanguageBundle.GetString("Validation.Setting", displayName), required);
      }
    }

    /// <summary>
    /// Validates the table.
    /// </summary>
    /// <param name="type">The table type to validate.</param>
    /// <param name="required">Fail validation if not valid.</param>
    /// <returns>Returns the table to validate.</returns>
    protected ITable ValidateTable(TableType type, bool required)
    {
      ITable table = null;

      try
      {
        table = this.Structure.Tables.Lookup(type);
        if (table != null)
        {
          // Check access to the table
          if ((table.Access & Access.Write) != (Access.Write))
          {
            this.SetValidationMessage(LanguageBundle.GetString("Validation.TableWrite", table.DisplayName), required);
          }
          else
          {
            if ((table.Access & Access.Add) != (Access.Add))
            {
              this.SetValidationMessage(LanguageBundle.GetString("Validation.TableAdd", table.DisplayName), required);
            }
          }
        }
        else
        {
          this.SetValidationMessage(LanguageBundle.GetString("Validation.TableExist", type.ToString()), required);
        }
      }
      catch (Exception exception)
      {
        this.SetValidationMessage(exception);
      }

      return table;
    }

    /// <summary>
    /// Validates the specified database.
    /// </summary>
    /// <param name="database">The database.</param>
    public void Validate(IDatabase database)
    {
      _items = new List<ValidationItem>();

      if (database == null)
      {
        throw new Exception("The parameter [database] cannot be null.");
      }

      if (database.Client == null)
      {
        throw new Exception("The database must provide a valida IParClient object.");
      }

      if (database.Client.Config == null)
      {
        throw new Exception("The database must provide a valid ParConfig object.");
      }

      _database = database;
      _client = _database.Client;
      _config = _client.Config as ParConfig;
      _dispatcher = _client.Dispatcher;
      if (_dispatcher is IImportDispatcher)
      {
        _clientType = ParClientType.Import;
      }
      else if (_dispatcher is IExportDispatcher)
      {
        _clientType = ParClientType.Export;
      }
      else if (_dispatcher is IOneByOneDispatcher)
      {
        _clientType = ParClientType.OneByOne;
      }
      else if (_dispatcher is IUnsubscribeDispatcher)
      {
        _clientType = ParClientType.Unsubscribe;
      }

      LanguageBundle.Initialize(_client.Language);

      try
      {
        // Parid
        {
          if (String.IsNullOrEmpty(this.Config.GetParField(TableType.Company)))
          {
            this.SetValidationMessage(LanguageBundle.GetString("Validation.CompanyParidField"), true);
          }

          if (this.Config.GetInputFields(TableType.Company).Count > 0)
          {
            bool valid = false;
            foreach (ConfigField configField in this.Config.GetInputFields(TableType.Company))
            {
              if (((ParField)configField).MappedFields.Count > 0)
              {
                valid = true;
                break;
              }
            }

            if (!valid)
            {
              this.SetValidationMessage(LanguageBundle.GetString("Validation.CompanyParMappings"), true);
            }
          }
          else
          {
            this.SetValidationMessage(LanguageBundle.GetString("Validation.CompanyMappings"), true);
          }
        }

        // Parperson
        {
          if (String.IsNullOrEmpty(_config.GetParField(TableType.Person)))
          {
            this.SetValidationMessage(LanguageBundle.GetString("Validation.PersonParidField"), true);
          }

          if (this.Config.GetInputFields(TableType.Person).Count > 0)
          {
            bool valid = false;
            foreach (ConfigField configField in this.Config.GetInputFields(TableType.Person))
            {
              if (((ParField)configField).MappedFields.Count > 0)
              {
                valid = true;
                break;
              }
            }

            if (!valid)
            {
              this.SetValidationMessage(LanguageBundle.GetString("Validation.PersonParMappings"), true);
            }
          }
          else
          {
            this.SetValidationMessage(LanguageBundle.GetString("Validation.PersonMappings"), true);
          }
        }

        // Company link in personfile
        if (this.Client.ClientApplicationType != ClientApplicationType.Easy)
        {
          if (String.IsNullOrEmpty(this.Config.GetLinkField(TableType.Person, TableType.Company)))
          {
            this.SetValidationMessage(LanguageBundle.GetString("Validation.PersonCompanyLink"), true);
          }
        }

        if (_clientType == ParClientType.OneByOne)
        {
          this.ValidateSetting(LanguageBundle.GetString("OneByOneControl.UsernameText"), _config.OneByOneUsername, true);
          this.ValidateSetting(LanguageBundle.GetString("OneByOneControl.PasswordText"), _config.OneByOnePassword, true);
        }
        else if (_clientType == ParClientType.Import)
        {
          this.ValidateFolder(LanguageBundle.GetString("ImportOptionsControl.ImportFolderText"), _config.ImportFolder, true);
        }

        // Validate the configurations
        this.ValidateConfig();
      }
      catch (Exception exception)
      {
        this.SetValidationMessage(exception);
      }

      try
      {
        if (this.Database.IsOpen)
        {
          ITable companies = null;
          ITable persons = null;

          // Check the companies field setup
          companies = this.ValidateTable(TableType.Company, true);
          if (companies != null)
          {
            this.ValidateField(companies, this.Config.GetParField(TableType.Company), 13, true);
            foreach (ParField field in this.Config.GetInputFields(companies.Type))
            {
              this.ValidateField(companies, field.OriginalName, true);
            }
          }

          if ((_clientType != ParClientType.OneByOne) || (this.Config.OneByOneAllowSearchPerson))
          {
            // Check the persons field setup
            persons = this.ValidateTable(TableType.Person, true);
            if (persons != null)
            {
              this.ValidateField(persons, this.Config.GetParField(TableType.Person), 13, true);
              if (this.Client.ClientApplicationType != ClientApplicationType.Easy)
              {
                // Validate the relation field to the company
                this.ValidateRelationField(persons, this.Config.GetLinkField(persons.Type, TableType.Company), true, TableType.Company, false, true);
              }

              foreach (ParField field in this.Config.GetInputFields(persons.Type))
              {
                this.ValidateField(persons, field.OriginalName, true);
              }
            }
          }

          if (ClientType == ParClientType.OneByOne)
          {
            // OneByOne search fields
            foreach (ConfigField field in this.Config.SearchFields)
            {
              if ((!string.IsNullOrEmpty(field.OriginalName)) && (field.MappedFields.Count > 0))
              {
                TableType type = TableType.None;
                // Figure out the correct table from the search field name
                if (string.Compare(field.OriginalName, "worksitename", true) == 0)
                {
                  type = TableType.Company;
                }
                else if (string.Compare(field.OriginalName, "phone", true) == 0)
                {
                  type = TableType.Company;
                }
                else if (string.Compare(field.OriginalName, "companynumber", true) == 0)
                {
                  type = TableType.Company;
                }
                else if (string.Compare(field.OriginalName, "worksitegeneraladdress", true) == 0)
                {
                  type = TableType.Company;
                }
                else if (string.Compare(field.OriginalName, "worksitepostalzipcode", true) == 0)
                {
                  type = TableType.Company;
                }
                else if (string.Compare(field.OriginalName, "worksitegeneralcity", true) == 0)
                {
                  type = TableType.Company;
                }
                else if (string.Compare(field.OriginalName, "contactfirstname", true) == 0)
                {
                  type = TableType.Person;
                }
                else if (string.Compare(field.OriginalName, "contactlastname", true) == 0)
                {
                  type = TableType.Person;
                }
                else if (string.Compare(field.OriginalName, "email", true) == 0)
                {
                  type = TableType.Person;
                }

                if (((type == TableType.Company) && (companies != null)) || ((type == TableType.Person) && (persons != null)))
                {
                  foreach (string fieldName in field.MappedFields)
                  {
                    if (type == TableType.Company)
                    {
                      this.ValidateField(companies, fieldName, false);
                    }
                    else
                    {
                      this.ValidateField(persons, fieldName, false);
                    }
                  }
                }
              }
            }
          }

          ValidateDatabase();
        }
        else
        {
          this.SetValidationMessage(LanguageBundle.GetString("Validation.DatabaseOpen"), true);
        }
      }
      catch (Exception exception)
      {
        this.SetValidationMessage(exception);
      }
    }
  }
}
