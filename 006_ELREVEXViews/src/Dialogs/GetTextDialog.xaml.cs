/*
 * Modal WPF prompt that shows a caption and a pre-filled, fully selected text box; OK sets
 * DialogResult to true, and Text reads or replaces the box's contents.
 */
#nullable disable
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Dialogs;

public partial class GetTextDialog : Window
{
    public GetTextDialog(string prompt, string initialValue)
    {
        InitializeComponent();
        prompTextBlock.Text = prompt;
        inputTextBox.Text = initialValue;
        inputTextBox.Focus();
        inputTextBox.SelectAll();
    }

    public string Text
    {
        set => inputTextBox.Text = value;
        get => inputTextBox.Text;
    }

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
