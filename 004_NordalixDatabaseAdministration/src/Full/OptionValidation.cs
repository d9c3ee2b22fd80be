/*
 * Binds the option validator to a Category and takes options from its locale strings. For a system
 * category, Category stays null, so Options is null and every check is skipped.
 */
using Nordalix.Database.Administration.Core;
namespace Nordalix.Database.Administration.Full {
  public class OptionValidation : OptionValidationBase {
    public OptionValidation(LocaleString option) {
      if (option == null) {
        throw new ArgumentRequiredException("option");
      }
      // Languages is not set on this path, so the language-based checks are skipped for a
      // validator built from a single option.
      if (!option.Category.IsSystem) {
        this.Category = option.Category;
        this.Option = option;
      }
    }
    public OptionValidation(Category category) {
      if (category == null) {
        throw new ArgumentRequiredException("category");
      }
      if (!category.IsSystem) {
        this.Languages = category.Database.Languages.ToArray();
        this.Category = category;
      }
    }
    protected Category Category { get; set; }
    protected override ILocaleString[] Options {
      get {
        if (this.Category != null) {
          // Each read builds a new array from the category's current locale strings.
          return this.Category.LocaleStrings.ToArray();
        } else {
          return null;
        }
      }
    }
  }
}
