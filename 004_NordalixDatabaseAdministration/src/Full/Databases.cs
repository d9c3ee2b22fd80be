/*
 * Manages the databases registered on one server through the LDCSystem, Session and LDCAttribute
 * wrapper objects. The constructor derives the protocol and host from the server string. The
 * database list, the attribute structure document and the language list are each loaded on first
 * access and cached until Refresh clears all three. Add builds XML for the database and its
 * settings and sends it to the server; if that fails, it reloads the list to find out how far
 * creation got before choosing which exception to throw. Every wrapper object created for a call
 * is destroyed in a finally block.
 */
namespace Nordalix.Database.Administration.Full
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Nordalix.Data.Components.Wrapper;
    using Nordalix.Database.Administration.Core;
    using Nordalix.Database.Administration.Exceptions;
    using Nordalix.Database.Administration.Core.Utils;
    using log4net;

    public class Databases
    {
        private XElement _attributeStructure;
        private LanguageCollection _languages;
        private List<Database> _items;

        /// <summary>
        /// A server string without a colon stays DCOM, with the whole string as host; a string with
        /// a net.tcp, http or https scheme switches the protocol and keeps only the URI host.
        /// </summary>
        public Databases(string server)
        {
            if (string.IsNullOrEmpty(server))
            {
                throw new ArgumentException("server must be specified.");
            }

            this.Server = server;
            this.ServerHost = server;
            this.Protocol = Protocol.DCOM;

            // Only strings containing a colon are parsed as a URI; a colon-containing value that
            // is not an absolute URI makes new Uri throw UriFormatException.
            if (!this.Server.Contains(":"))
            {
                return;
            }

            var uri = new Uri(this.Server);
            if (string.IsNullOrWhiteSpace(uri.Scheme))
            {
                return;
            }

            // The switch has no default, so any other scheme leaves DCOM and the full server
            // string as host.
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
                    // Only https presets a port; for the other protocols HttpsPort stays 0 unless
                    // a caller sets it.
                    this.HttpsPort = 443;
                    break;
            }
        }
        
        /// <summary>
        /// One logger shared by all instances, named after this class.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Protocol Protocol { get; private set; }

        public string Server { get; private set; }

        private string ServerHost { get; set; }

        /// <summary>
        /// Parsed once from the server's attribute XML and cached; the LDCAttribute is destroyed in
        /// the finally block even when parsing or the root check throws.
        /// </summary>
        private XElement AttributeStructure
        {
            get
            {
                if (this._attributeStructure != null)
                {
                    return this._attributeStructure;
                }

                LDCAttribute ldcAttribute = null;

                try
                {
                    ldcAttribute = new LDCAttribute { Server = this.Server };
                    this._attributeStructure = XElement.Parse(ldcAttribute.DatabaseXML);

                    if (string.CompareOrdinal(
                            this._attributeStructure.Name.ToString(), "attributestructure") != 0)
                    {
                        // The cache is cleared before throwing, so the next access fetches again
                        // instead of returning a document without an attributestructure root.
                        this._attributeStructure = null;
                        throw new InvalidAttributeStructureException(
                            "No <attributestructure> element found in the " +
                            "database attribute structure document.");
                    }
                }
                finally
                {
                    if (ldcAttribute != null)
                    {
                        ldcAttribute.Destroy();
                    }
                }

                return this._attributeStructure;
            }
        }

        public int Count
        {
            get { return this.Items.Count; }
        }

        public string HttpsPassword { private get; set; }

        public int HttpsPort { get; set; }

        public string HttpsUsername { get; set; }

        /// <summary>
        /// Built from the option elements of the "defaultlanguage" attribute; only the option whose
        /// value matches defaultvalue, ignoring case, is marked active and default, and all the
        /// others are inactive. A missing attribute yields an empty collection, which is still
        /// cached.
        /// </summary>
        public LanguageCollection Languages
        {
            get
            {
                if (this._languages != null)
                {
                    return this._languages;
                }

                XElement element = this.GetAttribute("defaultlanguage");
                this._languages = new LanguageCollection();

                if (element == null)
                {
                    return this._languages;
                }

                string defaultLanguage = element.GetAttributeValueString("defaultvalue");

                foreach (XElement option in element.Elements("option"))
                {
                    bool isActive = false;
                    bool isDefault = false;
                    string name = option.GetAttributeValueString("name");
                    string code = option.GetAttributeValueString("value");

                    if (string.Compare(code, defaultLanguage, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        isActive = true;
                        isDefault = true;
                    }

                    this._languages.Add(new Language(code, name, isActive, isDefault));
                }

                return this._languages;
            }
        }

        /// <summary>
        /// Each database element anywhere in the server's XML becomes a Database with its name,
        /// data source and initial catalog. The cache is assigned only after a full load, so a
        /// failure leaves it null and the next access tries again.
        /// </summary>
        private List<Database> Items
        {
            get
            {
                if (this._items != null)
                {
                    return this._items;
                }

                var items = new List<Database>();

                Log.DebugFormat("Loading database on server {0}", this.Server);

                Session session = null;
                LDCSystem sys = null;

                try
                {
                    // A Session is opened next to the LDCSystem for the length of the query and
                    // destroyed with it in the finally block.
                    session = new Session { Server = this.Server };
                    sys = new LDCSystem { Server = this.Server };

                    var element = XElement.Parse(sys.get_DatabasesXML(string.Empty));

                    foreach (XElement node in element.Descendants("database"))
                    {
                        items.Add(
                            new Database(
                                this,
                                node.GetAttributeValueString("name"),
                                node.GetAttributeValueString("datasource"),
                                node.GetAttributeValueString("initialcatalog")));
                    }
                }
                finally
                {
                    if (session != null)
                    {
                        session.Destroy();
                    }

                    if (sys != null)
                    {
                        sys.Destroy();
                    }
                }

                this._items = items;
                return this._items;
            }
        }

        /// <summary>
        /// Lets callers foreach over a Databases object; the first enumeration triggers the lazy
        /// load.
        /// </summary>
        public List<Database>.Enumerator GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        /// <summary>
        /// Every failure, including an unknown database name, reaches the caller wrapped in
        /// ActivateServerException; the server is activated only when it is not already active.
        /// </summary>
        public void ActivateDatabase(string databaseName)
        {
            LDCSystem sys = null;

            try
            {
                Database db = this.Lookup(databaseName);

                if (db == null)
                {
                    throw new DatabaseDoesNotExistException(databaseName, this.Server);
                }

                sys = new LDCSystem { Server = this.Server };

                if (!sys.ServerIsActive(db.Name))
                {
                    sys.ActivateServer(db.Name);
                }
            }
            catch (Exception ex)
            {
                throw new ActivateServerException(ex);
            }
            finally
            {
                if (sys != null)
                {
                    sys.Destroy();
                }
            }
        }

        /// <summary>
        /// Starts from CreateDatabaseRequest, so languages and collation defaults come from the
        /// server, then overrides the four given values.
        /// </summary>
        public Database Add(string name, string dataSource, string initialCatalog, string collation)
        {
            AddDatabaseRequest request = this.CreateDatabaseRequest();
            request.Name = name;
            request.DataSource = dataSource;
            request.InitialCatalog = initialCatalog;
            request.Collation = collation;
            return this.Add(request);
        }

        /// <summary>
        /// Validates the request, fills in a default language and rejects a duplicate name before
        /// contacting the server.
        /// </summary>
        public Database Add(AddDatabaseRequest request)
        {
            var databaseValidation = new DatabaseValidation();
            databaseValidation.Validate(request);

            if (request.Languages.DefaultLanguage == null)
            {
                // Falls back to the first active language, so the request must have at least one.
                request.Languages.DefaultLanguage = request.Languages.ActiveLanguages[0];
            }

            // The duplicate check goes through Lookup, so names differing only in case count as
            // the same database.
            if (this.Lookup(request.Name) != null)
            {
                throw new DatabaseNameAlreadyExistsException(request.Name);
            }

            LDCSystem system = null;
            Exception ex = null;

            try
            {
                // The database definition is wrapped in an lda root with the default flag written
                // as "1" or "0".
                XElement xnDatabase = new XElement(
                    "lda",
                    new XElement(
                        "database",
                        new XAttribute("name", request.Name),
                        new XAttribute("datasource", request.DataSource),
                        new XAttribute("initialcatalog", request.InitialCatalog),
                        new XAttribute("default", request.IsDefault ? "1" : "0"),
                        new XAttribute("collation", request.Collation)));

                XElement settings = new XElement("settings");

                // Login and relation flags are written as "1" or "0" settings; the datatype codes
                // are passed to the server as written.
                settings.Add(
                    new XElement(
                        "setting",
                        new XAttribute("name", "sys_login_lime"),
                        new XAttribute("datatype", "11"),
                        new XAttribute("value", request.AllowLimeLogin ? "1" : "0")));

                settings.Add(
                    new XElement(
                        "setting",
                        new XAttribute("name", "sys_login_windows"),
                        new XAttribute("datatype", "11"),
                        new XAttribute("value", request.AllowWindowsLogin ? "1" : "0")));

                settings.Add(
                    new XElement(
                        "setting",
                        new XAttribute("name", "sys_update_changed_relations"),
                        new XAttribute("datatype", "11"),
                        new XAttribute("value", request.UpdateOnChangedRelations ? "1" : "0")));

                settings.Add(
                    new XElement(
                        "setting",
                        new XAttribute("name", "sys_language"),
                        new XAttribute("datatype", "202"),
                        new XAttribute("value", request.Languages.DefaultLanguage.Code)));

                // One activation setting per request language, named from its code: code "en"
                // gives "lang_active_en".
                foreach (Language lang in request.Languages)
                {
                    settings.Add(
                        new XElement(
                            "setting",
                            new XAttribute("name", string.Format("lang_active_{0}", lang.Code)),
                            new XAttribute("datatype", "3"),
                            new XAttribute("value", lang.IsActive ? "1" : "0")));
                }

                system = new LDCSystem { Server = this.Server };
                system.AddDatabase2(xnDatabase.ToString(), settings.ToString());
            }
            catch (Exception exAdd)
            {
                // The error is captured instead of rethrown, so the code below can check whether
                // the server created the database anyway.
                ex = exAdd;
            }
            finally
            {
                if (system != null)
                {
                    system.Destroy();
                }
            }

            Database db;
            
            // On success the new Database is appended to the cached list without a reload.
            if (ex == null)
            {
                db = new Database(this, request.Name, request.DataSource, request.InitialCatalog);
                this.Items.Add(db);
            }
            else
            {
                // On failure all caches are cleared and the list reloaded; a non-null result means
                // the server created the database despite the error.
                this.Refresh();
                db = this.Lookup(request.Name);
            }

            // Opens the new database as admin with an empty password and updates user 1 only when
            // its password differs; a failure here is recorded in ex instead of thrown.
            if (db != null && !string.IsNullOrEmpty(request.AdminPassword))
            {
                try
                {
                    db.Open("admin", "");
                    User user = db.Users.Lookup(1);

                    if ((user != null) && (string.CompareOrdinal(user.Password, request.AdminPassword) != 0))
                    {
                        user.Password = request.AdminPassword;
                        db.Save();
                    }
                }
                catch (Exception excred)
                {
                    ex = excred;
                }
            }

            if (ex == null)
            {
                return db;
            }

            // If the database does not exist after the reload, creation itself failed.
            if (db == null)
            {
                throw new CreateDatabaseException(ex);
            }

            // Otherwise the checks run in order (languages, Lime login, Windows login) and the
            // first mismatch with the request picks the exception; if none differs, a plain
            // DatabaseException carries the original message.
            if (!db.Languages.Matches(request.Languages))
            {
                throw new ConfigureDatabaseLanguagesException(ex);
            }

            if (db.IsLimeLoginAllowed != request.AllowLimeLogin)
            {
                throw new ConfigureDatabaseLoginException("Lime", ex);
            }

            if (db.IsWindowsLoginAllowed != request.AllowWindowsLogin)
            {
                throw new ConfigureDatabaseLoginException("Windows", ex);
            }

            throw new DatabaseException(ex.Message);
        }

        /// <summary>
        /// The collation default is the "defaultvalue" of the "collation" attribute, or an empty
        /// string when that attribute is missing.
        /// </summary>
        public AddDatabaseRequest CreateDatabaseRequest()
        {
            return new AddDatabaseRequest(
                this.Server,
                new LanguageCollection(this.Languages),
                this.GetAttributeValue("collation", "defaultvalue", string.Empty));
        }

        public void Delete(Database database)
        {
            this.Delete(database, false);
        }

        /// <summary>
        /// Errors from unregistering are swallowed so that removal still goes ahead; the optional
        /// SQL drop runs before RemoveDatabase, and the cached list changes only after both server
        /// calls succeed.
        /// </summary>
        public void Delete(Database database, bool dropSqlDatabase)
        {
            if (database == null)
            {
                throw new Exception("database must be specified.");
            }

            LDCSystem system = null;

            try
            {
                system = new LDCSystem { Server = this.Server };

                try
                {
                    if (system.DatabaseIsRegistered(database.Name))
                    {
                        system.UnregisterDatabase(database.Name);
                    }
                }
                catch
                {
                }

                if (dropSqlDatabase)
                {
                    system.DropDatabase(database.Name);
                }

                system.RemoveDatabase(database.Name);
            }
            finally
            {
                if (system != null)
                {
                    system.Destroy();
                }
            }

            // The name is checked through Lookup, and the given instance is then removed from the
            // cached list.
            if (this.Lookup(database.Name) != null)
            {
                this.Items.Remove(database);
            }
        }

        public void Delete(string databaseName)
        {
            this.Delete(databaseName, false);
        }

        /// <summary>
        /// Resolves the name first, so an unknown name fails with DatabaseDoesNotExistException
        /// before any server call.
        /// </summary>
        public void Delete(string databaseName, bool dropSqlDatabase)
        {
            if (databaseName == null)
            {
                throw new Exception("databaseName must be specified.");
            }

            Database database = this.Lookup(databaseName);

            if (database == null)
            {
                throw new DatabaseDoesNotExistException(databaseName, this.Server);
            }

            this.Delete(database, dropSqlDatabase);
        }

        /// <summary>
        /// Matches the attribute name ignoring case; SingleOrDefault throws
        /// InvalidOperationException if two attributes share a name.
        /// </summary>
        private XElement GetAttribute(string attribute)
        {
            XElement element = this.AttributeStructure.Element("database");
            if (element != null)
            {
                return element.Elements("attribute").SingleOrDefault(
                    a =>
                    string.Compare(a.GetAttributeValueString("name"), attribute, StringComparison.OrdinalIgnoreCase) == 0
                );
            }

            return null;
        }

        /// <summary>
        /// defaultValue is used only when the attribute element itself is missing.
        /// </summary>
        private string GetAttributeValue(string attribute, string name, string defaultValue)
        {
            XElement element = this.GetAttribute(attribute);
            if (element == null)
            {
                return defaultValue;
            }

            return element.GetAttributeValueString(name);
        }

        /// <summary>
        /// Compares key.ToString() with each name, ignoring case; a null key returns null without
        /// loading the list.
        /// </summary>
        public Database Lookup(object key)
        {
            Database item = null;

            if (key != null)
            {
                item = this.Items.FirstOrDefault(d => string.Compare(d.Name, key.ToString(), StringComparison.OrdinalIgnoreCase) == 0);
            }

            return item;
        }

        /// <summary>
        /// Only clears the caches; nothing is fetched until the next access to Items, Languages or
        /// the attribute structure.
        /// </summary>
        public void Refresh()
        {
            this._attributeStructure = null;
            this._languages = null;
            this._items = null;
        }
    }
}
