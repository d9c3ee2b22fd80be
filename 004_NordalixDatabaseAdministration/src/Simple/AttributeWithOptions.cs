/*
 * An attribute whose value is one option from its metadata's option list. Value accepts an option
 * object, or anything the options can look up; values that do not resolve are ignored and leave
 * IsDirty unchanged.
 */
using System;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;
namespace Nordalix.Database.Administration.Simple {
  [DataContract(IsReference=true)]
  public class AttributeWithOptions : Core.Attribute {
    internal AttributeWithOptions(AttributeMetadata metadata, AttributeMetadataOption option)
        : base(metadata) {
      _value = option;
    }
    public override object Value {
      get {
        return _value;
      }
      set {
        // Change notifications fire even when the value is rejected, so listeners see
        // BeforeChange, the metadata name and Value on every assignment.
        NotifyPropertyChanged("BeforeChange");
        if (value is AttributeMetadataOption) {
          if (Metadata.Options.IsValidOption((AttributeMetadataOption)value)) {
            _value = (AttributeMetadataOption)value;
            IsDirty = true;
          }
        } else if (Metadata.Options.Lookup(value) != null) {
          _value = Metadata.Options.Lookup(value);
          IsDirty = true;
        }
        NotifyPropertyChanged(Metadata.Name);
        NotifyPropertyChanged("Value");
      }
    }
    public override string ToString() {
      if (_value == null) {
        return string.Empty;
      }
      else {
        // The text is the option's own Value, not the option object.
        return (_value as AttributeMetadataOption).Value.ToString();
      }
    }
  }
}
