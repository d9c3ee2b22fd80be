/*
 * Supplies OptionValidationBase with the languages and a mutable list of locale-string options,
 * which Options exposes as an array snapshot. Both constructors reject null arguments with
 * ArgumentRequiredException. The list-taking constructor keeps the caller's list rather than a
 * copy, so changes made to it from outside show up in Options. Add rebuilds the list if a subclass
 * has set it to null.
 */
using System.Collections.Generic;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
    public class OptionValidation : OptionValidationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionValidation"/> class.
        /// </summary>
        /// <param name="languages"></param>
        public OptionValidation(Language[] languages)
        {
            if (languages == null)
            {
                throw new ArgumentRequiredException("languages");
            }

            this.Languages = languages;
            this.OptionList = new List<LocaleString>();
        }

        public OptionValidation(Language[] languages, List<LocaleString> options)
        {
            if (languages == null)
            {
                throw new ArgumentRequiredException("languages");
            }

            if (options == null)
            {
                throw new ArgumentRequiredException("options");
            }

            this.Languages = languages;
            this.OptionList = options;
        }

        protected List<LocaleString> OptionList { get; set; }

        protected override ILocaleString[] Options
        {
            get
            {
                if (this.OptionList != null)
                {
                    // ToArray returns a fresh array, so changes to that array do not reach
                    // OptionList.
                    return this.OptionList.ToArray();
                }

                // Reached only when a subclass has set OptionList to null.
                return null;
            }
        }

        public void Add(LocaleString option)
        {
            if (this.OptionList == null)
            {
                this.OptionList = new List<LocaleString>();
            }

            this.OptionList.Add(option);
        }

        public void Remove(LocaleString option)
        {
            if (this.OptionList != null)
            {
                // List.Remove takes out the first equal item and does nothing when there is no
                // match.
                this.OptionList.Remove(option);
            }
        }
    }
}
