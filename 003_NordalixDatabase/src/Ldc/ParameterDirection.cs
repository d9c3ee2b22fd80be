namespace Nordalix.Database.Ldc
{
    /// <summary>
    /// Represents the direction of a numeric or string stored procedure parameter.
    /// </summary>
    public enum ParameterDirection
    {
        /// <summary>
        /// Parameter follows ADO.NET-convention for input only parameters.
        /// </summary>
        In = 0,

        /// <summary>
        /// Parameter follows ADO.NET-convention for in/out parameters.
        /// </summary>
        InOut = 1
    }
}
