/*
 * A configuration field whose mapped expressions switch between specification names such as
 * "field-7" and their localized names. ResolveMappedExpression rewrites each tag through the
 * specification's input fields, and ValidateMapppedField adds a required field for certain contact
 * slots.
 */
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Par.Specification;

namespace Nordalix.Satsuma.Par
{
  public class ParField : ConfigField
  {
    public ParField(TableType type) : base(type) { }

    /// <summary>
    /// Copies type, name and expression from another ConfigField, writing the type through the
    /// _type field directly.
    /// </summary>
    internal ParField(ConfigField field)
    {
      _type = field.Type;
      Name = field.Name;
      MappedExpression = field.MappedExpression;
    }

    /// <summary>
    /// When toDisplay is true, "&lt;field-7&gt;" becomes "&lt;City&gt;" if field-7's LocalName is
    /// "City"; when false, the reverse happens. Tags with no matching spec field are left
    /// unchanged. Replace rewrites every occurrence of a tag.
    /// </summary>
    protected override string ResolveMappedExpression(string expression, bool toDisplay)
    {
      var tags = GetMappedFields(expression, false);

      if (tags.Count > 0)
      {
        var fields = Specification.Specification.GetInputFields();

        if (fields.Count > 0)
        {
          foreach (string tag in tags)
          {
            SpecField specField = null;

            if (toDisplay)
            {
              // replace LocalName for corresponding
              // clientfield name
              specField = fields.LookupByName(tag);
              if (specField != null)
                expression = expression.Replace(string.Format("<{0}>", tag), string.Format("<{0}>", specField.LocalName));
            }
            else
            {
              // replace Name for corresponding
              // clientfield localname
              specField = fields.LookupByLocalName(tag);
              if (specField != null)
                expression = expression.Replace(string.Format("<{0}>", tag), string.Format("<{0}>", specField.Name));
            }
          }
        }
      }

      return expression;
    }

    public override string ToString()
    {
      // Produces "Name | expression" followed by " | field" for each mapped field.
      var retVal = Name + " | " + MappedExpression;

      foreach (var exp in MappedFields)
        retVal = retVal + " | " + exp;
      
      return retVal;
    }

    /// <summary>
    /// Validate contactperson function calls
    /// </summary>
    protected override bool ValidateMapppedField(ref string field)
    {
      // Any of field-13, field-14 or field-15 makes field-34 required; it is added once, and every
      // field is accepted.
      switch (field.ToLower())
      {
        case ("field-13"):
        case ("field-14"):
        case ("field-15"):
          if (!RequiredMappedFields.Contains("field-34"))
            RequiredMappedFields.Add("field-34");
          break;
      }
      
      return true; 
    }
  }
}
