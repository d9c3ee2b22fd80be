using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Nordalix.Satsuma.Par.Export
{
  /// <summary>
  /// One export mapping: a header and the CRM field (by display name) chosen for it.
  /// </summary>
  public partial class ExportFieldControl : UserControl
  {
    public static readonly DependencyProperty HeaderTextProperty =
      DependencyProperty.Register("HeaderText", typeof(string), typeof(ExportFieldControl));

    StringCollection _fieldItems = new StringCollection();

    public ExportFieldControl()
    {
      InitializeComponent();
      DataContext = this;
    }

    public string HeaderText
    {
      get { return (string)GetValue(HeaderTextProperty); }
      set { SetValue(HeaderTextProperty, value); }
    }

    /// <summary>
    /// The field names offered in the list.
    /// </summary>
    public StringCollection FieldItems
    {
      get { return _fieldItems; }
      set
      {
        _fieldItems = value ?? new StringCollection();
        FieldCombo.Items.Clear();
        foreach (var item in _fieldItems)
          FieldCombo.Items.Add(item);
      }
    }

    /// <summary>
    /// The chosen field name, empty when none; setting a name not in the list selects nothing.
    /// </summary>
    public string SelectedField
    {
      get { return FieldCombo.SelectedItem as string ?? string.Empty; }
      set { FieldCombo.SelectedItem = _fieldItems.Contains(value ?? string.Empty) ? value : null; }
    }
  }
}
