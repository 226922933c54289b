/*
 * Hosts the import wizard window. It takes its view model from DataContext or, outside design
 * mode, resolves one from the Unity container, and it closes when the view model raises
 * RequestClose. On closing it asks whether to save the selected preset if that preset has unsaved
 * changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Unity;

namespace ELREVEX.Views.Import.Wizard;

/// <summary>
/// Displays the Universal Import wizard.
/// </summary>
public partial class UniversalImportWizardWindow : Window
{
    private readonly IUnityContainer _container;

    #region Constructors

    public UniversalImportWizardWindow()
    {
        InitializeComponent();
        ViewModel?.ResetPreviewCommand.Execute(null);
    }

    public UniversalImportWizardWindow(IUnityContainer container)
    {
        // The container is stored before InitializeComponent because loading the XAML raises
        // OnInitialized, which resolves the view model from it.
        _container = container;
        InitializeComponent();
        TestButton.Visibility = Visibility.Collapsed;
        // This runs after InitializeComponent so the view model exists.
        ViewModel?.ResetPreviewCommand.Execute(null);
    }

    #endregion

    public UniversalImportViewModel ViewModel
    {
        get => DataContext as UniversalImportViewModel;
        set => DataContext = value;
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            return;
        }

        ViewModel ??= _container.Resolve<UniversalImportViewModel>();
        ViewModel.RequestClose += ViewModel_RequestClose;
    }

    private void ViewModel_RequestClose(object sender, EventArgs e)
    {
        Close();
    }

    private void UniversalImportWizardWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        System.Text.StringBuilder sb = new();
        // Only the selected preset is checked, so the list holds at most one name.
        if (ViewModel.SelectedPreset.IsDirty)
        {
            sb.AppendLine(ViewModel.SelectedPreset.Name);
        }

        if (sb.Length > 0)
        {
            sb.Insert(0, "The following presets have unsaved changes: \r\n");
            sb.AppendLine("Would you like to save?");
            // Yes saves and then closes, No closes without saving, and Cancel keeps the window
            // open.
            switch (MessageBox.Show(this, sb.ToString(), "Unsaved Changes", MessageBoxButton.YesNoCancel))
            {
                case MessageBoxResult.Yes:
                    ViewModel.SaveSelectedPresetCommand.Execute(null);
                    break;
                case MessageBoxResult.Cancel:
                    e.Cancel = true;
                    break;
            }
        }
    }
}
