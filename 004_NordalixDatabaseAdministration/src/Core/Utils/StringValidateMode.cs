namespace Nordalix.Database.Administration.Core.Utils
{
    /// <summary>
    /// Whether the characters of a range are the valid ones or the invalid ones.
    /// </summary>
    public enum StringValidateMode
    {
        RangeIsValid,
        RangeIsInvalid
    }
}
