namespace Nordalix.Database.Ldc
{
    /// <summary>
    /// Determines the way that database updates are executed.
    /// </summary>
    public enum UpdateMode
    {
        /// <summary>
        /// Executes all external entities (for example RD items) synchronously while
        /// executing queries.
        /// </summary>
        Direct = 0,

        /// <summary>
        /// Executes all external entities (for example RD items) in batch after the
        /// queries have finished
        /// </summary>
        Batch = 1,

        /// <summary>
        /// Executes all external entities (for example RD items) asynchronously while
        /// executing queries.
        /// </summary>
        DirectAsync = 2,

        /// <summary>
        /// Executes all external entities (for example RD items) in batch after the
        /// queries have finished
        /// </summary>
        BatchAsync = 3
    }
}
