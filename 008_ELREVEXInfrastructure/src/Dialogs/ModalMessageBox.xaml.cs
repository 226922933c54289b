/*
 * A WPF modal message box that returns the nullable bool from ShowDialog. Callers use the static
 * helpers, never the constructors directly. Show collapses Cancel, leaving a single-button notice.
 * Ask keeps both buttons. Ask(Question) places the box at the mouse pointer over the active
 * window, keeps it topmost and shows the shush checkbox if the question allows it. When OK closes
 * that dialog, the checkbox state is written back into the Question. The Help button, shown only
 * when a HelpId is set, runs the shared ShowHelp command with that id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Properties;

namespace ELREVEX.Infrastructure.Dialogs
{
    /// <summary>
    /// Interaction logic for ModalMessageBox.xaml
    /// </summary>
    public partial class ModalMessageBox : Window
    {
        /// <summary>
        /// Named results that match what the buttons assign to DialogResult: true for OK and Yes,
        /// false for Cancel and No.
        /// </summary>
        public static bool Ok = true;

        public static bool Cancel = false;

        public static bool Yes = true;

        public static bool No = false;

        /// <summary>
        /// The message text lives only in the XAML MessageText element, so reading and writing pass
        /// straight through to it.
        /// </summary>
        public string Text
        {
            get { return MessageText.Text; }
            set { MessageText.Text = value; }
        }

        public Question Question { get; set; }

        public string HelpId { get; set; }

        public bool HasHelp
        {
            // Whitespace-only ids count as absent: for both "" and "  " this is false and the Help
            // button stays collapsed.
            get { return !String.IsNullOrWhiteSpace(HelpId); }
        }

        public ModalMessageBox()
        {
            InitializeComponent();
            // Hidden by default; only Ask(Question) can make the shush checkbox visible.
            ShushMessageCheckBox.Visibility = Visibility.Collapsed;
        }

        public ModalMessageBox(string helpId)
        {
            InitializeComponent();
            ShushMessageCheckBox.Visibility = Visibility.Collapsed;
            HelpId = helpId;
        }

        public static bool? Show(string messageText, string windowTitle = "", string helpId = "")
        {
            var w = new ModalMessageBox
                    {
                        Text = messageText,
                        Title = windowTitle,
                        HelpId = helpId
                    };

            w.HelpButton.Visibility = w.HasHelp.ToVisibility();
            // Leaves a single button, so Show is for notices that need no choice.
            w.CancelButton.Visibility = Visibility.Collapsed;

            return w.ShowDialog();
        }

        public static bool? Ask(string messageText, string windowTitle = "", string helpId = "")
        {
            var w = new ModalMessageBox
                    {
                        Text = messageText,
                        Title = windowTitle,
                        HelpId = helpId
                    };

            w.HelpButton.Visibility = w.HasHelp.ToVisibility();

            return w.ShowDialog();
        }

        public static bool? Ask(Question question)
        {
            // If no window is active, GetActiveWindow falls back to the main window, so a window
            // is always available to measure against.
            Window activeWindow = GetActiveWindow();
            // The mouse position is relative to the active window, so its Left and Top are added
            // below to place the dialog. For example, a window at Left 100 with the pointer at X
            // 50 gives a dialog Left of 150.
            Point p = Mouse.GetPosition(activeWindow);

            var w = new ModalMessageBox
                    {
                        Title = question.Title,
                        Text = question.UserPrompt,
                        Question = question,
                        WindowStartupLocation = WindowStartupLocation.Manual,
                        Topmost = true,
                        Top = p.Y + activeWindow.Top,
                        Left = p.X + activeWindow.Left
                    };

            // The checkbox appears only for questions marked shushable; otherwise it stays
            // collapsed as set in the constructor.
            w.ShushMessageCheckBox.Visibility = question.IsShushable.ToVisibility();
            w.HelpButton.Visibility = w.HasHelp.ToVisibility();

            return w.ShowDialog();
        }

        private static Window GetActiveWindow()
        {
            // Returns the first active window. If the application has none, the main window is
            // activated and used instead.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.IsActive) return window;
            }

            Application.Current.MainWindow.Activate();
            return Application.Current.MainWindow;
        }

        public void SetImage(Image image)
        {
            MessageIcon = image;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The shush state is only recorded for Question dialogs and only on OK, so Cancel
            // never changes it. Assigning IsShushed persists the value through the Question's
            // setter.
            if (Question != null)
            {
                Question.IsShushed = ShushMessageCheckBox.IsChecked.GetValueOrDefault();
            }

            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void HelpButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Passes HelpId unchanged, including an empty one, since the button's visibility is
            // the only guard.
            ViewCommands.ShowHelp.Execute(HelpId);
        }
    }
}
