/*
 * Abstract record that compares and hashes by Id ignoring case, and offers typed reads and
 * change-tracked writes over a field store subclasses supply through GetValue, SetValue and
 * RemoveValue. GetMappedValue builds a value for a ConfigField by substituting field values into
 * its MappedExpression and evaluating it with Script.Evaluate, keeping raw values and evaluated
 * results in two caches. Each write or removal that changes something through SetValue,
 * RemoveValue or their Discreet variants clears all evaluated results and that field's raw value,
 * so the next mapped read re-evaluates; the Discreet variants skip the IsReadOnly check and leave
 * IsModified alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Utility.Core;
using Nordalix.Satsuma.Utility;

namespace Nordalix.Satsuma.Data
{
    public abstract class DataRecord : IComparable
    {
        // Field(s)
        protected static readonly log4net.ILog Log = ClientLog.GetLog(MethodBase.GetCurrentMethod().DeclaringType);
        protected TableType _type;
        /// <summary>
        /// Evaluated results keyed by ConfigField.Name as given; cleared whole on any change,
        /// because any result may depend on the changed field.
        /// </summary>
        private readonly Dictionary<string, object> _mappedValueCache = new Dictionary<string, object>();
        /// <summary>
        /// Raw field values keyed by lower-cased field name, filled lazily by GetMappedValue; a
        /// cached null is read back as an empty string.
        /// </summary>
        private readonly Dictionary<string, object> _valueCache = new Dictionary<string, object>();

        #region Constructors

        protected DataRecord()
        { }

        #endregion Constructors

        #region Properties

        public abstract string Id { get; }

        public virtual bool IsModified { get; set; }

        public virtual bool IsNew { get; set; }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        public virtual string Key
        {
            get { return string.Empty; }
        }

        public virtual int NumberOfChildren
        {
            get { return 0; }
        }

        public virtual string ParentId
        {
            get { return string.Empty; }
        }

        public TableType Type
        {
            get { return _type; }
        }

        #endregion Properties

        #region Public Methods

        public int CompareTo(object obj)
        {
            if (obj == null || !(obj is DataRecord))
                return -1;

            // Argument order is reversed: obj's Id is compared with this Id, so a record with Id
            // "a" compared to one with Id "b" returns a positive number; a null or non-record obj
            // gives -1.
            return string.Compare((obj as DataRecord).Id, Id, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is DataRecord))
                return false;

            return string.Compare((obj as DataRecord).Id, Id, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive ordinal rule as Equals, so records equal by Id hash
            // alike.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Id);
        }

        public virtual object GetMappedValue(ConfigField field)
        {
            StringCollection cacheLog = new StringCollection();

            if (field == null)
                throw new Exception("The [field] parameter cannot be null.");

            string script = string.Empty;
            int length = 0;
            int cacheMissCount = 0;

            try
            {
                // Shortcut for a field mapped to exactly one source field with no evaluation: its
                // raw value is returned directly, bypassing both caches and the all-empty null
                // return below.
                if (field.IsEvaluationRequired == false && field.MappedFields.Count == 1)
                    return GetValue(field.MappedFields[0]);

                script = field.MappedExpression;

                if (field.MappedFields != null && field.MappedFields.Count > 0)
                {
                    foreach (string mappedField in field.MappedFields)
                    {
                        // Raw values are fetched and cached under the lower-cased name, while the
                        // placeholder replaced below keeps the name's original casing.
                        string mappedFieldKey = mappedField.ToLower();

                        if (!_valueCache.ContainsKey(mappedFieldKey))
                        {
                            _valueCache.Add(mappedFieldKey, GetValue(mappedFieldKey));
                            // A miss means a value was freshly read, which forces re-evaluation
                            // further down even if a result for this field is already cached.
                            cacheMissCount++;
                        }

                        object cacheValue = _valueCache[mappedFieldKey];

                        string fieldValue = cacheValue != null ? cacheValue.ToString() : string.Empty;
                        length += fieldValue.Length;
                        cacheLog.Add(string.Format("[{0}={1}]", mappedField, fieldValue));

                        // Embedded double quotes are doubled before substitution, so a value a"b
                        // enters the expression as a""b.
                        if (fieldValue.Contains("\""))
                            fieldValue = fieldValue.Replace("\"", "\"\"");

                        // Every <FieldName> placeholder is replaced; e.g. expression <First>
                        // <Last> with First=Ann and Last=Lee becomes Ann Lee before evaluation.
                        script = script.Replace(string.Format("<{0}>", mappedField), fieldValue);
                    }

                    // When every mapped field is null or empty the combined length is 0, and null
                    // is returned without evaluating or caching anything.
                    if (length == 0)
                        return null;
                }

                // Evaluates when a raw value was just read or this field name has no result yet;
                // otherwise the cached result is reused until a set or remove clears it.
                if (cacheMissCount > 0 || !_mappedValueCache.ContainsKey(field.Name))
                {
                    object value = Script.Evaluate(script);

                    if (!_mappedValueCache.ContainsKey(field.Name))
                        _mappedValueCache.Add(field.Name, value);
                    else
                        _mappedValueCache[field.Name] = value;
                }

                return _mappedValueCache[field.Name];
            }
            catch (Exception exc)
            {
                // Any failure, from GetValue or Script.Evaluate alike, is logged, passed to
                // OnMappedValueError with the collected [name=value] entries, and rethrown with a
                // message from LanguageBundle.
                Log.ErrorFormat("Failed to get mapped value. [field={0}, expression={1}]\n{2}", field.Name, script, exc.Message);
                OnMappedValueError(field, cacheLog);

                throw new Exception(LanguageBundle.GetString("Error.GetMappedValueFailed", new string[] { field.Name, script }));
            }
        }

        public string GetMappedValue(ConfigField field, string defaultValue)
        {
            object value = GetMappedValue(field);
            // A null result, including the all-empty case, yields defaultValue.
            return value == null ? defaultValue : value.ToString();
        }

        #region GetValue Method

        public virtual string GetValue(string field, string defaultValue)
        {
            object value = GetValue(field);
            return (value == null) ? defaultValue : value.ToString();
        }

        public virtual int GetValue(string field, int defaultValue)
        {
            object value = GetValue(field);
            int realValue;

            // Null or non-integer values fall back to defaultValue; e.g. "12" gives 12, while
            // "1.5" gives the default.
            if ((value != null) && int.TryParse(value.ToString(), out realValue))
                return realValue;
            else
                return defaultValue;
        }

        public virtual bool GetValue(string field, bool defaultValue)
        {
            // Reads through the int overload: "0" is false, any other integer is true, and
            // non-integer text such as "true" returns defaultValue.
            return GetValue(field, defaultValue ? 1 : 0) != 0;
        }

        public abstract object GetValue(string field);

        #endregion GetValue

        public virtual bool IsChild(DataRecord record)
        {
            // True when the given record names this record as its parent; a null record or one
            // with an empty ParentId is never a child.
            if (record == null || string.IsNullOrEmpty(record.ParentId))
                return false;

            return (string.Compare(Id, record.ParentId, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public virtual bool IsParent(DataRecord record)
        {
            // True when this record's ParentId matches the given record's Id, ignoring case; an
            // empty ParentId never matches.
            if (record == null || string.IsNullOrEmpty(ParentId))
                return false;

            return (string.Compare(ParentId, record.Id, StringComparison.OrdinalIgnoreCase) == 0);
        }

        protected virtual void OnMappedValueError(ConfigField field, StringCollection logCache)
        { }

        public void RemoveValue(string field)
        {
            // Read-only records ignore removals; a removal that happens marks the record modified
            // and drops cached values so mapped reads see the change.
            if (!IsReadOnly)
            {
                bool valueRemoved;
                RemoveValue(field, out valueRemoved);

                if (valueRemoved)
                {
                    IsModified = true;
                    _mappedValueCache.Clear();

                    if (_valueCache.ContainsKey(field.ToLower()))
                        _valueCache.Remove(field.ToLower());
                }
            }
        }

        public void RemoveValueDiscreet(string field)
        {
            // Same cache clearing as RemoveValue, but ignores IsReadOnly and leaves IsModified
            // untouched.
            bool valueRemoved;
            RemoveValue(field, out valueRemoved);

            if (valueRemoved)
            {
                _mappedValueCache.Clear();
                if (_valueCache.ContainsKey(field.ToLower()))
                    _valueCache.Remove(field.ToLower());
            }
        }

        protected abstract void RemoveValue(string field, out bool valueRemoved);

        public void SetValue(string field, object value)
        {
            if (!IsReadOnly)
            {
                bool valueModified;
                // Only a write the subclass reports as a change sets IsModified and clears caches;
                // writing the same value again does nothing here.
                SetValue(field, value, out valueModified);

                if (valueModified)
                {
                    IsModified = true;
                    _mappedValueCache.Clear();

                    if (_valueCache.ContainsKey(field.ToLower()))
                        _valueCache.Remove(field.ToLower());
                }
            }
        }

        public void SetValueDiscreet(string field, object value)
        {
            bool valueModified;
            // Writes even on read-only records and without setting IsModified, but still clears
            // the caches so mapped values are recomputed.
            SetValue(field, value, out valueModified);

            if (valueModified)
            {
                _mappedValueCache.Clear();
                if (_valueCache.ContainsKey(field.ToLower()))
                    _valueCache.Remove(field.ToLower());
            }
        }

        protected abstract void SetValue(string field, object value, out bool valueModified);

        #endregion Public Methods
    }
}
