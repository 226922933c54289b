/*
 * Shows a modal window with a title and bound text, then closes it by itself after a set time.
 * ShowFor builds the dialog, sets Text, Title and TimeToShow, and blocks in ShowDialog. The Loaded
 * handler waits TimeToShow milliseconds and then calls Close, which ends ShowDialog. TimeToShow is
 * read only when the window loads, so it must be set before the window is shown.
 */
using System;
using System.Windows;

namespace ELREVEX.Views.Dialogs.ProgressDialogs
{
    /// <summary>
    /// A simple dialog for showing information to the user. Command and code agnostic.
    /// </summary>
    public partial class TimedMessageDialog : Window
    {
        public int TimeToShow { get; set; }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TimedMessageDialog), new PropertyMetadata(null));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TimedMessageDialog()
        {
            InitializeComponent();
            // The window is its own binding source, so XAML bindings to Text read the Text
            // dependency property.
            DataContext = this;

            Loaded += TimedMessageDialog_Loaded;
        }

        async private void TimedMessageDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Task.Delay counts milliseconds. A value of 3000 keeps the dialog up for three
            // seconds, 0 closes it right after loading, and -1 never closes it.
            await System.Threading.Tasks.Task.Delay(this.TimeToShow);
            this.Close();
        }

        public static void ShowFor(string title, string text, int timeToShow)
        {
            var dialog = new TimedMessageDialog()
            {
                Text = text,
                Title = title,
                TimeToShow = timeToShow
            };

            dialog.ShowDialog();
        }
    }
}
