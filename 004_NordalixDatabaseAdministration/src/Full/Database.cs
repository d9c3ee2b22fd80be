#region Using
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Nordalix.Database.Administration.Core.Meta;
using System.Xml;
using Nordalix.Data.Components.Wrapper;
using Nordalix.Database.Administration.Core.Utils;
using System;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Exceptions;
using Nordalix.Database.Administration.Full.Interfaces;
using Nordalix.Database.Administration.Full.Meta;
using System.Reflection;
using log4net;
#endregion

namespace Nordalix.Database.Administration.Full
{
    #region Public API

    /// <summary>
    ///   A lime CRM database.
    /// </summary>
    public partial class Database
    {
        #region Member variables

        /// <summary>
        ///   A collection of batch items.
        /// </summary>
        readonly Dictionary<Type, IBatchItem> _batchItems = new Dictionary<Type, IBatchItem>();

        /// <summary>
        ///   A collection of batch item collections.
        /// </summary>
        readonly Dictionary<Type, IBatchItemCollection> _batchItemCollections = new Dictionary<Type, IBatchItemCollection>();

        /// <summary>
        ///   An object we can use for synchronizing access to the database.
        /// </summary>
        readonly object _databaseLocker = new object();

        string _dataSource = string.Empty;
        string _initialCatalog = string.Empty;
        string _name = string.Empty;
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        string _sessionIdentifier = string.Empty;

        Core.LanguageCollection _languages;
        StoredProcedureCollection _storedProcedures;
        Core.Templates.TemplateCollection _templates;
        Meta.AttributeProvider _attributeProvider;
        XElement _attributeStructure;
        XElement _databaseStructure;
        XElement _fileStructure;
        XElement _ownerElement;
        XElement _templateStructure;
        int _version;
        ActiveDirectory _activeDirectory;
        Settings _settings;
        SimpleDatabase _simpleDatabase;

        #endregion

        #region Constructors

        /// <summary>
        ///   Initialize a new instance that represents an existing database found on
        ///   a server.
        /// </summary>
        /// <param name="databases">
        ///   The collection of databases this database should belong to.
        /// </param>
        /// <param name="name">
        ///   The name of the database.
        ///   Currently available databases are in Databases.Available.
        /// </param>
        /// <param name="dataSource">
        ///   The source of the database (usually the server name) or <see
        ///   langword="null"/> to leave it unspecified for now.
        /// </param>
        /// <param name="initialCatalog">
        ///   The name of the Microsoft SQL databasefile or <see
        ///   langword="null"/> to leave it unspecified for now.
        /// </param>
        internal Database (Databases databases, string name, string dataSource, string initialCatalog)
        {
            if (databases == null)
                throw new ArgumentException ("databases must be specified.");
            if (string.IsNullOrWhiteSpace (databases.Server))
                throw new ArgumentException ("databases must specify a server.");
            if (string.IsNullOrWhiteSpace (name))
                throw new ArgumentException ("name must be specified.");
            this.Name = name;
            this.Server = databases.Server;
            this.Databases = databases;
            this.Protocol = databases.Protocol;
            _dataSource = dataSource;
            _initialCatalog = initialCatalog;
        }

        /// <summary>
        ///  Initialize a new instance that represents an existing database found on
        ///  a server.
        /// </summary>
        /// <param name="server">
        ///  The server to find the database on.
        /// </param>
        /// <param name="name">
        ///  The name of the database.
        ///  Currently available databases are in Databases.Available.
        /// </param>
        public Database (string server, string name)
        {
            if (string.IsNullOrWhiteSpace (server))
                throw new ArgumentException ("server must be specified.");
            if (string.IsNullOrWhiteSpace (name))
                throw new ArgumentException ("name must be specified.");
            this.Name = name;
            this.Server = server;
            this.ServerHost = server;
            this.Protocol = Protocol.DCOM;

            if (!this.Server.Contains (":"))
                return;
            var uri = new Uri (this.Server);
            if (string.IsNullOrWhiteSpace (uri.Scheme))
                return;
            switch (uri.Scheme.ToLower())
            {
                case "net.tcp":
                    this.ServerHost = uri.Host;
                    this.Protocol = Protocol.NetTcp;
                    break;
                case "http":
                    this.ServerHost = uri.Host;
                    this.Protocol = Protocol.Http;
                    break;
                case "https":
                    this.ServerHost = uri.Host;
                    this.Protocol = Protocol.Https;
                    break;
            }
        }

        /// <summary>
        ///   Initialize a new instance that represents an existing database using a
        ///   database connection.
        /// </summary>
        /// <param name="databaseConnection"></param>
        public Database (IDatabaseConnection databaseConnection)
        {
            if (databaseConnection == null)
                throw new ArgumentException("databaseConnection must be specified.");

            this.DatabaseConnection = databaseConnection;
            this.Server = this.DatabaseConnection.Server;
        }

        #endregion

        #region Private API

        /// <summary>
        ///   Clear memory cached structure data, so that it will be reloaded the
        ///   next time it's needed.
        /// </summary>
        void ClearStructure()
        {
            _batchItemCollections.Clear();
            _batchItems.Clear();
            _storedProcedures = null;
            _languages = null;
            _databaseStructure = null;
            _attributeStructure = null;
            _attributeProvider = null;
            _ownerElement = null;
        }

        /// <summary>
        ///   Add a batch item to the database.
        /// </summary>
        /// <param name="type">
        ///   The type of the batch item.
        /// </param>
        /// <param name="item">
        ///   The batch item to add.
        /// </param>
        void AddBatchItem (Type type, IBatchItem item)
        {
            if (_batchItems.ContainsKey (type))
                throw new Exception (string.Format("A batch item of type '{0}' is already loaded.", type.Name));
            _batchItems.Add (type, item);
        }

        /// <summary>
        ///   Add a batch item collection to the database.
        /// </summary>
        /// <param name="type">
        ///   The type of the batch item collection.
        /// </param>
        /// <param name="collection">
        ///   The batch item collection to add.
        /// </param>
        void AddBatchItemCollection (Type type, IBatchItemCollection collection)
        {
            if (_batchItemCollections.ContainsKey (type))
                throw new Exception (string.Format("A batch item collection of type '{0}' is already loaded.", type.Name));
            _batchItemCollections.Add (type, collection);
        }

        /// <summary>
        ///   Get a batch item from the database.
        /// </summary>
        /// <param name="type">
        ///   The type of the batch item.
        /// </param>
        /// <param name="item">
        ///   The batch item.  This will be <see langword="null"/> if the
        ///   specified batch item type was not loaded.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the batch item type was loaded, false
        /// otherwise.
        /// </returns>
        bool GetBatchItem (Type type, out IBatchItem item)
        {
            if (!_batchItems.TryGetValue (type, out item))
                return false;
            if (item.State == ItemState.Deleted)
            {
                _batchItems.Remove (type);
            }
            else
                return true;
            return false;
        }

        /// <summary>
        ///   Get a batch item collection from the database.
        /// </summary>
        /// <param name="type">
        ///   The type of the batch item collection.
        /// </param>
        /// <param name="collection">
        ///   The batch item collection.  This will be <see langword="null"/> if the
        ///   specified batch item collection type was not loaded.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the batch item collection type was loaded,
        /// <see langword="false"/> otherwise.
        /// </returns>
        bool GetBatchItemCollection (Type type, out IBatchItemCollection collection)
        {
            return _batchItemCollections.TryGetValue (type, out collection);
        }

        #endregion

        #region Public API

        /// <summary>
        ///   Gets the actionpads file of the database.
        /// </summary>
        public ActionpadsFile ActionpadsFile
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItem item;
                    if (!GetBatchItem (typeof (ActionpadsFile), out item))
                    {
                        item = new ActionpadsFile (this);
                        AddBatchItem (typeof (ActionpadsFile), item);
                    }
                    return item as ActionpadsFile;
                }
            }
        }

        /// <summary>
        /// Gets the active directory for the domain of the computer
        /// running this software.
        /// </summary>
        public ActiveDirectory ActiveDirectory
        {
            get
            {
                lock (_databaseLocker)
                {
                    return _activeDirectory ?? (_activeDirectory = new ActiveDirectory (this));
                }
            }
        }

        /// <summary>
        ///   Gets the attribute provider of the database.
        /// </summary>
        public Meta.AttributeProvider AttributeProvider
        {
            get
            {
                lock (_databaseLocker)
                {
                    return _attributeProvider ?? (_attributeProvider = new Meta.AttributeProvider (AttributeStructure, this));
                }
            }
        }

        /// <summary>
        ///   Gets the attribute structure document of the database.
        /// </summary>
        internal XElement AttributeStructure
        {
            get
            {
                lock (_databaseLocker)
                {
                    if (_attributeStructure != null)
                        return _attributeStructure;

                    LDCAttribute ldcAttribute = null;
                    try
                    {
                        if (DatabaseConnection != null)
                        {
                            _attributeStructure = DatabaseConnection.AttributeStructure;
                        }
                        else
                        {
                            VerifyIsOpen();
                            ldcAttribute = new LDCAttribute { Server = Server, SessionIdentifier = SessionId };
                            _attributeStructure = XElement.Parse (ldcAttribute.XML);
                            if (_attributeStructure != null
                                && string.CompareOrdinal (_attributeStructure.Name.ToString(), "attributestructure") != 0)
                            {
                                _attributeStructure = null;
                                throw new InvalidAttributeStructureException (
                                    "No <attributestructure> element found in the database attribute structure document.");
                            }
                        }
                    }
                    finally
                    {
                        if (ldcAttribute != null)
                            ldcAttribute.Destroy();
                    }
                    return _attributeStructure;
                }
            }
        }

        /// <summary>
        ///   Get a batch of commands for the database.  The batch collects all the
        ///   changes made to the database object, and can then be executed to save
        ///   the changes.
        /// </summary>
        public Batch Batch
        {
            get
            {
                lock (_databaseLocker)
                {
                    var batch = new Batch (this);
                    _batchItemCollections.Values.ToList().ForEach (c => c.CollectBatchItems(batch));
                    _batchItems.Values.ToList().ForEach (c => c.CollectBatchItems(batch));
                    return batch;
                }
            }
        }

        /// <summary>
        ///   Gets the categories of the database.
        /// </summary>
        public CategoryCollection Categories
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (CategoryCollection), out collection))
                    {
                        collection = new CategoryCollection (this);
                        AddBatchItemCollection (typeof (CategoryCollection), collection);
                    }
                    return collection as CategoryCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the collation used by the database.
        /// </summary>
        /// <remarks>
        ///   This property will be an empty string for a normal database
        ///   connection, since the database might have mixed collations.
        /// </remarks>
        public string Collation
        {
            get
            {
                if (DatabaseConnection != null)
                    return string.Empty;

                var attribute = OwnerElement.Elements ("setting").FirstOrDefault (e =>
                    string.Compare (e.GetAttributeValueString ("name"), "sys_collation",
                    StringComparison.OrdinalIgnoreCase) == 0);
                if (attribute == null)
                    return string.Empty;
                return attribute.GetAttributeValueString ("value");
            }
        }

        /// <summary>
        ///   Gets the collection of databases that this Database is in.
        /// </summary>
        internal Databases Databases { get; private set; }

        /// <summary>
        ///   Gets the database connection of the database.
        /// </summary>
        public IDatabaseConnection DatabaseConnection { get; private set; }

        /// <summary>
        ///   Gets the structure document of the database.
        /// </summary>
        internal XElement DatabaseStructure
        {
            get
            {
                lock (_databaseLocker)
                {
                    if (_databaseStructure != null)
                        return _databaseStructure;

                    if (DatabaseConnection != null)
                    {
                        _databaseStructure = DatabaseConnection.DatabaseStructure;
                        return _databaseStructure;
                    }

                    Nordalix.Data.Components.Wrapper.Database ldcDatabase = null;
                    try
                    {
                        VerifyIsOpen();
                        ldcDatabase = new Nordalix.Data.Components.Wrapper.Database { Server = Server, SessionIdentifier = SessionId };
                        _databaseStructure = XElement.Parse (ldcDatabase.get_XML (string.Empty));
                        if (_databaseStructure != null
                            && string.CompareOrdinal (_databaseStructure.Name.ToString(), "database") != 0)
                        {
                            _databaseStructure = null;
                            throw new InvalidDatabaseStructureException ("No <database> element in database structure.");
                        }
                    }
                    finally
                    {
                        if (ldcDatabase != null)
                            ldcDatabase.Destroy();
                    }
                    return _databaseStructure;
                }
            }
        }

        /// <summary>
        ///   Gets the source (server name) of the database.
        /// </summary>
        /// <value>
        ///   The source (server name) of the database.
        /// </value>
        public string DataSource
        {
            get
            {
                if (string.IsNullOrEmpty(_dataSource))
                {
                    _dataSource = OwnerElement.GetAttributeValueString("datasource");
                }

                return _dataSource;
            }
        }

        /// <summary>
        ///   Gets the default language of the database.
        /// </summary>
        public string DefaultLanguage
        {
            get
            {
                var element = DatabaseStructure.Elements ("language")
                    .SingleOrDefault (l =>
                        l.Attribute ("active").Value == "1"
                        && l.Attribute ("default").Value == "1");
                if (element == null)
                    throw new InvalidDatabaseStructureException (
                        "The database doesn't have a default language.");
                return element.Attribute ("languagecode").Value;
            }
        }

        /// <summary>
        ///   Gets the document templates of the database.
        /// </summary>
        public DocumentTemplateCollection DocumentTemplates
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (DocumentTemplateCollection), out collection))
                    {
                        collection = new DocumentTemplateCollection (this);
                        AddBatchItemCollection (typeof (DocumentTemplateCollection), collection);
                    }
                    return collection as DocumentTemplateCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the FieldTypeCollection that this database contains
        /// </summary>
        public Nordalix.Database.Administration.Core.Meta.FieldTypeCollection FieldTypes
        {
            get
            {
                if (AttributeProvider == null)
                    return null;

                return AttributeProvider.FieldTypes;
            }
        }

        /// <summary>
        ///   Gets the file structure document of the database.
        /// </summary>
        internal XElement FileStructure
        {
            get
            {
                lock (_databaseLocker)
                {
                    if (_fileStructure != null)
                        return _fileStructure;

                    if (DatabaseConnection != null)
                    {
                        _fileStructure = DatabaseConnection.FileStructure;
                        return _fileStructure;
                    }

                    Data.Components.Wrapper.File ldcFile = null;
                    try
                    {
                        VerifyIsOpen();
                        ldcFile = new Data.Components.Wrapper.File { Server = Server, SessionIdentifier = SessionId };
                        _fileStructure = XElement.Parse (ldcFile.XML (string.Empty));
                    }
                    finally
                    {
                        if (ldcFile != null)
                            ldcFile.Destroy();
                    }
                    return _fileStructure;
                }
            }
        }

        /// <summary>
        ///   Gets the FileTypeCollection that this database contains
        /// </summary>
        public FileTypeCollection FileTypes
        {
            get
            {
                if (AttributeProvider == null)
                    return null;

                return AttributeProvider.FileTypes;
            }
        }

        /// <summary>
        ///   Gets the filters of the database.
        /// </summary>
        public FilterCollection Filters
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (FilterCollection), out collection))
                    {
                        collection = new FilterCollection (this);
                        AddBatchItemCollection (typeof (FilterCollection), collection);
                    }
                    return collection as FilterCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the groups of the database.
        /// </summary>
        public GroupCollection Groups
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (GroupCollection), out collection))
                    {
                        collection = new GroupCollection (this);
                        AddBatchItemCollection (typeof (GroupCollection), collection);
                    }
                    return collection as GroupCollection;
                }
            }
        }
        
        /// <summary>
        ///   Gets the initial catalog of the database.
        /// </summary>
        public string InitialCatalog
        {
            get
            {
                if (!string.IsNullOrEmpty (_initialCatalog))
                    return _initialCatalog;

                if (DatabaseConnection == null)
                {
                    _initialCatalog = OwnerElement.GetAttributeValueString ("initialcatalog");
                }

                return _initialCatalog;
            }
        }

        public bool IsLimeLoginAllowed
        {
            get
            {
                if (DatabaseConnection != null)
                    return true;
                var attribute = OwnerElement.Elements ("setting").FirstOrDefault (e =>
                    string.Compare (e.GetAttributeValueString ("name"), "sys_login_lime",
                    StringComparison.OrdinalIgnoreCase) == 0);
                return attribute == null || attribute.GetAttributeValueInt ("value", 1) != 0;
            }

            set
            {
                this.Settings.SetSetting ("sys_login_lime", value ? "1" : "0");
                this.Settings.Save();
            }
        }

        /// <summary>
        ///   Gets a value indicating whether Windows login is allowed for this
        ///   database.  Default is true.
        /// </summary>
        public bool IsWindowsLoginAllowed
        {
            get
            {
                if (DatabaseConnection != null)
                    return true;
                var element = OwnerElement.Elements ("setting").FirstOrDefault (e =>
                    string.Compare (e.GetAttributeValueString ("name"), "sys_login_windows",
                    StringComparison.OrdinalIgnoreCase) == 0);
                return element == null || element.GetAttributeValueInt ("value", 1) != 0;
            }

            set
            {
                this.Settings.SetSetting ("sys_login_windows", value ? "1" : "0");
                this.Settings.Save();
            }
        }

        /// <summary>
        ///   Gets a value indicating whether SuperSearch is activated.
        /// </summary>
        public bool? IsSuperSearchActivated
        {
            get
            {
                if (DatabaseConnection != null)
                    return false;
                var element = OwnerElement.Elements ("setting").FirstOrDefault (e =>
                    string.Compare (e.GetAttributeValueString ("name"), "sys_supersearch_status",
                    StringComparison.OrdinalIgnoreCase) == 0);
                if (element == null)
                    return null;
                var value = element.GetAttributeValueInt ("value", 1);
                if (value == 1)
                    return true;
                if (value == 0)
                    return false;
                return null;
            }
        }

        /// <summary>
        ///   Gets the languages of the database.
        /// </summary>
        public Core.LanguageCollection Languages
        {
            get
            {
                lock (_databaseLocker)
                {
                    if (_languages != null)
                        return _languages;

                    var languages = new Core.LanguageCollection();
                    if (OwnerElement == null)
                        return _languages = languages;

                    var defaultCode = string.Empty;
                    var setting = OwnerElement.Elements ("setting").FirstOrDefault (e =>
                        string.Compare (e.GetAttributeValueString ("name"), "sys_language",
                        StringComparison.OrdinalIgnoreCase) == 0);
                    if (setting != null)
                        defaultCode = setting.GetAttributeValueString ("value");

                    foreach (var element in OwnerElement.Elements ("language"))
                    {
                        var code = element.GetAttributeValueString ("code");
                        var name = code;
                        var active = element.GetAttributeValueInt ("active", 0) != 0;
                        var isDefault = string.Compare (defaultCode, code, StringComparison.OrdinalIgnoreCase) == 0;
                        if (this.Databases != null)
                        {
                            var known = this.Databases.Languages.Lookup (code);
                            if (known != null && !string.IsNullOrEmpty (known.Name))
                                name = known.Name;
                        }
                        languages.Add (new Core.Language (code, name, active, isDefault));
                    }
                    _languages = languages;
                    return _languages;
                }
            }
        }

        /// <summary>
        ///   Gets or sets SuperSearch index update interval.
        /// </summary>
        public int SuperSearchInterval
        {
            get
            {
                if (DatabaseConnection != null)
                    return 30;
                var element = OwnerElement.Elements ("setting").FirstOrDefault (e =>
                    string.Compare (e.GetAttributeValueString ("name"), "sys_supersearch_interval",
                    StringComparison.OrdinalIgnoreCase) == 0);
                if (element == null)
                    return 0;
                return element.GetAttributeValueInt ("value", 0);
            }
            set
            {
                this.Settings.SetSetting ("sys_supersearch_interval", value);
                this.Settings.Save ();
            }
        }

        /// <summary>
        ///   Gets the last time SuperSearch index was updated.
        /// </summary>
        public string SuperSearchLastUpdate
        {
            get
            {
                if (DatabaseConnection != null)
                    return DateTime.MinValue.ToString (CultureInfo.InvariantCulture);
                var element = OwnerElement.Elements ("setting").FirstOrDefault (e =>
                    string.Compare (e.GetAttributeValueString ("name"), "sys_supersearch_lastupdate",
                    StringComparison.OrdinalIgnoreCase) == 0);
                if (element == null)
                    return "";
                return element.GetAttributeValueString ("value", null);
            }
        }

        /// <summary>
        ///   Gets the next time SuperSearch index should be updated.
        /// </summary>
        public string SuperSearchNextUpdate
        {
            get
            {
                if (DatabaseConnection != null)
                    return DateTime.MinValue.ToString (CultureInfo.InvariantCulture);
                var element = OwnerElement.Elements ("setting").FirstOrDefault (e =>
                    string.Compare (e.GetAttributeValueString ("name"), "sys_supersearch_nextupdate",
                    StringComparison.OrdinalIgnoreCase) == 0);
                if (element == null)
                    return null;
                return element.GetAttributeValueString ("value", null);
            }
        }

        internal XElement OriginalXml
        {
            get { return DatabaseStructure;  }
        }

        /// <summary>
        ///   Gets the element describing this database on the server.
        /// </summary>
        internal XElement OwnerElement
        {
            get
            {
                lock (_databaseLocker)
                {
                    if (_ownerElement != null)
                        return _ownerElement;

                    if (DatabaseConnection != null)
                    {
                        _ownerElement = DatabaseConnection.OwnerElement;
                        return _ownerElement;
                    }

                    LDCSystem ldcSystem = null;
                    try
                    {
                        ldcSystem = new LDCSystem { Server = Server };
                        _ownerElement = XElement.Parse (ldcSystem.get_DatabaseXML (Name)).Element ("database");
                    }
                    finally
                    {
                        if (ldcSystem != null)
                            ldcSystem.Destroy();
                    }
                    return _ownerElement;
                }
            }
        }

        /// <summary>
        ///   Gets the policies of the database.
        /// </summary>
        public PolicyCollection Policies
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (PolicyCollection), out collection))
                    {
                        collection = new PolicyCollection (this);
                        AddBatchItemCollection (typeof (PolicyCollection), collection);
                    }
                    return collection as PolicyCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the relations of the database.
        /// </summary>
        public RelationCollection Relations
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (RelationCollection), out collection))
                    {
                        collection = new RelationCollection (this);
                        AddBatchItemCollection (typeof (RelationCollection), collection);
                    }
                    return collection as RelationCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the reports of the database.
        /// </summary>
        public ReportCollection Reports
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (ReportCollection), out collection))
                    {
                        collection = new ReportCollection (this);
                        AddBatchItemCollection (typeof (ReportCollection), collection);
                    }
                    return collection as ReportCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the settings file of the database.
        /// </summary>
        public SettingsFile SettingsFile
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItem item;
                    if (!GetBatchItem (typeof (SettingsFile), out item))
                    {
                        item = new SettingsFile (this);
                        AddBatchItem (typeof (SettingsFile), item);
                    }
                    return item as SettingsFile;
                }
            }
        }

        /// <summary>
        ///   Gets the stored procedures of the database.
        /// </summary>
        public StoredProcedureCollection StoredProcedures
        {
            get
            {
                lock (_databaseLocker)
                {
                    if (_storedProcedures == null)
                        _storedProcedures = new StoredProcedureCollection (this);
                    return _storedProcedures;
                }
            }
        }

        /// <summary>
        ///   Gets the synchronization clients of the database.
        /// </summary>
        public SynchronizationClientCollection SynchronizationClients
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (SynchronizationClientCollection), out collection))
                    {
                        collection = new SynchronizationClientCollection (this);
                        AddBatchItemCollection (typeof (SynchronizationClientCollection), collection);
                    }
                    return collection as SynchronizationClientCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the synchronization filters of the database.
        /// </summary>
        public SynchronizationFilterCollection SynchronizationFilters
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (SynchronizationFilterCollection), out collection))
                    {
                        collection = new SynchronizationFilterCollection (this);
                        AddBatchItemCollection (typeof (SynchronizationFilterCollection), collection);
                    }
                    return collection as SynchronizationFilterCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the tables of the database.
        /// </summary>
        public TableCollection Tables
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (TableCollection), out collection))
                    {
                        collection = new TableCollection (this);
                        AddBatchItemCollection (typeof (TableCollection), collection);
                    }
                    return collection as TableCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the templates of the database.
        /// </summary>
        public Core.Templates.TemplateCollection Templates
        {
            get
            {
                lock (_databaseLocker)
                {
                    return _templates ?? (_templates = new Core.Templates.TemplateCollection (TemplateStructure));
                }
            }
        }

        /// <summary>
        ///   Gets the template structure document of the database.
        /// </summary>
        internal XElement TemplateStructure
        {
            get
            {
                lock (_databaseLocker)
                {
                    if (_templateStructure != null)
                        return _templateStructure;

                    if (DatabaseConnection != null)
                    {
                        _templateStructure = DatabaseConnection.TemplateStructure;
                        return _templateStructure;
                    }

                    Nordalix.Data.Components.Wrapper.Database ldcDatabase = null;
                    try
                    {
                        VerifyIsOpen();
                        ldcDatabase = new Nordalix.Data.Components.Wrapper.Database { Server = Server, SessionIdentifier = SessionId };
                        var templates = ldcDatabase.getTemplates();
                        _templateStructure = !string.IsNullOrWhiteSpace (templates)
                            ? XElement.Parse (templates)
                            : new XElement ("dummy");
                    }
                    finally
                    {
                        if (ldcDatabase != null)
                            ldcDatabase.Destroy();
                    }
                    return _templateStructure;
                }
            }
        }

        /// <summary>
        ///   Get or set a value indicating whether the <see
        ///   cref="Nordalix.Database.Administration.Meta.AttributeProvider"/> should be updated after
        ///   changed relations are saved.  Updating changed relations will result in
        ///   the appropriate <see
        ///   cref="Nordalix.Database.Administration.Meta.FieldType"/> being updated
        ///   to reflect the connected columns in the table.
        /// </summary>
        /// <value>
        ///   <see langword="true"/> to update related elements this database,
        ///   <see langword="false"/> otherwise.
        /// </value>
        public bool UpdateOnChangedRelations
        {
            get
            {
                object s = Settings.GetSetting (this, "sys_update_changed_relations", null);
                if (s == null)
                    return true;

                int value;
                return !int.TryParse (s.ToString (), out value) || value != 0;
            }

            set { Settings.SaveSetting (this, "sys_update_changed_relations", value ? "1" : "0"); }
        }

        /// <summary>
        ///   Gets the users of the database.
        /// </summary>
        public UserCollection Users
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (UserCollection), out collection))
                    {
                        collection = new UserCollection (this);
                        AddBatchItemCollection (typeof (UserCollection), collection);
                    }
                    return collection as UserCollection;
                }
            }
        }

        /// <summary>
        ///   Gets the VBA file of the database.
        /// </summary>
        public VbaFile VbaFile
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItem item;
                    if (!GetBatchItem (typeof (VbaFile), out item))
                    {
                        item = new VbaFile (this);
                        AddBatchItem (typeof (VbaFile), item);
                    }
                    return item as VbaFile;
                }
            }
        }

        /// <summary>
        ///   Gets the views of the database.
        /// </summary>
        public ViewCollection Views
        {
            get
            {
                lock (_databaseLocker)
                {
                    IBatchItemCollection collection;
                    if (!GetBatchItemCollection (typeof (ViewCollection), out collection))
                    {
                        collection = new ViewCollection (this);
                        AddBatchItemCollection (typeof (ViewCollection), collection);
                    }
                    return collection as ViewCollection;
                }
            }
        }

        /// <summary>
        ///   Get data from a file on the server.
        /// </summary>
        /// <param name="idfile">
        ///   The internal id pf the file.
        /// </param>
        /// <returns>
        ///   A byte array containing the data, or <see langword="null"/> if
        ///   nothing was found.
        /// </returns>
        internal byte[] GetFileData (int idfile)
        {
            Data.Components.Wrapper.File ldcFile = null;
            try
            {
                if (DatabaseConnection != null)
                    return DatabaseConnection.GetFileData (idfile);

                ldcFile = new Data.Components.Wrapper.File { Server = Server, SessionIdentifier = SessionId };
                return ldcFile.GetFile (idfile) as byte[];
            }
            finally
            {
                if (ldcFile != null)
                    ldcFile.Destroy();
            }
        }

        #endregion
    }

    #endregion

    #region Partial class implementation

    public partial class Database
    {
        #region Member variables

        #endregion

        public bool IsOpen
        {
            get
            {
                lock (_databaseLocker)
                {
                    if (DatabaseConnection != null)
                        return DatabaseConnection.IsOpen;
                    if (string.IsNullOrWhiteSpace (_sessionIdentifier))
                        return false;

                    DataStructure ds = null;
                    try
                    {
                        ds = new DataStructure { Server = Server, SessionIdentifier = _sessionIdentifier };
                        return true;
                    }
                    catch
                    {
                        _sessionIdentifier = string.Empty;
                    }
                    finally
                    {
                        if (ds != null)
                            ds.Destroy();
                    }
                    return false;
                }
            }
        }

        /// <summary>
        ///   Refresh all data from the database.
        /// </summary>
        /// <remarks>
        ///   Warning: Since this method clears the database object of all unsaved
        ///   modifications, they will be lost.
        /// </remarks>
        /// <param name="refreshServer">
        ///   Whether the server should be refreshed.  If this is true, all
        ///   database servers will be refreshed as well. 
        /// </param>
        public void Refresh (bool refreshServer)
        {
            if (refreshServer == true)
            {
                RefreshLdcInternal();
            }
            else
            {
                RefreshInternal();
            }
        }

        void RefreshInternal()
        {
            _databaseStructure = null;
            _fileStructure = null;
            _languages = null;
            _attributeStructure = null;
            _attributeProvider = null;
            _ownerElement = null;
            foreach (IBatchItemCollection collection in _batchItemCollections.Values)
            {
                collection.Refresh();
            }
            foreach (AttributedItem item in _batchItems.Values.OfType<AttributedItem>())
                item.Refresh(null);
        }

        private void RefreshLdcInternal()
        {
            if (DatabaseConnection != null)
                return;
            if (IsOpen)
            {
                Session ldcSession = null;
                try
                {
                    ldcSession = new Session { Server = Server, SessionIdentifier = this.SessionId };
                    ldcSession.Refresh();
                }
                finally
                {
                    if (ldcSession != null)
                        ldcSession.Destroy();
                }
                RefreshInternal();
                return;
            }

            StoredProcedure sp = new StoredProcedure (this.Server,
                this.Name, "lsp_refreshldc");
            sp.Execute (false);
        }

        /// <summary>
        ///   Save this database.
        /// </summary>
        /// <exception cref="Nordalix.Database.Administration.Core.DatabaseIsNotOpenException">
        ///   The database is not open.
        /// </exception>
        public void Save()
        {
            // Verify that the database is open, not the best place to do this
            // but will have to do until something more relevant comes up.
            VerifyIsOpen();

            //Lock database
            LockDatabase (this);
            try
            {
                var batch = this.Batch;

                if (DatabaseConnection != null)
                {
                    DatabaseConnection.Save (batch);
                    return;
                }

                if (batch.IsEmpty)
                    return;

                // Perform the actual save.
                batch.Execute();

                // Refresh if necessary.
                if (!batch.RefreshIsRequired)
                    return;
                RefreshInternal();
            }
            finally
            {
                // Unlock the database
                UnlockDatabase (this);
            }
        }

        /// <summary>
        /// Set the languages setting for the database.
        /// </summary>
        /// <param name="languages">
        /// The new language setting.
        /// </param>
        public void SetLanguages (Core.LanguageCollection languages)
        {
            if (languages == null)
                throw new ArgumentException ("languages must be specified.");
            this.SetLanguages (languages.ActiveLanguages.Select (l => l.Code).ToArray(),
                languages.DefaultLanguage == null ? string.Empty : languages.DefaultLanguage.Code);
        }

        /// <summary>
        /// Set the languages setting for the database.
        /// </summary>
        /// <param name="activeLanguages">
        /// An array of all active languages.
        /// </param>
        /// <param name="defaultLanguage">
        /// The default language.
        /// </param>
        public void SetLanguages (string[] activeLanguages, string defaultLanguage)
        {
            if (DatabaseConnection != null)
                return;
            var newLanguages = new List<Core.Language>();
            bool active;

            // Construct the new language list.
            foreach (var language in this.Languages)
            {
                active = activeLanguages.Any (l => language.Equals (l));
                var isDefault = language.Equals (defaultLanguage);
                var newLanguage = new Core.Language (language);
                newLanguage.SetStatus (active, isDefault);
                newLanguages.Add (newLanguage);
            }

            // Verify that there is at least one language active.
            if (!newLanguages.Any (l => l.IsActive))
                throw new Nordalix.Database.Administration.Core.ActiveLanguageRequiredException();

            // Verify that there still is a default language, but only verify this
            // if a language has previously been set as default.
            if (!newLanguages.Any (l => l.IsDefault))
            {
                // Unless there is only one active language at all.
                if (newLanguages.Count (l => l.IsActive) > 1)
                    throw new Nordalix.Database.Administration.Core.DefaultLanguageRequiredException();
                
                // Otherwise, make the first active language the default.
                var language = newLanguages.FirstOrDefault (l => l.IsActive);
                if (language != null)
                    language.SetStatus (true, true);
            }

            // We want the last modified command we give the database server to have the
            // flag runinitdb = true, so we start by calculating the number of actual
            // changes, and then process the changes.
            var changes = newLanguages.Count (l => l.IsDirty);
            if (changes <= 0)
                return;

            var changesCompleted = 0;
            StoredProcedure sp;
            foreach (var language in newLanguages.Where (l => l.IsDirty))
            {
                changesCompleted++;
                if (language.IsDefault)
                {
                    sp = new StoredProcedure (Server, Name, "lsp_setdefaultlanguage");
                    sp.Parameters.Add ("@@lang", language.Code);
                    sp.Parameters.Add ("@@runinitdb", changesCompleted == changes);

                    // Start the process only, error handling can not be done.
                    sp.Execute (false);
                }
                else
                {
                    sp = new StoredProcedure (Server, Name, "lsp_setlanguageactive");
                    sp.Parameters.Add ("@@lang", language.Code);
                    sp.Parameters.Add ("@@active", language.IsActive);
                    sp.Parameters.Add ("@@runinitdb", changesCompleted == changes);

                    // Start the process only, error handling can not be done.
                    sp.Execute (false);
                }
            }

            RefreshLdcInternal();
        }

        /// <summary>
        /// Sets the Windows group of the database.
        /// </summary>
        /// <param name="group">The group.</param>
        public void SetWindowsGroup (WindowsGroup group)
        {
            Settings.SetSetting ("sys_db_sid", group != null ? group.Sid : string.Empty);
            Settings.Save();
        }

        /// <summary>
        ///   Unlock the database after it has been locked by <see
        ///   cref="LockDatabase"/>.
        /// </summary>
        /// <param name="requester">
        ///   The object using this method.
        /// </param>
        void UnlockDatabase (Database requester)
        {
        }

        /// <summary>
        ///   Verify that this database is open.
        /// </summary>
        /// <exception cref="DatabaseIsNotOpenException">
        ///   The database is not open.
        /// </exception>
        void VerifyIsOpen()
        {
            if (!IsOpen)
                throw new Nordalix.Database.Administration.Core.DatabaseIsNotOpenException();

            if (DatabaseConnection != null)
                return;

            DataStructure ldcDataStructure = null;
            try
            {
                ldcDataStructure = new DataStructure { Server = Server, SessionIdentifier = SessionId };
            }
            catch
            {
                throw new Nordalix.Database.Administration.Core.InvalidDatabaseSessionException();
            }
            finally
            {
                if (ldcDataStructure != null)
                    ldcDataStructure.Destroy();
            }
        }

        /// <summary>
        ///   Close all tje structure parts for the database.
        /// </summary>
        public void Close()
        {
            lock (_databaseLocker)
            {
                if (!IsOpen)
                    return;

                // If there is a queue class open, the database connection needs
                // to be closed as well.
                if (DatabaseConnection != null)
                {
                    DatabaseConnection.Close();
                }

                // Don't do the Logout if we used the OpenUsingSessionId method or
                // if the database doesn't exist in LDC.
                if (_loggedInWithIdentifier)
                {
                    _sessionIdentifier = string.Empty;
                    _loggedInWithIdentifier = false;
                    return;
                }

                Session session = null;
                try
                {
                    session = new Session { Server = this.Server };
                    session.Logout (_sessionIdentifier);
                }
                finally
                {
                    if (session != null)
                        session.Destroy();
                }
                _version = 0;
                ClearStructure();
            }
        }

        /// <summary>
        /// Gets database details for the database in its offline state.
        /// </summary>
        /// <param name="syncclientid">Id of the sync client objekt to get sync client info from</param>
        /// <returns></returns>
        public XElement GetOfflineDatabaseDetails(string syncclientid)
        {
            XElement myresult = new XElement("details");
            if (this.DatabaseConnection != null)
                return myresult;
            try
            {
                var proc = new StoredProcedure(this, "lsp_syncgetofflinedatabasedetails");
                proc.Parameters.Add("@@syncclientid", syncclientid);
                var myprocresult = proc.Execute(false);
                myresult = myprocresult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("Failed to get offline database details.", exception);
                throw;
            }
            return myresult;
        }

        /// <summary>
        /// Gets sync transaction history for the database
        /// </summary>
        /// <param name="daysHistory">No of days transaction history to fetch</param>
        /// <returns></returns>
        public XElement GetSynchronizationTransactionLog(int daysHistory)
        {
            XElement myresult = new XElement("statistics");
            if (this.DatabaseConnection != null)
                return myresult;
            try
            {
                var proc = new StoredProcedure(this, "lsp_syncgettransactionslog");
                proc.Parameters.Add("@@days", daysHistory);
                var myprocresult = proc.Execute(false);
                myresult = myprocresult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("Failed to get synchronization transaction log.", exception);
                throw;
            }
            return myresult;
        }

        /// <summary>
        ///   Lock the database in order to be able to modify it very quickly.
        /// </summary>
        /// <param name="requester">
        ///   The object using this method.
        /// </param>
        void LockDatabase (Database requester)
        {
        }

        /// <summary>
        /// Open a database using the default database user specified on the
        /// database server.
        /// </summary>
        /// <exception cref="Nordalix.Database.Administration.Core.DatabaseAuthenticationException">
        ///   Authentication failed.
        /// </exception>
        public void 
            Open()
        {
            lock (_databaseLocker)
            {
                if (IsOpen)
                    return;

                Session session = null;
                try
                {
                    session = new Session { Server = Server};
                    this._sessionIdentifier =
                        session.Authenticate (Name, Environment.MachineName, true,
                        "Nordalix Database Administration",
                        string.Empty, false);
                }
                catch (Exception exception)
                {
                    throw new Nordalix.Database.Administration.Core.DatabaseAuthenticationException(exception);
                }
                finally
                {
                    if (session != null)
                        session.Destroy();
                }
            }
        }

        /// <summary>
        /// Open a database using the specified username to log in.
        /// </summary>
        /// <param name="username">
        /// The user logging in to the database.
        /// </param>
        /// <param name="password">
        /// The users password.
        /// </param>
        /// <exception cref="Nordalix.Database.Administration.Core.DatabaseLoginException">
        ///   Login failed.
        /// </exception>
        public void Open (string username, string password)
        {
            lock (_databaseLocker)
            {
                if (DatabaseConnection != null)
                {
                    DatabaseConnection.Open (username, password);
                    return;
                }
                if (IsOpen)
                    return;

                // The Https protocol requires Basic Authentication, and must
                // therefore be handled different.
                if (Protocol != Protocol.Https)
                {
                    Session session = null;

                    try
                    {
                        session = new Session { Server = this.Server };
                        string _server = "";
                        string _siteid = "";
                        this._sessionIdentifier =
                            session.Login (username, password, Name, Environment.MachineName, true,
                            "Nordalix Database Administration",
                            string.Empty, ref _server, ref _siteid);

                        this.Server = _server;
                        session.Server = _server;
                    }
                    catch (Exception exception)
                    {
                        throw new Nordalix.Database.Administration.Core.DatabaseLoginException (username, exception);
                    }
                    finally
                    {
                        if (session != null)
                            session.Destroy();
                    }
                }
                else
                {
                    // Future support might involve session ids so that it doesn't need
                    // to login for each instance used.
                    Open();
                }
            }
        }

        bool _loggedInWithIdentifier;

        /// <summary>
        /// Open a database using the specified session identifier.
        /// </summary>
        /// <param name="sessionIdentifier">
        /// The session identifier of an existing session.
        /// </param>
        public void OpenUsingSessionId (string sessionIdentifier)
        {
            lock (_databaseLocker)
            {
                if (string.IsNullOrWhiteSpace (sessionIdentifier))
                    throw new ArgumentException ("sessionIdentifier must be specified.");

                if (DatabaseConnection != null)
                {
                    DatabaseConnection.OpenUsingSessionId (sessionIdentifier);
                }
                if (IsOpen)
                    return;
                _sessionIdentifier = sessionIdentifier;
                _loggedInWithIdentifier = true;
            }
        }

        #region Properties

        public string Name
        {
            get
            {
                if (DatabaseConnection == null)
                {
                    return _name;
                }

                return DatabaseConnection.Name;
            }
            private set
            {
                _name = value;
            }
        }

        public Protocol Protocol { get; private set; }

        public string Server { get; private set; }

        string ServerHost { get; set; }

        public string SessionId
        {
            get
            {
                if (DatabaseConnection != null)
                    return string.Empty;
                return IsOpen ? _sessionIdentifier : string.Empty;
            }
        }

        /// <summary>
        /// Gets the settings of the database.
        /// </summary>
        /// <value>
        /// The settings of the database.
        /// </value>
        public Settings Settings
        {
            get
            {
                lock (_databaseLocker)
                {
                    return DatabaseConnection != null ? null : _settings ?? (_settings = new Settings (this));
                }
            }
        }

        /// <summary>
        /// Gets the configuration for the SimpleField functionality of LDAdminCS
        /// </summary>
        public SimpleDatabase SimpleDatabase
        {
            get
            {
                lock (_databaseLocker)
                {
                    return _simpleDatabase ?? (_simpleDatabase = new SimpleDatabase (this));
                }
            }
        }

        /// <summary>
        ///   The timestamp of the database structure.
        /// </summary>
        /// <value>
        ///   The timestamp of the database structure.
        /// </value>
        public string Timestamp
        {
            get
            {
                var databaseStructure = DatabaseStructure;
                if (databaseStructure == null)
                    return string.Empty;
                return (string)databaseStructure.Attribute ("timestamp");
            }
        }

        /// <summary>
        /// The version number of this database.
        /// </summary>
        public int Version
        {
            get
            {
                if (this._version != 0)
                    return this._version;

                LDCSystem sys = null;
                try
                {
                    sys = new LDCSystem { Server = this.Server };
                    this._version = sys.GetDatabaseVersion (this.Name);
                }
                finally
                {
                    if (sys != null)
                        sys.Destroy();
                }
                return this._version;
            }
        }

        /// <summary>
        /// Retrieves a <see cref="WindowsGroup"/> that represents the database
        /// owner element in AD.  If the group doesn't exist, <see
        /// cref="Group.Exists"/> will be false.
        /// </summary>
        public WindowsGroup WindowsGroup
        {
            get { return this.ActiveDirectory.CreateGroupFromSid (Settings.GetSetting ("sys_db_sid", string.Empty)); }
        }

        public XElement Xml
        {
            get
            {
                XElement xml = new XElement ("database",
                    new XAttribute ("timestamp", this.Timestamp));
                xml.Add (this.Tables.Xml);
                xml.Add (this.Relations.Xml);
                xml.Add (this.Languages.Xml);
                xml.Add (this.Categories.Xml);
                xml.Add (this.Groups.Xml);
                xml.Add (this.Users.Xml);
                xml.Add (this.Policies.Xml);
                xml.Add (this.StoredProcedures.Xml);
                return xml;
            }
        }

        #endregion

        #region Nested classes

        #endregion
    }
    #endregion
}
