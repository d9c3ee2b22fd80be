namespace Nordalix.Satsuma.Par
{
  using System;
  using System.Xml;
  using Nordalix.Satsuma.Client;
  using Nordalix.Satsuma.Data;

  /// <summary>
  /// Represents a PAR company or person.
  /// </summary>
  public class ClientXmlRecord : CrmXmlRecord
  {
    #region Fields

    /// <summary>
    /// The configuration settings.
    /// </summary>
    private ParConfig _config;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientXmlRecord"/> class.
    /// </summary>
    /// <param name="type">The table type.</param>
    /// <param name="config">The configuration settings.</param>
    public ClientXmlRecord(TableType type, ParConfig config)
      : base(type, null)
    {
      _config = config;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientXmlRecord"/> class.
    /// </summary>
    /// <param name="type">The table type.</param>
    /// <param name="node">The xml node.</param>
    /// <param name="config">The configuration settings.</param>
    public ClientXmlRecord(TableType type, XmlNode node, ParConfig config)
      : base(type, node)
    {
      if (node == null)
      {
        throw new Exception("The parameter [node] cannot be null.");
      }

      _config = config;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets or sets the bip id of the record.
    /// </summary>
    /// <value>The bip id.</value>
    public override string BipId
    {
      get
      {
        return GetValue(_config.GetParField(Type), string.Empty);
      }

      set
      {
        string field = _config.GetParField(Type);

        // Save into the par-field.
        if (string.Compare(GetValue(field, string.Empty), value, true) != 0)
        {
          SetValue(field, value);
        }

        // Save into the sys__parid field.
        if (string.Compare(GetValue("sys__parid", string.Empty), value, true) != 0)
        {
          SetValue("sys__parid", value);
        }
      }
    }

    /// <summary>
    /// Gets the fields.
    /// </summary>
    /// <value>The fields.</value>
    public ConfigFields<ConfigField> Fields
    {
      get
      {
        return _config.GetInputFields(Type);
      }
    }

    /// <summary>
    /// Gets the id.
    /// </summary>
    /// <value>The id.</value>
    public override string Id
    {
      get
      {
        return GetValue("sys__id", string.Empty);
      }
    }

    #endregion Properties
  }
}
