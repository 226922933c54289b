/*
 * Shows the model's targets in a list and turns keys, menu items and buttons into target commands.
 * Deleting runs DeleteTargetCommand for each selected target and keeps that batch in undoList.
 * Undo re-adds the batch with AddTargetCommand, clears the record and refreshes the model, so only
 * the last deletion can be restored, and only once. Selection changes are passed to the model.
 * Exports hand the model either all targets or the current selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static ELREVEX.Infrastructure.Commands.SurveyCommands;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure;


namespace ELREVEX.Views.TargetList
{
    public partial class TargetListView : UserControl, ITargetListView
    {
        /// <summary>
        /// Holds the last deleted batch. It is null after an undo, which makes any further undo do
        /// nothing until the next delete.
        /// </summary>
        List<TargetVO> undoList = new List<TargetVO>();
        public TargetListView()
        {
            InitializeComponent();
        }

        public ITargetListPresentationModel Model
        {
            get
            {
                return DataContext as ITargetListPresentationModel;
            }
            set
            {
                // value must not be null, since its Targets collection becomes the list's items
                // source.
                DataContext = value;
                TheListView.ItemsSource = value.Targets;
            }
        }

        public void SelectTarget(TargetVO targetVO)
        {
            // Reassigns the items source before searching, then matches rows by Id, so a different
            // instance with the same Id still selects the row. The loop does not stop early, so
            // with duplicate Ids the last match stays selected.
            TheListView.ItemsSource = Model.Targets;
            foreach (var o in TheListView.Items)
            {
                var row = o as TargetVO;
                if (row != null && row.Id == targetVO.Id)
                {
                    TheListView.SelectedItem = o;
                }
            }
        }

        private void TheListView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.None && e.Key == Key.Delete)
            {
                DeleteSelected();
            }
            // Ctrl+Z and Alt with Key.System both trigger undo.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Z
                || e.KeyboardDevice.Modifiers == ModifierKeys.Alt && e.Key == Key.System)
            {
                UndoDelete();
            }
        }

        private void DeleteSelected()
        {
            // The selection is copied to a list so the loop and the undo record do not depend on
            // the live SelectedItems. An empty selection replaces any earlier undo batch with an
            // empty list.
            var selected = TheListView.SelectedItems.Cast<TargetVO>().ToList();

            foreach (var target in selected)
            {
                DeleteTargetCommand.Execute(target);
            }

            undoList = selected;
        }

        private void UndoDelete()
        {
            if (undoList == null)
            {
                return;
            }
            foreach (var target in undoList)
            {
                AddTargetCommand.Execute(target);
            }
            undoList = null;

            Model.Refresh();
        }

        private void TheListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PlotSelectedItem();
        }

        private void PlotSelectedItem()
        {
            // Passes null to the model when the selection is cleared.
            Model.SelectTarget(TheListView.SelectedItem as TargetVO);
        }

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (IsSomethingSelected())
            {
                DeleteSelected();
            }
        }

        private void GotoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (IsSomethingSelected())
            {
                // With several rows selected, Goto, Edit and Analyze use only SelectedItem, the
                // first selected row, whereas Delete and Export use all of them.
                GotoTargetCommand.Execute(TheListView.SelectedItem as TargetVO);
            }
        }

        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (IsSomethingSelected())
            {
                ShowChangeTargetDialogCommand.Execute(TheListView.SelectedItem as TargetVO);
            }
        }

        private bool IsSomethingSelected()
        {
            return TheListView.SelectedItem != null;
        }

        private void UndeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            UndoDelete();
        }

        private void AnalyzeMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsSomethingSelected())
            {
                ShowAnalysisDialogCommand.Execute(TheListView.SelectedItem as TargetVO);
            }
        }

        private void ExportAllTargetsButton_OnClick(object sender, RoutedEventArgs e)
        {
            Model.ExportTargets(Model.Targets.ToList());
        }

        private void ImportTargetsButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowImportFileCommand.Execute("Target");
        }

        private void ExportMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var selected = TheListView.SelectedItems.Cast<TargetVO>().ToList();
            Model.ExportTargets(selected);

        }

        private void ExportAllTargets_OnClick(object sender, RoutedEventArgs e)
        {
            Model.ExportTargets(Model.Targets.ToList());

        }
    }
}
