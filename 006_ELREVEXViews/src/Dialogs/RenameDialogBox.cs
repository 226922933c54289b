/*
 * Shows RenameDialog titled with the target and returns true with the entered name, or false with
 * a null name when the dialog is not saved.
 */
#nullable disable
namespace ELREVEX.Views.Dialogs;

public class RenameDialogBox
{
    public static bool Show(string renameTarget, out string name)
    {
        var dialogBox = new RenameDialog();
        dialogBox.Title = @$"Rename {renameTarget}";
        dialogBox.NameTextBox.Focus();
        if (dialogBox.ShowDialog() == true)
        {
            name = dialogBox.NameTextBox.Text;
            return true;
        }

        name = null;
        return false;
    }
}
