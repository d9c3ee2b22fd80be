/*
 * Orders XmlRecord subclasses ignoring case, by one field, by several fields in turn, or by the
 * mapped value of a ConfigField, whichever the constructor received. Null records sort before
 * non-null ones, and two nulls are equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Utility;

namespace Nordalix.Satsuma.Data
{
    public class XmlRecordComparer<T> : IComparer<T> where T : XmlRecord
    {
        #region Fields

        private ConfigField _configField;
        private string[] _fields;
        private string _field = string.Empty;

        #endregion Fields

        #region Constructors

        public XmlRecordComparer(string field)
        {
            if (string.IsNullOrEmpty(field))
                throw new ArgumentException();

            _field = field;
        }

        public XmlRecordComparer(string[] fields)
        {
            if (fields == null)
                throw new ArgumentException();

            _fields = fields;
        }

        public XmlRecordComparer(ConfigField configField)
        {
            if (configField == null)
                throw new ArgumentException();

            _configField = configField;
        }

        #endregion Constructors

        #region Public Methods

        public int Compare(T x, T y)
        {
            if (x == null)
               return y == null ? 0 : -1;
            
            if (y == null)
               return 1;

            // Mapped values come from GetMappedValue, so a failing expression throws out of
            // Compare, and null results compare as empty.
            if (_configField != null)                
               return string.Compare(
                   x.GetMappedValue(_configField, string.Empty), 
                   y.GetMappedValue(_configField, string.Empty), true);
            
            if (_fields != null)
            {
               if (_fields.Length > 0)
               {
                   // Fields are tried in order and the first non-zero result decides, e.g. {Last,
                   // First} puts Lee Ann before Lee Bob; an empty array makes every pair equal.
                   foreach (string field in _fields)
                   {
                       int result = string.Compare(x.GetValue(field, string.Empty), y.GetValue(field, string.Empty), true);

                       if (result != 0)
                           return result;
                   }
               }
                
               return 0;
            }

            // A missing attribute compares as an empty string.
            return string.Compare(x.GetValue(_field, string.Empty), y.GetValue(_field, string.Empty), true);
        }

        #endregion Public Methods
    }
}
