namespace Nordalix.Database.Administration.Core
{
    public class DataSourceIsNullException : NullStringException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DataSourceIsNullException"/> class.
        /// </summary>
        public DataSourceIsNullException() :
            base("datasource value")
        {
            
        }
    }
}
