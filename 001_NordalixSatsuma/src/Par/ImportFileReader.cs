namespace Nordalix.Satsuma.Par
{
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using Nordalix.Satsuma.Data;
  using Nordalix.Satsuma.Par.Specification;
  using Nordalix.Satsuma.Utility;

  /// <summary>
  /// Reads the BIP import-file.
  /// </summary>
  public class ImportFileReader : TextFileReader
  {
    #region Statics
    /// <summary>
    /// The logger.
    /// </summary>
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #endregion // Statics

    #region Fields
    /// <summary>
    /// Indicates whether to cancel.
    /// </summary>
    private bool _cancel;

    /// <summary>
    /// The number of lines counter.
    /// </summary>
    private int _count;

    /// <summary>
    /// Indicates whether to keep count of rowtypes.
    /// </summary>
    private bool _keepRowTypeCount;

    /// <summary>
    /// Contains numeric fields.
    /// </summary>
    private List<int> _numericFields;

    /// <summary>
    /// The counts of each row types.
    /// </summary>
    private Dictionary<string, int> _rowTypeCount;

    /// <summary>
    /// The specificatin fields.
    /// </summary>
    private SpecFields _specFields;
    #endregion Fields

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="ImportFileReader"/> class.
    /// </summary>
    public ImportFileReader()
    {
      _numericFields = new List<int>();
      _rowTypeCount = new Dictionary<string, int>();
      _specFields = Specification.Specification.GetInputFields();
    }
    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether the read process should cancel.
    /// </summary>
    /// <value><c>true</c> if read process should cancel; otherwise, <c>false</c>.</value>
    public bool Cancel
    {
      set { _cancel = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether count of different row types should be kept.
    /// </summary>
    /// <value><c>true</c> if keep row type count; otherwise, <c>false</c>.</value>
    public bool KeepRowTypeCount
    {
      get { return _keepRowTypeCount; }
      set { _keepRowTypeCount = value; }
    }

    /// <summary>
    /// Gets the row type counts.
    /// </summary>
    /// <value>The row type counts.</value>
    public Dictionary<string, int> RowTypeCounts
    {
      get { return _rowTypeCount; }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Returns the proper column name.
    /// </summary>
    /// <param name="column">The column name.</param>
    /// <param name="index">The zero bases column index.</param>
    /// <returns>The proper column name.</returns>
    protected override string GetColumnName(string column, int index)
    {
      string columnName = string.Format("field-{0}", index.ToString());
      SpecField spec = _specFields.Lookup(columnName);

      if (spec != null && spec.DataType != SpecDataType.String)
      {
          _numericFields.Add(index);
      }

      return columnName;
    }

    /// <summary>
    /// Called when a line have been loaded from the file.
    /// Use this method to count the lines or cancel a process.
    /// </summary>
    /// <param name="row">The line.</param>
    /// <param name="cancel">Indicates whether to cancel the read process.</param>
    protected override void LineLoaded(XmlElement row, ref bool cancel)
    {
      _count++;

      if (_count % 500 == 0)
      {
        _log.Debug(string.Format("Loaded {0:#,0} lines.", _count));
      }

      if (_cancel)
      {
        cancel = _cancel;
      }
    }

    /// <summary>
    /// Parses the value if necessary before inserting it to the row.
    /// </summary>
    /// <param name="index">The column index
    /// (starting from 0 and excluding hidden columns).</param>
    /// <param name="column">The column name.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    protected override string ParseValue(int index, string column, string value)
    {
      if (_keepRowTypeCount && 2 == index)
      {
        if (_rowTypeCount.ContainsKey(value))
        {
          _rowTypeCount[value] = _rowTypeCount[value] + 1;
        }
        else
        {
          _rowTypeCount.Add(value, 1);
        }
      }

      // Format the '0' values to an empty string.
      if (string.Compare("0", value, true) == 0)
      {
        if (_numericFields.Contains(index))
        {
          // The column's "data-type" is numeric => the value '0' means no value.
          // Replace this with an empty string.
          return string.Empty;
        }
      }

      return value;
    }

    /// <summary>
    /// Reads the file to an Xml-file.
    /// </summary>
    /// <returns>
    /// The number of loaded lines.
    /// </returns>
    public override int Read()
    {
      _log.Debug(string.Format("Loading the file [{0}].", Filename));
      _count = 0;
      _rowTypeCount.Clear();
      base.Read();
      _log.Debug(string.Format("Loading {0:#,0} lines completed.", _count));
      return _count;
    }

    #endregion Methods
  }
}
