/*
 * A list of specification fields built from XML nodes. Each lookup compares names without regard
 * to case.
 */
using System.Collections.Generic;
using System.Xml;

namespace Nordalix.Satsuma.Par.Specification
{
  public class SpecFields : List<SpecField>
  {
    #region Constructors

    internal SpecFields() { }

    internal SpecFields(XmlNodeList fields)
    {
      // A null node list gives an empty collection.
      if (fields != null)
        foreach (XmlNode list in fields)
          Add(new SpecField(list as XmlElement));
    }

    #endregion

    /// <summary>
    /// Matches either the localized name or the "field-N" name.
    /// </summary>
    public bool Contains(string name)
    {
      foreach (SpecField field in this)
      {
        if (string.Compare(field.LocalName, name, true) == 0
          || string.Compare(field.Name, name, true) == 0)
          return true;
      }

      return false;
    }

    /// <summary>
    /// An int is a position in this list, not the field's Index attribute; out-of-range positions
    /// return null. A string matches either name, and any other type returns null.
    /// </summary>
    public SpecField Lookup(object index)
    {
      if (index.GetType() == typeof(int))
      {
        var i = int.Parse(index.ToString());
        if ((i >= 0) && (i < Count))
          return this[i];
      }
      else if (index.GetType() == typeof(string))
      {
        var name = index.ToString();
        foreach (SpecField field in this)
        {
          if (string.Compare(field.LocalName, name, true) == 0
            || string.Compare(field.Name, name, true) == 0)
            return field;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the first field whose localized name matches, or null.
    /// </summary>
    public SpecField LookupByLocalName(string localName)
    {
      foreach (var serviceField in this)
        if (string.Compare(serviceField.LocalName, localName, true) == 0)
          return serviceField;

      return null;
    }

    /// <summary>
    /// Returns the first field whose "field-N" name matches, or null.
    /// </summary>
    public SpecField LookupByName(string name)
    {
      foreach (var serviceField in this)
        if (string.Compare(serviceField.Name, name, true) == 0)
          return serviceField;

      return null;
    }
  }
}
