/*
 * Lets the mag reading import view model drive this window: OnRequestOpen shows it modally and
 * OnRequestClose closes it. Any close, by button or otherwise, first asks the model to cancel an
 * import.
 */
using System.ComponentModel;
using System.Windows;

namespace ELREVEX.Views.Dialogs.MagReadingImport;

public partial class MagReadingImportView : Window, IMagReadingImportView
{
    public MagReadingImportViewModel ViewModel
    {
        get => base.DataContext as MagReadingImportViewModel;
        set => base.DataContext = value;
    }

    public MagReadingImportView(MagReadingImportViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;

        ViewModel.OnRequestOpen += (s, e) => { ShowDialog(); };

        ViewModel.OnRequestClose += (s, e) => { Close(); };
    }

    private void MagReadingImportView_Closing(object sender, CancelEventArgs e)
    {
        // Runs on every close, including the one the model requests after an import; cancelImport
        // does nothing unless a progress subscription is still active.
        ViewModel.CancelImportCommand.Execute();
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    void IMagReadingImportView.Show()
    {
        base.Show();
    }
}
