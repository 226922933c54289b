/*
 * Lists the surveys of an ISurveyController in a data grid and lets the user load, delete, back
 * up, refresh or create them. Long work such as fetching the list or opening a survey runs a
 * command on a worker thread through Task.Run, while the UI thread blocks on a modal
 * ProgressReporterDialog whose cancellation token and progress sink travel with the command
 * arguments. The dialog's result decides whether the step counts as successful. RefreshGridItems
 * rebuilds the grid from SurveyController.SurveyCollection after every change to the list and
 * keeps the user's sort. Setting the SurveyController dependency property fills the grid at once
 * when the controller already holds surveys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using ELREVEX.Infrastructure;
using User = ELREVEX.Infrastructure.User;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs;
using Prism.Commands;

namespace ELREVEX.Views.SelectSurvey
{
    public partial class SelectSurveyView : UserControl
    {
        public SelectSurveyView()
        {
            InitializeComponent();
            // Leaves the grid empty until a controller with surveys is assigned or LoadSurveyList
            // runs.
            SurveyDataGrid.ItemsSource = null;
        }

        #region Events

        /// <summary>
        /// Raised only by NewButton_Click, just before the host window is closed; LoadSurvey does
        /// not raise it.
        /// </summary>
        public event EventHandler SurveyOpened;

        /// <summary>
        /// Raised at the end of LoadSurveyList, after the grid has been rebuilt from the fetched
        /// list.
        /// </summary>
        public event EventHandler ListLoaded;

        #endregion

        #region Methods

        /// <summary>
        /// Fetches the survey list with a cancellable progress dialog, then rebuilds the grid; the
        /// dialog's result is not checked, so the grid shows whatever the controller's collection
        /// holds afterward.
        /// </summary>
        public void LoadSurveyList()
        {
            Cursor = Cursors.Wait;

            var reporter = new ProgressReporterDialog
            {
                Title = "Loading survey list",
            };

            // The token and progress come from the dialog, so the command can report into it and
            // see a cancel pressed there.
            var args = new GetSurveyListArgs
            {
                CancellationToken = reporter.CancellationTokenSource.Token,
                Progress = reporter.Progress,
            };
            // ask to move surveys if needed
            if (SurveyController.RelocateSurveysRequired())
            {
                // The question is asked only when RelocateSurveysRequired is true; otherwise
                // MoveLegacySurveys keeps its default.
                var result = MessageBox.Show(
                    "Found surveys from previous BOB versions, would you " +
                    "like to add them to the survey list?",
                    "Locate Previous BOB Surveys",
                    MessageBoxButton.YesNo);
                args.MoveLegacySurveys = result == MessageBoxResult.Yes;
            }
            // show the dialog while getting the list
            Task.Run(() => SurveyCommands.GetSurveyListCommand.Execute(args));
            // ShowDialog blocks here until the dialog closes, so the refresh below reads the
            // collection only after the background command has had its chance to fill it.
            reporter.ShowDialog();

            RefreshGridItems();
            Cursor = Cursors.Arrow;
            ListLoaded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Rebinds the grid to the controller's collection and re-applies the previous sort, or
        /// EndTime descending when there was none.
        /// </summary>
        private void RefreshGridItems()
        {
            // save our existing sort order to re-apply after reload
            var sortDescriptions = new List<SortDescription>();
            // The current sort is copied out before the source is reset so it can be re-added
            // afterward.
            foreach (var sort in SurveyDataGrid.Items.SortDescriptions)
            {
                sortDescriptions.Add(sort);
            }

            // without the following the items control will fail to refresh
            SurveyDataGrid.ItemsSource = null;
            // Items.Clear is only valid while ItemsSource is null, which is why the source is
            // cleared first.
            SurveyDataGrid.Items.Clear();

            // A missing controller or an empty collection leaves the grid unbound and disables
            // SelectButton, so nothing can be opened.
            if (SurveyController?.SurveyCollection == null ||
                SurveyController.SurveyCollection.Count == 0)
            {
                ShowInfo("No surveys found.");
                SelectButton.IsEnabled = false;
            }
            else
            {
                SurveyDataGrid.ItemsSource = SurveyController.SurveyCollection;
                ShowInfo("Survey List Loaded");
                SelectButton.IsEnabled = true;
            }

            // if there was no existing sort, sort by date
            if (!sortDescriptions.Any())
            {
                // The default sort puts the largest EndTime first.
                sortDescriptions.Add(
                    new SortDescription("EndTime", ListSortDirection.Descending));
            }

            //re-apply the sort
            SurveyDataGrid.Items.SortDescriptions.Clear();
            foreach (var sortDescription in sortDescriptions)
            {
                SurveyDataGrid.Items.SortDescriptions.Add(sortDescription);

                // Sets the header arrow on the matching column; a sort whose property has no
                // column still sorts but shows no arrow.
                var column = SurveyDataGrid.Columns.FirstOrDefault(
                    c => c.SortMemberPath == sortDescription.PropertyName);
                if (column != null)
                {
                    column.SortDirection = sortDescription.Direction;
                }
            }

            // Forces the view to re-apply the restored sort descriptions.
            SurveyDataGrid.Items.Refresh();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            TryDeleteSelected();
        }

        /// <summary>
        /// Deletes the selected survey or surveys after a confirmation; a single delete reports
        /// success or failure, while a multiple delete reports each failure separately.
        /// </summary>
        private void TryDeleteSelected()
        {
            Cursor = Cursors.Wait;
            if (SurveyDataGrid.SelectedItem != null)
            {
                if (SurveyDataGrid.SelectedItems.Count > 1)
                {
                    // The count is read before deleting, because the refresh inside MultiDelete
                    // rebinds the grid and changes the selection.
                    var count = SurveyDataGrid.SelectedItems.Count;
                    var b = ModalMessageBox.Ask(
                        $"{count} surveys will be permanently deleted.",
                        "Delete Surveys");
                    if (b == ModalMessageBox.Ok)
                    {
                        MultiDelete();
                        ShowInfo(
                            $"{count} surveys were deleted.");
                    }
                }
                else
                {
                    // Single delete checks KillSurveyDatabase's result, so the "was deleted"
                    // message appears only if the database was removed.
                    var surveyItem = (SurveyVO)SurveyDataGrid.SelectedItem;
                    var b = ModalMessageBox.Ask(
                        $"The survey \u0022{surveyItem.SurveyName}\u0022 " +
                        "will be permanently deleted.",
                        "Delete Survey");
                    if (b == ModalMessageBox.Ok)
                    {
                        // The grid is refreshed whether or not the delete worked, so it mirrors
                        // the controller's collection afterward.
                        var deleted = DeleteSurvey(surveyItem);
                        RefreshGridItems();
                        if (deleted)
                        {
                            ShowInfo(
                                $"The survey \u0022{surveyItem.SurveyName}\u0022" +
                                " was deleted.");
                        }
                        else
                        {
                            TellNotDeleted(surveyItem);
                        }
                    }
                }

                // When rows are still selected, selection moves to the last row of the sorted
                // view.
                if (SurveyDataGrid.SelectedItems.Count > 0)
                {
                    SurveyDataGrid.SelectedIndex = SurveyDataGrid.Items.Count - 1;
                }
            }
            else
            {
                // Reached when nothing is selected; the grid is left unchanged.
                ModalMessageBox.Show(
                    "Please select a survey to delete.",
                    "");
            }

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Deletes each selected survey in turn and refreshes the grid once at the end.
        /// </summary>
        private void MultiDelete()
        {
            Cursor = Cursors.Wait;
            // The selection is copied to a list first, so the loop never enumerates SelectedItems
            // while deletions may change it.
            foreach (
                var surveyItem in
                    SurveyDataGrid.SelectedItems
                        .Cast<SurveyVO>()
                        .ToList())
            {
                if (surveyItem != null)
                {
                    var deleted = SurveyController.KillSurveyDatabase(surveyItem);
                    if (!deleted)
                    {
                        TellNotDeleted(surveyItem);
                    }
                }
            }

            RefreshGridItems();
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Shown per failed survey, so a multiple delete can raise several of these boxes in a row.
        /// </summary>
        private static void TellNotDeleted(SurveyVO survey)
        {
            MessageBox.Show(
                "Could not delete survey " +
                survey.SurveyName +
                ". It may be in use.");
        }

        /// <summary>
        /// Wraps KillSurveyDatabase with a wait cursor and returns its result; refreshing the grid
        /// is left to the caller.
        /// </summary>
        private bool DeleteSurvey(SurveyVO survey)
        {
            Cursor = Cursors.Wait;
            var deleted = SurveyController.KillSurveyDatabase(survey);
            Cursor = Cursors.Arrow;
            return deleted;
        }

        /// <summary>
        /// Marked async but awaits nothing, so LoadSurvey runs synchronously and its result is
        /// ignored.
        /// </summary>
        private async void SelectButton_Click(
            object sender,
            RoutedEventArgs e)
		{
            LoadSurvey();
        }

        /// <summary>
        /// Runs the create-survey dialog command synchronously, reloads the grid, selects the last
        /// row, raises SurveyOpened and closes the hosting window.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            ViewCommands.ShowCreateNewSurveyDialogCommand.Execute(null);
            RefreshGridItems();
            SurveyDataGrid.SelectedIndex = SurveyDataGrid.Items.Count - 1;
            Cursor = Cursors.Arrow;

            SurveyOpened?.Invoke(this, new EventArgs());
            Close();
        }

        /// <summary>
        /// Closes the window only when this control sits inside a FrameworkElement whose parent is
        /// a Window; any other nesting makes this a no-op.
        /// </summary>
        private void Close()
        {
            Cursor = Cursors.Arrow;

            var frame = this.Parent as FrameworkElement;
            if (frame == null)
            {
                return;
            }

            var window = frame.Parent as Window;
            window?.Close();
        }

        /// <summary>
        /// Null when no row is selected.
        /// </summary>
        public SurveyVO SelectedSurveyItem => 
            (SurveyVO) SurveyDataGrid.SelectedItem;

        /// <summary>
        /// Opens the selected survey and returns true only when the progress dialog closes with a
        /// true result; every early exit and failure returns false.
        /// </summary>
        public bool LoadSurvey()
        {
            if (SelectedSurveyItem == null)
            {
                User.Tell(
                    "Please select a survey to open.", 
                    MessageTypes.Information
                );

                return false;
            }

            SurveyVO theSurvey = (SurveyVO)SurveyDataGrid.SelectedItem;

            Focus();
            Cursor = Cursors.Wait;

            var reporter = new ProgressReporterDialog
            {
                Title = "Loading Survey",
            };

            // Older surveys need an update: Yes backs up first, No skips the backup, and Cancel or
            // closing the box aborts.
            if (theSurvey.IsBob4Survey)
            {
                switch (User.ShowMessageBox(
                    "Older BOB surveys must be updated.\r\n" +
                    "   Note: You cannot undo this update." +
                    "\r\n" +
                    "Backup before updating?",
                    "Update Survey to Latest Version",
                    MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.Yes:
                        {
                            // backup database
                            ViewCommands.ShowBackupDatabaseDialogWithCancelCommand
                                .Execute(new DatabaseBackupSetupArgs
                                {
                                    SurveyList = new List<SurveyVO>() { theSurvey },
                                    Progress = reporter.Progress,
                                    CancellationToken = reporter.CancellationTokenSource.Token,
                                });
                            
                            // handle cancel
                            if (reporter.CancellationTokenSource
                                    .IsCancellationRequested ||
                                reporter.ShowDialog() == false)
                            {
                                Cursor = Cursors.Arrow;
                                return false;
                            }
                            
                            // make a new reporter for the next step
                            reporter = new ProgressReporterDialog
                            {
                                Title = "Loading Survey",
                            };
                            break;
                        }
                    case MessageBoxResult.No:
                        {
                            break; // skip backup, continue with update
                        }
                    default:
                        {
                            Cursor = Cursors.Arrow;
                            return false;
                        }
                }
                
            }
            // ShowInfo forces a render, so this text appears before the blocking dialog below
            // opens.
            ShowInfo("Loading Survey. Please wait...");
            Task.Run(
                () => SurveyCommands.UseSurveyCommand.Execute(
                    new DatabaseProgressCommandArgs
                    {
                        DatabaseName = theSurvey.DatabaseName,
                        CancellationToken = reporter.CancellationTokenSource.Token,
                        Progress = reporter.Progress,
                    }
                )
            );

            // Blocks until the background UseSurveyCommand lets the dialog close; true means the
            // survey was loaded.
            var dialogResult = reporter.ShowDialog();

            if (dialogResult == true)
            {
                ShowInfo("Survey Loaded: " + theSurvey.SurveyName);
            }
            else
            {
                ShowInfo(theSurvey.SurveyName + " failed to load.");
            }

            Cursor = Cursors.Arrow;

            return dialogResult == true;
        }

        /// <summary>
        /// Shows scan progress as TotalCount divided by Total, using 0 when Total is zero so the
        /// division cannot fail.
        /// </summary>
        private void DiscoveryProgress(
            object sender,
            ProgressReportEventArgs e)
        {
            DiscoverProgressBar.Visibility = Visibility.Visible;
            DiscoverProgressBar.Value = e.Total == 0 ? 
                0 : 
                e.TotalCount / e.Total;
        }

        /// <summary>
        /// Passes SMO data-transfer messages straight to the info line.
        /// </summary>
        private void DataTransferEvent(
            object sender,
            Microsoft.SqlServer.Management.Common.DataTransferEventArgs e)
        {
            ShowInfo(e.Message);
        }

        /// <summary>
        /// An empty string hides the info line; any other text shows it.
        /// </summary>
        private void ShowInfo(string text)
        {
            InfoTB.Text = text;

            if (text == string.Empty)
            {
                InfoTB.Visibility = Visibility.Collapsed;
            }
            else
            {
                InfoTB.Visibility = Visibility.Visible;
            }
            // Invoking an empty delegate at Render priority lets pending layout and render work
            // run first, so the new text appears even while the UI thread stays busy afterward.
            Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        /// <summary>
        /// Shows the inner exception's message in the error line.
        /// </summary>
        private void ScriptingError(
            object sender,
            ScriptingErrorEventArgs e)
        {
            ScriptErrorTB.Visibility = Visibility.Visible;
            ShowError(e.InnerException.Message);
        }

        /// <summary>
        /// Same show-or-hide rule as ShowInfo, but without forcing a render.
        /// </summary>
        private void ShowError(string text)
        {
            ScriptErrorTB.Text = text;

            if (text == string.Empty)
            {
                ScriptErrorTB.Visibility = Visibility.Collapsed;
            }
            else
            {
                ScriptErrorTB.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same ratio and zero guard as DiscoveryProgress, applied to the scripting bar.
        /// </summary>
        private void ScriptingProgress(
            object sender,
            ProgressReportEventArgs e)
        {
            ScriptingProgressBar.Visibility = Visibility.Visible;
            ScriptingProgressBar.Value =
                e.Total == 0 ? 0 : e.TotalCount / e.Total;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The previous cursor is saved because LoadSurveyList resets it to the arrow; "List
        /// loaded." replaces the message left by RefreshGridItems.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            var currentCursor = Cursor;
            Cursor = Cursors.Wait;
            ShowInfo("Refreshing list...");
            LoadSurveyList();
            ShowInfo("List loaded.");
            // With an empty grid Items.Count - 1 is -1, which clears the selection.
            SurveyDataGrid.SelectedIndex = SurveyDataGrid.Items.Count - 1;
            Cursor = currentCursor;
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Defaults to null; every change goes through OnSurveyControllerChanged.
        /// </summary>
        public static readonly DependencyProperty SurveyControllerProperty =
            DependencyProperty.Register(
                "SurveyController",
                typeof(ISurveyController),
                typeof(SelectSurveyView),
                new FrameworkPropertyMetadata(null, OnSurveyControllerChanged));

        public ISurveyController SurveyController
        {
            get => (ISurveyController)GetValue(SurveyControllerProperty);
            set => SetValue(SurveyControllerProperty, value);
        }

        /// <summary>
        /// Static property callback that forwards to the instance method below.
        /// </summary>
        private static void OnSurveyControllerChanged(
            DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
            => ((SelectSurveyView)d).OnSurveyControllerChanged(e);

        /// <summary>
        /// Refreshes only when the new controller already holds surveys; setting null or an empty
        /// controller leaves the grid as it was.
        /// </summary>
        protected virtual void OnSurveyControllerChanged(
            DependencyPropertyChangedEventArgs e)
        {
            // load list if the controller is already set with a list
            if (SurveyController?.SurveyCollection != null &&
                SurveyController.SurveyCollection.Count != 0)
            {
                RefreshGridItems();
            }            
        }
        #endregion
        
        #region Helpers

        /// <summary>
        /// No-op delegate used only for the render flush in ShowInfo.
        /// </summary>
        private static Action EmptyDelegate = delegate { };

        #endregion

        /// <summary>
        /// Backs up every selected survey after the shared backup question; the message count comes
        /// from the selection size, not from the backup command's outcome.
        /// </summary>
        private void BackupButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SurveyDataGrid.SelectedItem == null)
            {
                ModalMessageBox.Show(
                    "Please select a survey to backup.",
                    "");
            }
            else if (SurveyDataGrid.SelectedItems.Count > 0)
            {
                var count = SurveyDataGrid.SelectedItems.Count;
                if (User.Ask(Question.BackupSurvey) == ModalMessageBox.Ok)
                {
                    var currentCursor = Cursor;
                    Cursor = Cursors.Wait;
                    
                    var surveyList = SurveyDataGrid.SelectedItems
                        .Cast<SurveyVO>()
                        .ToList();
                    
                    // This command takes the bare list, unlike the cancellable variant in
                    // LoadSurvey that takes DatabaseBackupSetupArgs.
                    ViewCommands.ShowBackupDatabaseDialogCommand
                        .Execute(surveyList);
                    
                    var info = count == 1 
                        ? "The survey was backed up." 
                        : $"{count} surveys were backed up.";
                    ShowInfo(info);
                    
                    Cursor = currentCursor;
                }
            }
        }

        /// <summary>
        /// A double-click on a row opens the selected survey, just as the Select button does.
        /// </summary>
        private async void Row_MouseDoubleClick(
            object sender,
            MouseButtonEventArgs e)
        {
            LoadSurvey();
        }

        /// <summary>
        /// Delete and Enter map to delete and open and are marked handled, so the grid does not
        /// also act on them; any other key returns early and is left unhandled.
        /// </summary>
        private void SurveyDataGrid_OnPreviewKeyDown(
            object sender,
            KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    TryDeleteSelected();
                    break;
                case Key.Enter:
                    LoadSurvey();
                    break;
                default:
                    return;
            }

            e.Handled = true;
        }
    }
}
