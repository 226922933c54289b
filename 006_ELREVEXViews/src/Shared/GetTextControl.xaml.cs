/*
 * A prompt with a text box and OK and Cancel buttons. Either button records the choice in Result
 * and collapses the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for GetTextControl.xaml
    /// </summary>
    public partial class GetTextControl : UserControl
    {
        public GetTextControl(string prompt, string initialValue)
        {
            InitializeComponent();
            prompTextBlock.Text = prompt;
            inputTextBox.Text = initialValue;
        }

        public string Text
        {
            // Reads and writes the text box directly, so it reflects whatever the user has typed.
            get { return inputTextBox.Text; }
            set { inputTextBox.Text = value; }
        }

        private bool Result { get; set; }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Result = true;
            // Collapsing hides the control and frees its layout space, but the instance remains.
            Visibility = Visibility.Collapsed;
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Result = false;
            Visibility = Visibility.Collapsed;
        }
    }
}
