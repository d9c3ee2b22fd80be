namespace Nordalix.Satsuma.Par {
  using System;
  using System.Xml;
  using Nordalix.Satsuma.Client;
  using Nordalix.Satsuma.Data;
  using Nordalix.Satsuma.Utility;

  /// <summary>
  /// Represents a PAR-record.
  /// </summary>
  public class ParXmlRecord : BipXmlRecord {
    #region Fields

    /// <summary>
    /// The client.
    /// </summary>
    private IClient _client;

    /// <summary>
    /// The configuration settings.
    /// </summary>
    private ParConfig _config;

    /// <summary>
    /// The crm_id.
    /// </summary>
    private string _crmId = string.Empty;

    /// <summary>
    /// The id.
    /// </summary>
    private string _id = string.Empty;

    /// <summary>
    /// The key.
    /// </summary>
    private string _key = string.Empty;

    /// <summary>
    /// The name.
    /// </summary>
    private string _name = string.Empty;

    /// <summary>
    /// The parent crm_id.
    /// </summary>
    private string _parentCrmId = string.Empty;

    /// <summary>
    /// The parent id.
    /// </summary>
    private string _parentId = string.Empty;

    /// <summary>
    /// The row type.
    /// </summary>
    private string _rowType = string.Empty;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ParXmlRecord"/> class.
    /// Creates a new PAR-record from the specific xml node and assigns it to the
    /// specific type, like company or person.
    /// </summary>
    /// <param name="node">The xml-node.</param>
    /// <param name="type">The table type.</param>
    /// <param name="client">The client.</param>
    internal ParXmlRecord(XmlNode node, TableType type, IClient client)
      : base(type, node) {
      if (client == null) {
        throw new Exception("The parameter [client] cannot be null.");
      }

      if (type == TableType.None) {
        throw new Exception("The parameter [recordType] cannot be [ParType.None].");
      }

      _client = client;
      _config = client.Config as ParConfig;

      XmlElement element = node as XmlElement;
      _rowType = element.GetAttribute("field-2");

      switch (type) {
        // crmid/parent-crmid are also known as "newcrmid" and "parcrmid".

        case TableType.Company:
          if (element.GetAttribute("field-44") == "1") {
            // Relations. Fond under [Allabolag-id] (field-19).
            _id = element.GetAttribute("field-19");
          } else {
            _id = element.GetAttribute("field-45");
          }

          _crmId = element.GetAttribute("field-27");
          _key = string.Format("{0}.{1}", _crmId, _id);
          break;

        case TableType.Person:
          if (element.GetAttribute("field-44") == "1") {
            // Relations. Fond under [Personbideid] (field-20).
            _id = element.GetAttribute("field-20");
            _parentId = element.GetAttribute("field-19");
          } else {
            _id = element.GetAttribute("field-30");
            _parentId = element.GetAttribute("field-45");
          }

          _crmId = element.GetAttribute("field-28");
          _parentCrmId = element.GetAttribute("field-27");
          _key = string.Format("{0}.{1}", _crmId, _id);
          break;
        default:
          break;
      }
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the crm_id.
    /// </summary>
    /// <value>The crm_id.</value>
    public override string CrmId {
      get {
        return _crmId;
      }
    }

    /// <summary>
    /// Gets the id.
    /// </summary>
    /// <value>The id.</value>
    public override string Id {
      get {
        return _id;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the data is complete.
    /// </summary>
    /// <value><c>true</c> if the data is complete; otherwise, <c>false</c>.</value>
    public override bool IsDataComplete {
      get {
        return this.Node != null ? XmlUtility.GetNodeValue(this.Node, "./metadata/@complete", 1) == 1 : false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is subscribed.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is subscribed; otherwise, <c>false</c>.
    /// </value>
    public override bool IsSubscribed {
      get {
        return this.Node != null ? XmlUtility.GetNodeValue(this.Node, "./metadata/@subscribed", 1) == 1 : false;
      }
    }

    /// <summary>
    /// Gets the key.
    /// </summary>
    /// <value>The key.</value>
    public override string Key {
      get {
        return _key;
      }
    }

    /// <summary>
    /// Gets the name of the record. For a person this is firstname + lastname,
    /// and for a company it's the companyname.
    /// </summary>
    /// <value>The name.</value>
    public string Name {
      get {
        if (string.IsNullOrEmpty(_name)) {
          switch (this.Type) {
            case TableType.Company:
              _name = GetValue("field-46", string.Empty);
              break;

            case TableType.Person:
              _name = string.Format(
                  "{0} {1}",
                  GetValue("field-4", string.Empty),
                  GetValue("field-5", string.Empty));
              break;
          }
        }

        return _name;
      }
    }

    /// <summary>
    /// Gets the number of children.
    /// </summary>
    /// <value>The number of children.</value>
    public override int NumberOfChildren {
      get {
        return XmlUtility.GetNodeValue(Node, "./metadata/@numberofpersons", 0);
      }
    }

    /// <summary>
    /// Gets the crm_id of the parent node.
    /// </summary>
    /// <value>The crm_id.</value>
    public override string ParentCrmId {
      get {
        return _parentCrmId;
      }
    }

    /// <summary>
    /// Gets the id of the parent node.
    /// </summary>
    /// <value>The id.</value>
    public override string ParentId {
      get {
        return _parentId;
      }
    }

    /// <summary>
    /// Gets the row type.
    /// </summary>
    /// <value>The row type.</value>
    public string RowType {
      get {
        return _rowType;
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Gets the hash code.
    /// </summary>
    /// <returns>A 32-bit signed integer hash code.</returns>
    public override int GetHashCode() {
      return Key.GetHashCode();
    }

    #endregion Methods
  }
}
