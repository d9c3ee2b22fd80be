/*
 * Checks strings character by character against a set of inclusive character ranges that act
 * either as an allow list or as a block list. StringValidator fixes the mode when it is
 * constructed and stamps that mode onto every CharRange it creates, so the ranges and the
 * validator always agree. In allow mode a character passes if any range contains it; in block mode
 * it passes only if it lies outside every range. A string passes when each of its characters
 * passes, and ToString renders the ranges for error messages.
 */
namespace Nordalix.Database.Administration.Core.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class CharRange
    {
        /// <summary>
        /// Bounds are inclusive; equal bounds describe a single character, and reversed bounds are
        /// rejected.
        /// </summary>
        public CharRange(char lower, char upper, StringValidateMode mode)
        {
            if (upper < lower)
            {
                throw new ArgumentException("lower must be less or equal to upper.");
            }

            this.Lower = lower;
            this.Upper = upper;
            this.ValidateMode = mode;
        }

        public bool IsRange
        {
            get { return this.Lower != this.Upper; }
        }

        public char Lower { get; set; }

        public char Upper { get; set; }

        public StringValidateMode ValidateMode { get; private set; }
        
        public bool IsValid(char chr)
        {
            // In RangeIsInvalid mode the test is inverted, so a character passes only when it lies
            // outside this range.
            return this.ValidateMode == StringValidateMode.RangeIsValid
                ? chr >= this.Lower && chr <= this.Upper
                : chr < this.Lower || chr > this.Upper;
        }
    }

    public class StringValidator
    {
        private readonly List<CharRange> _ranges = new List<CharRange>();

        public StringValidator()
        {
            this.ValidateMode = StringValidateMode.RangeIsValid;
        }

        public StringValidator(StringValidateMode mode)
        {
            this.ValidateMode = mode;
        }

        public StringValidateMode ValidateMode { get; private set; }
        
        public void AddChar(char chr)
        {
            this.AddRange(chr, chr);
        }

        public void AddChars(params char[] chrs)
        {
            if (chrs == null
                || chrs.Length <= 0)
            {
                return;
            }

            foreach (char chr in chrs)
            {
                this.AddRange(chr, chr);
            }
        }

        public void AddRange(char lower, char upper)
        {
            // Single characters are stored as ranges whose bounds are equal, which is how ToString
            // later tells them apart.
            this._ranges.Add(new CharRange(lower, upper, this.ValidateMode));
        }

        public override string ToString()
        {
            // Real ranges come first, then single characters: AddRange('a','z') followed by
            // AddChar('_') renders as "a to z _".
            var ranges = this._ranges
                .Where(r => r.IsRange)
                .Select(range => string.Format("{0} to {1}", range.Lower, range.Upper))
                .ToList();

            ranges.AddRange(this._ranges
                .Where(r => !r.IsRange)
                .Select(range => range.Lower.ToString(CultureInfo.InvariantCulture)));

            return string.Join(" ", ranges.ToArray());
        }

        public bool Validate(char chr)
        {
            // All versus Any gives the right rule for each mode; with no ranges, RangeIsValid
            // rejects every character and RangeIsInvalid accepts every one.
            return this.ValidateMode == StringValidateMode.RangeIsInvalid ? this._ranges.All(r => r.IsValid(chr)) : this._ranges.Any(r => r.IsValid(chr));
        }

        public bool Validate(string value)
        {
            // An empty string passes, because All over no characters is true; a null value throws
            // NullReferenceException.
            return value.ToCharArray().All(c => this.Validate(c));
        }
    }
}
