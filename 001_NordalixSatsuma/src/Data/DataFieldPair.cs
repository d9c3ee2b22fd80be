/*
 * Pairs a configured source field with the name of a target field; DataProcessor.UpdateField reads
 * the source through GetMappedValue and writes the result to the named target field.
 */
using Nordalix.Satsuma.Client;

namespace Nordalix.Satsuma.Data
{
    public class DataFieldPair
    {
        // Field(s)
        protected ConfigField _sourceField;
        /// <summary>
        /// Starts as an empty string rather than null when the parameterless constructor is used.
        /// </summary>
        protected string _targetField = string.Empty;

        // Constructor(s)
        public DataFieldPair()
        { }

        public DataFieldPair(ConfigField sourceField, string targetField)
        {
            _sourceField = sourceField;
            _targetField = targetField;
        }

        // Propertie(s)
        public ConfigField SourceField
        {
            get
            {
                return _sourceField;
            }
            set
            {
                _sourceField = value;
            }
        }

        public string TargetField
        {
            get
            {
                return _targetField;
            }
            set
            {
                _targetField = value;
            }
        }
    }
}
