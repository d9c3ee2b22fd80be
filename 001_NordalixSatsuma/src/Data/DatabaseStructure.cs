/*
 * Abstract root whose subclasses expose the TablesBase collection of tables.
 */
namespace Nordalix.Satsuma.Data
{
    public abstract class DatabaseStructure
    {
        // Constructor
        protected DatabaseStructure()
        {}

        // Propertie(s)
        public abstract TablesBase Tables
        {
            get;
        }
    }
}
