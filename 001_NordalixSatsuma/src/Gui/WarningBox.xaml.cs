/*
 * WPF user control showing a message and a button whose texts come from the MessageText and
 * ButtonText dependency properties, bound through a DataContext set to the control itself. A click
 * on the inner button becomes the ButtonClick routed event, which bubbles up the element tree so
 * ancestors can handle it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Nordalix.Satsuma.Gui
{
    /// <summary>
    /// Interaction logic for WarningBox.xaml
    /// </summary>
    public partial class WarningBox : UserControl
    {
        /// <summary>
        /// Bubble routing lets any ancestor handle ButtonClick through AddHandler without a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent ButtonClickEvent =
           EventManager.RegisterRoutedEvent("ButtonClick", RoutingStrategy.Bubble,
               typeof(RoutedEventHandler), typeof(WarningBox));

        public static readonly DependencyProperty MessageTextProperty =
           DependencyProperty.Register("MessageText", typeof(String),
                                       typeof(WarningBox));

        public static readonly DependencyProperty ButtonTextProperty =
           DependencyProperty.Register("ButtonText", typeof(String),
                                       typeof(WarningBox));

        public WarningBox()
        {
            this.InitializeComponent();

            this.DataContext = this;
        }

        // Provide CLR accessors for the event
        public event RoutedEventHandler ButtonClick
        {
            // The CLR event just forwards to the routed event, so handlers added either way
            // receive the same raise.
            add { AddHandler(ButtonClickEvent, value); }
            remove { RemoveHandler(ButtonClickEvent, value); }
        }

        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        /// <summary>
        /// Raised with new RoutedEventArgs from this control, so handlers see the WarningBox, not
        /// the inner button, as the source.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Raise the ButtonClick event
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ButtonClickEvent);
            RaiseEvent(newEventArgs);
        }
    }
}
