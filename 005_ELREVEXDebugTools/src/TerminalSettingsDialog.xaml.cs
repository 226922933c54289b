/*
 * Modal settings window whose IsRaw and IsLoggingSentData dependency properties are bound from its
 * XAML. The caller reads them back after ShowDialog returns. The close button makes ShowDialog
 * return true and the cancel button makes it return false. The defaults, IsRaw false and
 * IsLoggingSentData true, match the defaults of the logger flags of the same names in
 * SerialPortMonitorBase.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.DebugTools
{
    /// <summary>
    /// Interaction logic for TerminalSettingsDialog.xaml
    /// </summary>
    public partial class TerminalSettingsDialog : Window
    {
        public TerminalSettingsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false. The change hook below has an empty body, so setting the value has no
        /// side effect.
        /// </summary>
        public bool IsRaw
        {
            get { return (bool)GetValue(IsRawProperty); }
            set { SetValue(IsRawProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsRaw.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsRawProperty =
            DependencyProperty.Register("IsRaw", typeof(bool), typeof(TerminalSettingsDialog), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsRawChanged)));

        private static void OnIsRawChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TerminalSettingsDialog target = (TerminalSettingsDialog)d;
            Boolean oldIsRaw = (bool)e.OldValue;
            Boolean newIsRaw = target.IsRaw;
            target.OnIsRawChanged(oldIsRaw, newIsRaw);
        }

        /// <summary>
        /// Empty hook that a derived window can override.
        /// </summary>
        protected virtual void OnIsRawChanged(bool oldIsRaw, bool newIsRaw)
        {
        }



        /// <summary>
        /// Defaults to true, so sent data stays logged unless the user clears it.
        /// </summary>
        public bool IsLoggingSentData
        {
            get { return (bool)GetValue(IsLoggingSentDataProperty); }
            set { SetValue(IsLoggingSentDataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsLoggingSentData.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsLoggingSentDataProperty =
            DependencyProperty.Register("IsLoggingSentData", typeof(bool), typeof(TerminalSettingsDialog), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsLoggingSentDataChanged)));

        private static void OnIsLoggingSentDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TerminalSettingsDialog target = (TerminalSettingsDialog)d;
            Boolean oldIsLoggingSentData = (bool)e.OldValue;
            Boolean newIsLoggingSentData = target.IsLoggingSentData;
            target.OnIsLoggingSentDataChanged(oldIsLoggingSentData, newIsLoggingSentData);
        }

        /// <summary>
        /// Empty hook; a change is seen only by whoever reads the property afterwards.
        /// </summary>
        protected virtual void OnIsLoggingSentDataChanged(bool oldIsLoggingSentData, bool newIsLoggingSentData)
        {
        }

        /// <summary>
        /// Setting DialogResult makes ShowDialog return true. WPF throws InvalidOperationException
        /// here if the window was opened with Show instead of ShowDialog.
        /// </summary>
        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// A false result tells the caller to discard any edits made to the bound properties.
        /// </summary>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
