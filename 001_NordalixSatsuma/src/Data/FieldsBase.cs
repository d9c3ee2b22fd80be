/*
 * List of IField with lookups by FieldType, FieldLabel or name; each Lookup scans in list order
 * and returns the first match or null, and each Contains is just a Lookup tested against null.
 */
using System;
using System.Collections.Generic;

namespace Nordalix.Satsuma.Data
{
    public abstract class FieldsBase : List<IField>
    {
        #region Constructors

        protected FieldsBase()
        { }

        #endregion Constructors

        #region Public Methods

        public bool Contains(FieldType type)
        {
            return (Lookup(type) != null);
        }

        public bool Contains(FieldLabel label)
        {
            return (Lookup(label) != null);
        }

        public bool Contains(string name)
        {
            // Uses LookupBy.Any, the same key Lookup(string) uses.
            return (Lookup(name, LookupBy.Any) != null);
        }

        public bool Contains(string name, LookupBy key)
        {
            return Lookup(name, key) != null;
        }

        // Return first field of a type
        public IField Lookup(FieldType type)
        {
            foreach (IField field in this)
                if (field.Type == type)
                    return field;

            return null;
        }

        // Return first field with matching label
        public IField Lookup(FieldLabel label)
        {
            foreach (IField field in this)
                if (field.Label == label)
                    return field;

            return null;
        }

        public IField Lookup(string name)
        {
            return Lookup(name, LookupBy.Any);
        }

        // Return first field where [name] match either id, field or display name
        public IField Lookup(string name, LookupBy key)
        {
            // Null or empty names never match.
            if (string.IsNullOrEmpty(name))
                return null;

            // Within one field, Id is tested before Name before DisplayName, only for flags set in
            // key, all ignoring case; because the scan goes field by field, an earlier field
            // matching by DisplayName wins over a later field matching by Id. E.g. with key
            // Id|Name and "code", the first field whose Id or Name is "CODE" in any case is
            // returned.
            foreach (IField field in this)
            {
                if ((key & LookupBy.Id) == LookupBy.Id && string.Compare(name, field.Id, true) == 0)
                    return field;
                else if ((key & LookupBy.Name) == LookupBy.Name && string.Compare(name, field.Name, true) == 0)
                    return field;
                else if ((key & LookupBy.DisplayName) == LookupBy.DisplayName && string.Compare(name, field.DisplayName, true) == 0)
                    return field;
            }

            return null;
        }

        #endregion Public Methods
    }
}
