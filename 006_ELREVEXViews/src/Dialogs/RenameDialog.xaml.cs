/*
 * Modal rename window: Save sets DialogResult to true and Cancel sets it to false, and either one
 * closes the window and ends ShowDialog.
 */
#nullable disable
using System.Windows;

namespace ELREVEX.Views.Dialogs;

public partial class RenameDialog : Window
{
    public RenameDialog()
    {
        InitializeComponent();
    }

    private void SaveButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
