/*
 * Wraps WinForms save-file and folder-browser dialogs as static helpers that return whether the
 * user confirmed and pass the chosen path back through out or ref parameters. Every folder
 * overload builds its dialog through CreateFolderDialog, so a null starting folder falls back to
 * AppPath.MarkerExportFolder. The overloads that take delegates let callers read and store the
 * remembered folder in AppPath.
 */
using System.Windows.Forms;
using ELREVEX.Infrastructure;
using CommonDialog = System.Windows.Forms.CommonDialog;

namespace ELREVEX.Views.Dialogs;

public class GetPathDialog
{
    public static bool OpenSaveFileDialog(string surveyName, out string fileName)
    {
        var pathItemsDialog = new SaveFileDialog
        {
            Title = "Backup Location",
            Filter = "Survey Backup Files (*.mms) | *.mms",
            FileName = surveyName,
            InitialDirectory = AppPath.SurveyArchivePath
        };
        if (pathItemsDialog.ShowDialog() == DialogResult.OK)
        {
            fileName = pathItemsDialog.FileName;
            return true;
        }

        // On cancel the suggested survey name is handed back unchanged, so callers get a non-null
        // value either way.
        fileName = surveyName;
        return false;
    }


    public static bool GetFolderPath(string initialFolder, ref string folderPath)
    {
        var folderBrowserDialog = CreateFolderDialog(initialFolder);
        var dialogResult = folderBrowserDialog.ShowDialog();
        // SelectedPath is copied out whatever the result; only the return value tells a confirmed
        // choice apart.
        folderPath = folderBrowserDialog.SelectedPath;
        return dialogResult == DialogResult.OK;
    }

    public static bool GetFolderPath(string initialFolder, out string folderPath, AppPathSetterDelegate savePath = null)
    {
        var folderBrowserDialog = CreateFolderDialog(initialFolder);
        var dialogResult = folderBrowserDialog.ShowDialog();
        folderPath = folderBrowserDialog.SelectedPath;

        // The setter runs even when the dialog was cancelled, storing whatever SelectedPath holds
        // at that point.
        if (savePath != null)
            savePath(folderBrowserDialog.SelectedPath);

        return dialogResult == DialogResult.OK;
    }

    public static bool GetFolderPath(out string folderPath, out FolderBrowserDialog fbd, AppPathGetterDelegate getPath = null, AppPathSetterDelegate setPath = null)
    {
        var initialFolder = getPath?.Invoke();

        fbd = CreateFolderDialog(initialFolder);

        var dialogResult = fbd.ShowDialog();

        folderPath = fbd.SelectedPath;

        if (setPath != null)
            setPath(fbd.SelectedPath);

        return dialogResult == DialogResult.OK;
    }

    public static FolderBrowserDialog CreateFolderDialog(string initialFolder = null)
    {
        var initialPath = initialFolder ?? AppPath.MarkerExportFolder;
        return  new FolderBrowserDialog
        {
            SelectedPath = initialPath,
            Description = "Select folder",
            ShowNewFolderButton = true
        };
    }

    public static bool GetExportFolderPath(out string folderPath)
    {
        // The anonymous delegate fills the setter slot, so the shown folder is written back to
        // AppPath.SurveyExportFolder after the dialog closes and becomes the starting folder next
        // time.
        return GetFolderPath(AppPath.SurveyExportFolder, out folderPath,
            delegate(string s)
            {
                AppPath.SurveyExportFolder = s;
                return s;
            });
    }
}
