/*
 * Reads one field element of the specification. Index, data type, length (default 200) and the
 * selectable flag are read once in the constructor; the path properties read their attributes on
 * every access and default to empty.
 */
using System.Xml;
using Nordalix.Satsuma.Utility;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par.Specification
{
  public class SpecField : XmlElementItemReader
  {
    #region Private Fields

    int _dataType;
    int _index;
    int _length;
    bool _selectable;
    string _localName = string.Empty;
    string _name = string.Empty;
    #endregion

    #region Constructors

    internal SpecField(XmlElement field)
      : base(field)
    {
      _dataType = ReadInt("datatype");
      _index = ReadInt("index");
      _length = Read("length", 200);

      // The name depends only on the index, so index 12 gives "field-12".
      _name = string.Format("field-{0}", _index.ToString());
      // The localization key uses the name attribute, or falls back to the generated name, as in
      // "ParSpecification.field-12".
      _localName = LanguageBundle.GetString(string.Format("ParSpecification.{0}", Read("name", _name)));

      _selectable = ReadBool("selectable");
    }

    #endregion

    #region Public Properties

    public string ContactPath
    {
      get { return Read("cpath", ""); }
    }

    public string ContactPreviewPath
    {
      get { return Read("cpreviewpath", ""); }
    }

    public int DataType
    {
      get { return _dataType; }
    }

    public int Index
    {
      get { return _index; }
    }

    public int Length
    {
      get { return _length; }
    }

    /// <summary>
    /// The env-agnostic name of the field (currently field-xx)
    /// </summary>
    public string Name
    {
      get { return _name; }
    }

    /// <summary>
    /// The localized name of the field (env-localized name)
    /// </summary>
    public string LocalName
    {
      get { return _localName; }
    }

    public bool Selectable
    {
      get { return _selectable; }
    }

    public string WorksitePath
    {
      get { return Read("wpath", ""); }
    }

    public string WorksitePreviewPath
    {
      get { return Read("wpreviewpath", ""); }
    }

    #endregion
  }
}
