namespace Nordalix.Satsuma.Par.Specification
{
  /// <summary>
  /// The values of the datatype attribute in the field specification (variant type codes, as
  /// <see cref="Nordalix.Satsuma.Data.DataType"/>).
  /// </summary>
  public static class SpecDataType
  {
    public const int String = 8;
  }
}
