/*
 * A process-wide cache of the specification XML, loaded from the par_specification resource,
 * together with filtered field lists. Each list is built by an XPath query the first time it is
 * requested, then the same instance is handed to every caller. When the resource is missing, each
 * call gets a new empty list, and loading is tried again on the next call.
 */
using System.Resources;
using System.Xml;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Properties;

namespace Nordalix.Satsuma.Par.Specification
{
  /// <summary>
  /// Keeps a global instance of the par.specification file.
  /// </summary>
  public static class Specification
  {
    #region Private Fields

    /// <summary>
    /// Each cache stays null until first requested and then lives for the process, so callers share
    /// and can change the same list.
    /// </summary>
    static SpecFields _inputFields;
    static SpecFields _inputFieldsCompany;
    static SpecFields _inputFieldsCompanyTyped;
    static SpecFields _inputFieldsPerson;
    static SpecFields _inputFieldsPersonTyped;
    static XmlDocument _specification;

    #endregion

    #region Public Methods

    public static SpecFields GetInputFields()
    {
      if (LoadSpecification())
      {
        if (_inputFields == null)
          _inputFields = new SpecFields(_specification.SelectNodes("/specification/fields/field"));
        
        return _inputFields;
      }
      else
      {
        return new SpecFields();
      }
    }

    /// <summary>
    /// Uses the Import client type by default.
    /// </summary>
    public static SpecFields GetInputFields(TableType type)
    {
      return GetInputFields(type, ParClientType.Import);
    }

    public static SpecFields GetInputFields(TableType type, ParClientType clientType)
    {
      if (LoadSpecification())
      {
        switch (type)
        {
          case (TableType.Company):

            // For Import, company fields are the selectable ones without a non-empty cpath. Other
            // client types also require a non-empty wpath.
            if (ParClientType.Import == clientType)
            {
              if (_inputFieldsCompany == null)
                _inputFieldsCompany = new SpecFields(_specification.SelectNodes("/specification/fields/field[@selectable='1' and (not(@cpath) or @cpath='')]"));

              return _inputFieldsCompany;
            }
            else
            {
              if (_inputFieldsCompanyTyped == null)
                _inputFieldsCompanyTyped = new SpecFields(_specification.SelectNodes("/specification/fields/field[@selectable='1' and @wpath!='' and (not(@cpath) or @cpath='')]"));

              return _inputFieldsCompanyTyped;
            }

          case (TableType.Person):

            // For Import, person fields are every selectable field; other client types need a
            // non-empty cpath. An absent cpath fails @cpath!='' in XPath.
            if (ParClientType.Import == clientType)
            {
              if (_inputFieldsPerson == null)
                _inputFieldsPerson = new SpecFields(_specification.SelectNodes("/specification/fields/field[@selectable='1']"));

              return _inputFieldsPerson;
            }
            else
            {
              if (_inputFieldsPersonTyped == null)
                _inputFieldsPersonTyped = new SpecFields(_specification.SelectNodes("/specification/fields/field[@selectable='1' and @cpath!='']"));

              return _inputFieldsPersonTyped;
            }
        }
      }

      // Table types other than Company and Person get an empty list.
      return new SpecFields();
    }

    #endregion

    static bool LoadSpecification()
    {
      if (_specification != null)
        return true;

      // The resource object is converted with ToString and parsed as XML. A successful load is
      // cached, so this runs only until it succeeds once.
      var rm = new ResourceManager(typeof(Nordalix.Satsuma.Properties.Resources));
      var xml = rm.GetObject("par_specification");

      if (xml != null)
      {
        _specification = new XmlDocument();
        _specification.LoadXml(xml.ToString());

        return true;
      }

      return false;
    }
  }
}
