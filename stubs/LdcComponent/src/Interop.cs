// Stands in for the data component's type-library enums (Nordalix.LDC.Interop) that the typed wrapper takes.
namespace Nordalix.LDC.Interop
{
    /// <summary>How a data batch runs its external entities; the stand-in has none, so every mode commits alike.</summary>
    public enum ldcUpdateModeEnum
    {
        ldcUpdateSynch = 0
    }

    /// <summary>Format of a stored procedure's data set.</summary>
    public enum ldcDatasetFormatEnum
    {
        ldcDatasetFormatEnum_XML = 2
    }
}
