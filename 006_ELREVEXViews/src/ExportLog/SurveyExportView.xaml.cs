/*
 * Code-behind for a WPF export window that hands user actions to commands on SurveyExportViewModel
 * and on the GroupedExportColumnListVM bound to each checkbox or list. Line selection runs both
 * ways: on initialization the grid copies the lines already marked IsSelected, and after that each
 * grid selection change is written back to the line view models. Closing asks whether to save
 * unsaved options, and the view model can close the window by raising RequestClose.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using ELREVEX.Views.Analysis;

namespace ELREVEX.Views.ExportLog;

public partial class SurveyExportView : Window, IExportLogView
{
    SurveyExportViewModel? ViewModel => DataContext as SurveyExportViewModel;

    void IExportLogView.Show() => base.Show();

    public SurveyExportView(SurveyExportViewModel vm)
    {
        // DataContext must be set first because ViewModel reads it; setting it before
        // InitializeComponent also means bindings resolve against the view model from the start.
        DataContext = vm;
        ViewModel!.RequestClose += ViewModelRequestClose;

        InitializeComponent();
    }

    void ViewModelRequestClose(object? sender, EventArgs e) => Close();


    void ExportLogWideView_OnLoaded(object sender, RoutedEventArgs e) { }

    void ExportLogWideView_OnClosing(object? sender, CancelEventArgs e)
    {
        // The close is never cancelled, so answering No discards the unsaved options.
        if (!ViewModel!.AreOptionsSaved)
        {
            MessageBoxResult result = MessageBox.Show("Current Export Options are unsaved. Would you like to save?", "Save Options", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                ViewModel.SaveOptionsCommand.Execute(null);
            }
        }
    }

    void SelectAllCheckbox_Checked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox cb && cb.DataContext is GroupedExportColumnListVM exportColumnList)
        {
            exportColumnList.SetExportAllCommand.Execute(null);
        }
    }

    void SelectAllCheckbox_Unchecked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox cb && cb.DataContext is GroupedExportColumnListVM exportColumnList)
        {
            exportColumnList.SetExportNoneCommand.Execute(null);
        }
    }

    private void TheListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only SurveyLineViewModel items are updated, which keeps each line's IsSelected in step
        // with the grid.
        if (e.RemovedItems != null)
        {
            foreach (var line in e.RemovedItems)
            {
                if (line is SurveyLineViewModel surveyLine)
                {
                    surveyLine.IsSelected = false;
                }
            }
        }

        if (e.AddedItems != null)
        {
            foreach (var line in e.AddedItems)
            {
                if (line is SurveyLineViewModel surveyLine)
                {
                    surveyLine.IsSelected = true;
                }
            }
        }
    }

    /// <summary>
    /// Divides the wheel delta by ten using integer division, so a delta of 120 moves the offset by
    /// 12. Marking the event handled stops the default wheel scrolling.
    /// </summary>
    private void ScrollView_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        (sender as ScrollViewer)!.ScrollToVerticalOffset((sender as ScrollViewer)!.VerticalOffset - e.Delta / 10);
        e.Handled = true;
    }

    private void LatLongCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox cb)
        {
            // IsChecked is a nullable bool, and it is passed as the command parameter.
            ViewModel!.SetExportLatLongCommand.Execute(cb.IsChecked);
        }
    }

    private void UTMCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox cb)
        {
            ViewModel!.SetExportUTMCommand.Execute(cb.IsChecked);
        }
    }

    private void PositionChangeCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
    }

    private void SensorColumnGroupListView_OnInitialized(object? sender, EventArgs e)
    {
        if (sender is ListView listView)
        {
            if (listView.DataContext is GroupedExportColumnListVM viewModel)
            {
                viewModel.ExpandCommand.Execute(null);
                // Detaching after the first expand makes it run once; if the DataContext is not a
                // GroupedExportColumnListVM, the handler stays attached.
                SensorColumnGroupListView.Initialized -= SensorColumnGroupListView_OnInitialized;
            }
        }
    }

    private void TheListView_OnInitialized(object? sender, EventArgs e)
    {
        if (sender is DataGrid dg)
        {
            // Adding these items raises SelectionChanged, which sets IsSelected to true again and
            // so changes nothing.
            foreach (var sLine in ViewModel!.Lines.Where(slvm => slvm.IsSelected))
            {
                dg.SelectedItems.Add(sLine);
            }
        }
    }
}
