/*
 * Reads a delimited text file, decoded as ISO-8859-1, into a DataTable or an XmlDocument of
 * datarow elements, chosen by OutputFormat, and exposes the result through Output. Read opens the
 * file and dispatches to ReadToDataTable or ReadToXml; both name columns from the first line,
 * split each later non-blank line on the delimiter and pass every value through an overridable
 * ParseValue. LineLoaded hooks run after each row is added and can set cancel to stop reading.
 * Output is replaced only by a completed read; a missing file returns 0 and leaves it as it was.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Data;
using System.Xml;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Data
{
    public class TextFileReader
    {
        // Field(s)
        private object _output;
        /// <summary>
        /// Read produces output only for Xml or DataTable; any other value reads nothing and
        /// returns 0 rows.
        /// </summary>
        private ReaderOutputFormat _outputFormat;
        private char _columnDelimiter = '\t';
        private string _filename = string.Empty;
        /// <summary>
        /// When true the first line only names the columns; when false it still names them but is
        /// also loaded as the first data row.
        /// </summary>
        private bool _hasHeaders = true;

        // Constructor(s)
        public TextFileReader()
        { }

        public TextFileReader(string filename)
        {
            _filename = filename;
        }

        public TextFileReader(string filename, char columnDelimiter)
        {
            _filename = filename;
            _columnDelimiter = columnDelimiter;
        }

        public TextFileReader(string filename, char columnDelimiter, ReaderOutputFormat outputFormat)
        {
            _filename = filename;
            _columnDelimiter = columnDelimiter;
            _outputFormat = outputFormat;
        }

        // Propertie(s)
        public char ColumnDelimiter
        {
            get
            {
                return _columnDelimiter;
            }
            set
            {
                _columnDelimiter = value;
            }
        }

        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                _filename = value;
            }
        }

        public bool HasHeaders
        {
            get
            {
                return _hasHeaders;
            }
            set
            {
                _hasHeaders = value;
            }
        }

        public object Output
        {
            get
            {
                return _output;
            }
        }

        public ReaderOutputFormat OutputFormat
        {
            get
            {
                return _outputFormat;
            }
            set
            {
                _outputFormat = value;
            }
        }

        // Method(s)
        protected virtual string GetColumnName(string name, int index)
        {
            // Blank header cells are named by their 1-based position, e.g. an empty third cell
            // becomes column "3".
            return string.IsNullOrEmpty(name) ? index.ToString() : name;
        }

        /// <summary>
        /// Runs after the row has been added to the table; setting cancel to true stops the loop
        /// before the next line.
        /// </summary>
        protected virtual void LineLoaded(DataRow row, ref bool cancel)
        { }

        protected virtual void LineLoaded(XmlElement element, ref bool cancel)
        { }

        /// <summary>
        /// Per-value hook for the XML path, given the 1-based column index and column name;
        /// returning null or empty omits the attribute.
        /// </summary>
        protected virtual string ParseValue(int index, string column, string value)
        {
            return value;
        }

        /// <summary>
        /// Per-value hook for the DataTable path; a null return leaves the cell at the column's
        /// DefaultValue.
        /// </summary>
        protected virtual object ParseValue(DataColumn column, object value)
        {
            if (value != null)
            {
                if (typeof(int) == column.DataType)
                {
                    try
                    {
                        // Text Convert.ToInt32 cannot parse becomes null, so the cell keeps its
                        // default.
                        value = Convert.ToInt32(value, CultureInfo.CurrentCulture);
                    }
                    catch
                    {
                        value = null;
                    }
                }
                else if (typeof(string) == column.DataType)
                {
                    string lowerCaseColumnName = column.ColumnName.ToLower();

                    // Columns named field-27 or field-28, in any case, keep only text
                    // Globals.IsNumeric accepts; anything else ends up as an empty string.
                    if (lowerCaseColumnName == "field-27" || lowerCaseColumnName == "field-28")
                    {
                        if (!Globals.IsNumeric(value.ToString()))
                            value = null;
                    }
                    
                    if (value == null)
                        value = "";

					// With MaxLength 0 or more, an over-long value is trimmed and cut to that
					// length, e.g. MaxLength 3 and " abcd " gives "abc"; values within the limit
					// stay untrimmed. The default MaxLength of -1 skips this.
					if (column.MaxLength >= 0 && value.ToString().Trim().Length > column.MaxLength)
						value = value.ToString().Trim().Substring(0, column.MaxLength);

                    // An exact "0" in a string column is stored as empty; "00" or " 0" is kept.
                    if (string.Compare(value.ToString(), "0") == 0)
                        value = "";
				}
            }
            return value;
        }

        public virtual int Read()
        {
            int rows = 0;

            if (!File.Exists(_filename))
                return 0;

            StreamReader reader = null;

            try
            {
                // ISO-8859-1 maps every byte to one character, so any byte sequence decodes
                // without error.
                reader = new StreamReader(_filename, Encoding.GetEncoding("ISO-8859-1"));

                switch (_outputFormat)
                {
                    case ReaderOutputFormat.Xml:
                        rows = ReadToXml(reader);
                        break;

                    case ReaderOutputFormat.DataTable:
                        rows = ReadToDataTable(reader);
                        break;
                }
            }
            finally
            {
                // The reader is closed even when parsing or a hook throws.
                if (reader != null)
                    reader.Close();
            }

            return rows;
        }

        protected int ReadToDataTable(StreamReader reader)
        {
            DataTable table = new DataTable();
            string[] values = null;
            // True only without headers, making the loop take the already-read first line as its
            // first data row.
            bool isFirstLine = !_hasHeaders;
            bool cancel = false;

            // An empty file yields one column named "1" and no rows.
            string firstLine = reader.ReadLine() ?? string.Empty;
            values = firstLine.Split(new char[] { _columnDelimiter });

            for (int index = 0; index < values.Length; index++)
            {
                // Names use 1-based positions for blanks, and SetColumnAttributes then sets the
                // column's type and limits; a repeated header name makes Columns.Add throw.
                DataColumn column = new DataColumn(GetColumnName(values[index], index + 1));
                SetColumnAttributes(column, index + 1);
                table.Columns.Add(column);
            }

            // The first pass may run even at end of stream, so a headerless one-line file still
            // loads its line.
            while ((isFirstLine || !reader.EndOfStream) && !cancel)
            {
                string textRow = null;
                if (isFirstLine)
                {
                    isFirstLine = false;
                    textRow = firstLine;
                }
                else
                    textRow = reader.ReadLine();
                // Blank or whitespace-only lines are skipped and not counted.
                if (string.IsNullOrWhiteSpace(textRow))
                    continue;
                
                values = textRow.Split(new char[] { _columnDelimiter });                
                DataRow row = table.NewRow();

                foreach (DataColumn column in table.Columns)
                {
                    // Values beyond the column count are ignored, and missing trailing values
                    // reach ParseValue as null.
                    object value = ParseValue(column, column.Ordinal < values.Length ? values[column.Ordinal] : null);

                    if (value != null)
                        row[column.Ordinal] = value;
                }

                table.Rows.Add(row);
                // The row is already in the table when the hook runs, so cancelling keeps it.
                LineLoaded(row, ref cancel);
            }

            _output = table;
            return table.Rows.Count;
        }

        protected int ReadToXml(StreamReader reader)
        {
            XmlDocument document = new XmlDocument();
            XmlNode dataRows = null;
            StringCollection columns = new StringCollection();
            string[] values = null;
            bool isFirstLine = !_hasHeaders;
            bool cancel = false;

            // All rows are appended under the single datarows root element.
            document.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><datarows/>");
            dataRows = document.SelectSingleNode("/datarows");

            string firstLine = reader.ReadLine() ?? string.Empty;
            values = firstLine.Split(new char[] { _columnDelimiter });

            // Repeated names are not rejected here; when both have values, the later column
            // overwrites the earlier attribute.
            for (int index = 0; index < values.Length; index++)
                columns.Add(GetColumnName(values[index], index + 1));

            while ((isFirstLine || !reader.EndOfStream) && !cancel)
            {
                string textRow = null;
                if (isFirstLine)
                {
                    isFirstLine = false;
                    textRow = firstLine;
                }
                else
                    textRow =  reader.ReadLine();
                if (string.IsNullOrWhiteSpace(textRow))
                    continue;

                values = textRow.Split(new char[] { _columnDelimiter });
                XmlElement dataRow = document.CreateElement("datarow");

                for (int index = 0; index < columns.Count; index++)
                {
                    // Missing trailing values become empty strings; values beyond the column count
                    // are ignored.
                    string value = ParseValue(index + 1, columns[index], index < values.Length ? values[index] : string.Empty);

                    // Empty values produce no attribute, and names pass through
                    // XmlConvert.EncodeLocalName so they are valid attribute names, e.g. column
                    // "1" becomes "_x0031_".
                    if (!string.IsNullOrEmpty(value))
                        dataRow.SetAttribute(XmlConvert.EncodeLocalName(columns[index]), value);
                }

                dataRows.AppendChild(dataRow);
                LineLoaded(dataRow, ref cancel);
            }

            _output = document;
            // Counts every appended datarow, including ones left with no attributes.
            return dataRows.ChildNodes.Count;
        }

        /// <summary>
        /// Every DataTable column becomes a non-null string of unlimited length defaulting to "";
        /// override to make columns int or set MaxLength, which ParseValue then applies.
        /// </summary>
        protected virtual void SetColumnAttributes(DataColumn column, int index)
        {
            column.DataType = typeof(string);
            column.MaxLength = -1;
            column.AllowDBNull = false;
            column.DefaultValue = "";
        }
    }
}
