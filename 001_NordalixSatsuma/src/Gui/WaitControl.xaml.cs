/*
 * WPF user control that binds to itself by setting DataContext to this, so its XAML can show the
 * WaitReason dependency property, and that merges the Blue theme into its resources.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Nordalix.Themes;

namespace Nordalix.Satsuma.Gui
{
    /// <summary>
    /// Interaction logic for WaitControl.xaml
    /// </summary>
    public partial class WaitControl : UserControl
    {
        protected static readonly DependencyProperty WaitReasonProperty =
            DependencyProperty.Register("WaitReason", typeof(String),
                                        typeof(WaitControl));

        public WaitControl()
        {
            InitializeComponent();
            DataContext = this;
            // Added after InitializeComponent, so the theme joins resources the XAML has already
            // loaded.
            Resources.MergedDictionaries.Add(NordalixTheme.Blue);
        }

        /// <summary>
        /// Set the wait reason text
        /// </summary>
        protected string WaitReason
        {
            get { return (string)GetValue(WaitReasonProperty); }
            set { SetValue(WaitReasonProperty, value); }
        }
    }
}
