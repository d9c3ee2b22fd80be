/*
 * Validates locale-string options within a category. An option's key must not duplicate another
 * option's key, or equal another option's string in any active language. An option's string in a
 * language must not duplicate another option's string, or equal another option's key. All
 * comparisons use the current culture and ignore case. Subclasses supply Options, and may set
 * Languages and Option. When Options is null every duplicate check is skipped, although a null
 * option argument still throws.
 */
using System;
using System.Linq;
using Nordalix.Database.Administration.Core;
namespace Nordalix.Database.Administration.Core {
  public abstract class OptionValidationBase : ValidationBase {
    /// <summary>
    /// The options compared against, supplied by the subclass; null means there is nothing to
    /// compare.
    /// </summary>
    protected abstract ILocaleString[] Options { get; }
    /// <summary>
    /// Provides the language codes used to fetch option strings. Key checks consider only active
    /// languages, but ValidateOption(option) and ValidateOption(string) visit every language.
    /// </summary>
    protected Language[] Languages { get; set; }
    /// <summary>
    /// The option being edited, if any. The string-based overloads use it to keep only its category
    /// and to leave it out. When it is null, they compare against every option.
    /// </summary>
    protected ILocaleString Option { get; set; }
    public void Validate(ILocaleString option) {
      if (option == null) {
        throw new ArgumentRequiredException("option");
      }
      if (this.Options != null) {
        // Keys are checked before strings, so a key clash is reported first.
        this.ValidateKey(option);
        this.ValidateOption(option);
      }
    }
    /// <summary>
    /// Checks every option's key, then every option's strings in the active languages only.
    /// </summary>
    public void ValidateAll() {
      if (this.Options != null) {
        this.ValidateAllKeys();
        this.ValidateAllOptions();
      }
    }
    public void ValidateAllKeys() {
      if (this.Options != null) {
        foreach (var option in this.Options) {
          this.ValidateKey(option);
        }
      }
    }
    public void ValidateAllOptions() {
      if (this.Options != null && this.Languages != null) {
        foreach (var language in this.Languages) {
          if (language.IsActive) {
            this.ValidateAllOptions(language);
          }
        }
      }
    }
    /// <summary>
    /// Each option is compared against the others in its own category; a null language skips the
    /// check.
    /// </summary>
    public void ValidateAllOptions(Language language) {
      if (this.Options != null && language != null) {
        foreach (var option in this.Options) {
          this.ValidateOption(option, language);
        }
      }
    }
    public void ValidateKey(ILocaleString option) {
      if (option == null) {
        throw new ArgumentRequiredException("option");
      }
      var optionArray = (ILocaleString[])null;
      if (this.Options != null) {
        optionArray = this.Options.Where(o => o.CategoryId == option.CategoryId && o.Id != option.Id).ToArray();
      }
      // A blank key is never reported, so several options may leave their key empty.
      if (optionArray != null && optionArray.Length > 0 && !string.IsNullOrWhiteSpace(option.Key)) {
        if (optionArray.Any(o => string.Compare(o.Key, option.Key, StringComparison.CurrentCultureIgnoreCase) == 0)) {
          throw new FieldOptionKeyAlreadyExistsException(option.Key);
        }
        if (this.Languages != null) {
          foreach (var language in this.Languages) {
            if (language.IsActive) {
              // For example, a key "red" is rejected when another option in the category has "Red"
              // as its string in an active language.
              if (optionArray.Any(o => string.Compare(option.Key, o.GetString(language.Code), StringComparison.CurrentCultureIgnoreCase) == 0)) {
                throw new FieldOptionKeyConflictsWithOptionStringException(option.Key, language.Name);
              }
            }
          }
        }
      }
    }
    public void ValidateKey(string key) {
      var optionArray = (ILocaleString[])null;
      // A blank key leaves optionArray null, so nothing is checked and no exception is thrown.
      if (!string.IsNullOrWhiteSpace(key) && this.Options != null) {
        if (this.Option != null) {
          optionArray = this.Options.Where(o => o.CategoryId == this.Option.CategoryId && o.Id != this.Option.Id).ToArray();
        } else {
          // Without an edited option, the key is compared against every option regardless of
          // category.
          optionArray = this.Options;
        }
      }
      if (optionArray != null && optionArray.Length > 0) {
        if (optionArray.Any(o => string.Compare(o.Key, key, StringComparison.CurrentCultureIgnoreCase) == 0)) {
          throw new FieldOptionKeyAlreadyExistsException(key);
        }
        if (this.Languages != null) {
          foreach (var language in this.Languages) {
            if (language.IsActive) {
              if (optionArray.Any(o => string.Compare(key, o.GetString(language.Code), StringComparison.CurrentCultureIgnoreCase) == 0)) {
                throw new FieldOptionKeyConflictsWithOptionStringException(key, language.Name);
              }
            }
          }
        }
      }
    }
    public void ValidateOption(ILocaleString option) {
      if (option == null) {
        throw new ArgumentRequiredException("option");
      }
      if (this.Options != null && this.Languages != null) {
        foreach (var language in this.Languages) {
          this.ValidateOption(option, language);
        }
      }
    }
    public void ValidateOption(ILocaleString option, Language language) {
      if (option == null) {
        throw new ArgumentRequiredException("option");
      }
      var optionArray = (ILocaleString[])null;
      // optionArray is only filled when language is non-null, which makes the later language.Code
      // reads valid.
      if (this.Options != null && language != null) {
        optionArray = this.Options.Where(o => o.CategoryId == option.CategoryId && o.Id != option.Id).ToArray();
      }
      if (optionArray != null && optionArray.Length > 0) {
        var optionString = option.GetString(language.Code);
        // A blank string is allowed freely in non-default languages. In the default language, only
        // one option may be blank: if option B already lacks a default string, a blank default
        // string on option A throws with an empty name.
        if (string.IsNullOrWhiteSpace(optionString)) {
          if (language.IsDefault) {
            if (optionArray.Any(o => string.IsNullOrWhiteSpace(o.GetString(language.Code)))) {
              throw new FieldOptionStringAlreadyExistsException(string.Empty, language.Name);
            }
          }
        } else {
          if (optionArray.Any(o => string.Compare(optionString, o.GetString(language.Code), StringComparison.CurrentCultureIgnoreCase) == 0)) {
            throw new FieldOptionStringAlreadyExistsException(optionString, language.Name);
          }
          // For example, the string "Blue" clashes with another option whose key is "blue".
          if (optionArray.Any(o => string.Compare(o.Key, optionString, StringComparison.CurrentCultureIgnoreCase) == 0)) {
            throw new FieldOptionStringConflictsWithOptionKeyStringException(optionString, language.Name);
          }
        }
      }
    }
    public void ValidateOption(string optionString) {
      if (this.Options != null && this.Languages != null) {
        foreach (var language in this.Languages) {
          this.ValidateOption(optionString, language);
        }
      }
    }
    /// <summary>
    /// Same rules as ValidateOption(option, language), but the scope comes from the Option property
    /// instead of an argument.
    /// </summary>
    public void ValidateOption(string optionString, Language language) {
      var optionArray = (ILocaleString[])null;
      if (this.Options != null && language != null) {
        if (this.Option != null) {
          optionArray = this.Options.Where(o => o.CategoryId == this.Option.CategoryId && o.Id != this.Option.Id).ToArray();
        } else {
          optionArray = this.Options;
        }
      }
      if (optionArray != null && optionArray.Length > 0) {
        if (string.IsNullOrWhiteSpace(optionString)) {
          if (language.IsDefault) {
            if (optionArray.Any(o => string.IsNullOrWhiteSpace(o.GetString(language.Code)))) {
              throw new FieldOptionStringAlreadyExistsException(string.Empty, language.Name);
            }
          }
        } else {
          if (optionArray.Any(o => string.Compare(optionString, o.GetString(language.Code), StringComparison.CurrentCultureIgnoreCase) == 0)) {
            throw new FieldOptionStringAlreadyExistsException(optionString, language.Name);
          }
          if (optionArray.Any(o => string.Compare(o.Key, optionString, StringComparison.CurrentCultureIgnoreCase) == 0)) {
            throw new FieldOptionStringConflictsWithOptionKeyStringException(optionString, language.Name);
          }
        }
      }
    }
  }
}
