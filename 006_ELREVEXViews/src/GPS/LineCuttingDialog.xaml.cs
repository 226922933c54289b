/*
 * Collects a starting number and a prefix in a self-bound dialog and reports through IsCancelled
 * whether the user confirmed. The outcome relies on the Closing handler: any close marks the
 * dialog cancelled, except a close started by OK, which detaches that handler first.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.GPS
{
    public partial class LineCuttingDialog : Window
    {
        public LineCuttingDialog ()
        {
            InitializeComponent();
            // The window is its own binding source, so XAML bindings resolve straight to
            // FirstNumber and Prefix.
            DataContext = this;
        }

        /// <summary>
        /// Stays false only when OK closed the dialog; Cancel, the title-bar close and any other
        /// close pass through the Closing handler and set it to true.
        /// </summary>
        public bool IsCancelled { get; set; }

        public int FirstNumber
        {
            get => (int)GetValue(FirstNumberProperty);
            set => SetValue(FirstNumberProperty, value);
        }
        /// <summary>
        /// Defaults to 1; the change callback routes to an empty virtual hook.
        /// </summary>
        public static readonly DependencyProperty FirstNumberProperty =
            DependencyProperty.Register(
                nameof(FirstNumber),
                typeof(int),
                typeof(LineCuttingDialog),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.None, OnFirstNumberChanged));
        private static void OnFirstNumberChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            LineCuttingDialog control = (LineCuttingDialog)d;
            int oldValue = (int)e.OldValue;
            int newValue = control.FirstNumber;
            control.OnFirstNumberChanged(oldValue, newValue);
        }
        protected virtual void OnFirstNumberChanged ( int oldFirstNumber, int newFirstNumber )
        {
        }

        public string Prefix
        {
            get => (string)GetValue(PrefixProperty);
            set => SetValue(PrefixProperty, value);
        }
        /// <summary>
        /// Defaults to an empty string, with the same empty-hook change pattern as FirstNumber.
        /// </summary>
        public static readonly DependencyProperty PrefixProperty =
            DependencyProperty.Register(
                nameof(Prefix),
                typeof(string),
                typeof(LineCuttingDialog),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None, OnPrefixChanged));
        private static void OnPrefixChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            LineCuttingDialog control = (LineCuttingDialog)d;
            string oldValue = (string)e.OldValue;
            string newValue = control.Prefix;
            control.OnPrefixChanged(oldValue, newValue);
        }
        protected virtual void OnPrefixChanged ( string oldPrefix, string newPrefix )
        {
        }

        private void CancelButton_OnClick ( object sender, RoutedEventArgs e )
        {
            Close();
        }

        private void OkButton_OnClick ( object sender, RoutedEventArgs e )
        {
            // Detaching the handler before Close is what keeps IsCancelled false; reversing these
            // two lines would mark a confirmed dialog as cancelled.
            Closing -= LineCuttingDialog_OnClosing;
            Close();
        }

        private void LineCuttingDialog_OnClosing ( object sender, System.ComponentModel.CancelEventArgs e )
        {
            IsCancelled = true;
        }
    }
}
