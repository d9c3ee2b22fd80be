/*
 * Copies mapped values from a source XmlRecord onto one or more target records, pair by pair, with
 * virtual hooks for subclasses. UpdateRecords calls UpdateRecord for each target, which runs
 * BeforeUpdateRecord, then UpdateField for every pair in list order, then AfterUpdateRecord.
 * UpdateField writes only when CompareValues reports a difference, and an empty source value is
 * written only if UpdateFieldWithEmpty agrees, which by default returns the UpdateWithEmpty flag.
 */
using System.Collections.Generic;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Data
{
    public class DataProcessor
    {
        // Field(s)
        protected bool _updateWithEmpty;

        // Constructor(s)
        protected DataProcessor()
        { }

        // Propertie(s)
        public bool UpdateWithEmpty
        {
            get
            {
                return _updateWithEmpty;
            }
            set
            {
                _updateWithEmpty = value;
            }
        }

        // Method(s)
        protected virtual void AfterUpdateRecord(List<DataFieldPair> fieldPairs, XmlRecord sourceRecord, XmlRecord targetRecord)
        { }

        protected virtual void BeforeUpdateRecord(List<DataFieldPair> fieldPairs, XmlRecord sourceRecord, XmlRecord targetRecord)
        { }

        /// <summary>
        /// The default comparison is culture-sensitive and case-sensitive, so "abc" against "ABC"
        /// counts as a difference and triggers a write; override to compare differently per pair.
        /// </summary>
        protected virtual int CompareValues(DataFieldPair fieldPair, string sourceValue, string targetValue)
        {
            return string.Compare(sourceValue, targetValue);
        }

        protected virtual void FieldNotUpdated(string field, XmlRecord targetRecord)
        { }

        protected virtual void FieldUpdated(string field, XmlRecord targetRecord, string oldValue, string newValue)
        { }

        protected void UpdateField(DataFieldPair fieldPair, XmlRecord sourceRecord, XmlRecord targetRecord)
        {
            // The source side is evaluated through the pair's ConfigField mapping, while the
            // target side is read as a plain field; a null result on either side becomes an empty
            // string.
            string sourceValue = sourceRecord.GetMappedValue(fieldPair.SourceField, string.Empty);
            string targetValue = targetRecord.GetValue(fieldPair.TargetField, string.Empty);

            if (CompareValues(fieldPair, sourceValue, targetValue) != 0)
            {
                bool updateWithEmpty = false;

                // Example: source "" and target "x" differ, but "" is written only when
                // UpdateFieldWithEmpty returns true; otherwise FieldNotUpdated is reported and the
                // target keeps "x".
                if (string.IsNullOrEmpty(sourceValue))
                    updateWithEmpty = UpdateFieldWithEmpty(fieldPair, sourceRecord, targetRecord);

                if (!string.IsNullOrEmpty(sourceValue) || updateWithEmpty)
                {
                    targetRecord.SetValue(fieldPair.TargetField, sourceValue);
                    // The hook gets the target's previous value and the source value just set.
                    FieldUpdated(fieldPair.TargetField, targetRecord, targetValue, sourceValue);
                }
                else
                    FieldNotUpdated(fieldPair.TargetField, targetRecord);
            }
            else
                FieldNotUpdated(fieldPair.TargetField, targetRecord);
        }

        protected virtual bool UpdateFieldWithEmpty(DataFieldPair fieldPair, XmlRecord sourceRecord, XmlRecord targetRecord)
        {
            return _updateWithEmpty;
        }

        protected void UpdateRecord(List<DataFieldPair> fieldPairs, XmlRecord sourceRecord, XmlRecord targetRecord)
        {
            BeforeUpdateRecord(fieldPairs, sourceRecord, targetRecord);

            foreach (DataFieldPair fieldPair in fieldPairs)
                UpdateField(fieldPair, sourceRecord, targetRecord);

            AfterUpdateRecord(fieldPairs, sourceRecord, targetRecord);
        }

        /// <summary>
        /// Every target receives the same source values, applied in list order.
        /// </summary>
        protected void UpdateRecords(List<DataFieldPair> fieldPairs, XmlRecord sourceRecord, List<XmlRecord> targetRecords)
        {
            foreach (XmlRecord targetRecord in targetRecords)
                UpdateRecord(fieldPairs, sourceRecord, targetRecord);
        }
    }
}
