/*
 * Code-behind for a grid of survey lines that shows the presentation model's SurveyLines, passes
 * each selection to the model for plotting, and turns keys, context menu items and buttons into
 * model calls or application commands. Deletion stores the removed lines in a single undo buffer.
 * Ctrl+Z, an Alt key combination or the Undelete item re-adds those lines through the model, then
 * clears the buffer, so only the most recent deletion can be restored. Column header sorting is
 * mapped onto model sort orders, and renumbering and joining act on the selected lines after a
 * dialog or question.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Views.GPS;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ELREVEX.Views.SurveyLineList
{
    /// <summary>
    /// Interaction logic for SurveyLineListView.xaml
    /// </summary>   
    public partial class SurveyLineListView : UserControl, ISurveyLineListView
    {
        #region Class Variables

        bool IsDragDropEnabled;

        #endregion // Class Variables

        #region Constructor
        
        public SurveyLineListView()
        {
            InitializeComponent();
        }

        #endregion // Constructor

        #region Public Interface
       
        /// <summary>
        /// The setter dereferences value, so it must be non-null, and it feeds the same model to
        /// both DataContext and the grid's items; the getter casts DataContext back.
        /// </summary>
        public ISurveyLineListPresentationModel Model
        {
            get { return (ISurveyLineListPresentationModel)DataContext; }
            set
            {
                DataContext = value;
                TheListView.ItemsSource = value.SurveyLines;
            }
        }

        /// <summary>
        /// Matches by Id rather than by reference, so an equal line from another source still
        /// selects its grid row; items that are not SurveyLineVO are skipped, and if several share
        /// the Id the last one stays selected.
        /// </summary>
        public void SelectLine(SurveyLineVO line)
        {
            foreach(var item in TheListView.Items)
            {
                var itemLine = item as SurveyLineVO;
                if (itemLine != null && itemLine.Id==line.Id)
                {
                    TheListView.SelectedItem = item;
                }
            }
        }
        #endregion // Public Interface

        #region Control EventHandlers

        private void TheListView_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Delete acts only with no modifier held, so Shift+Delete and similar combinations are
            // ignored.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.None && e.Key==Key.Delete)
            {
                DeleteSelected();
            }

         
            // allow ctrl-Z and alt-key undeletes
            if ((e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key==Key.Z) 
                 || (e.KeyboardDevice.Modifiers == ModifierKeys.Alt && e.Key == Key.System))
            {
                UndoDelete();
            }

        }

        /// <summary>
        /// Set to null after an undo, which UndoDelete checks so that a second undo does nothing.
        /// </summary>
        private List<SurveyLineVO> undoList = new List<SurveyLineVO>();

        // delete the selected survey lines
        private void DeleteSelected()
        {
            var selectedList = TheListView.SelectedItems.Cast<SurveyLineVO>().ToList();

            if (selectedList.Count <= 0)
            {
                return;
            }
            // A single line is deleted without asking, while several need an Ok; declining returns
            // before the undo buffer is replaced, so the earlier deletion can still be undone.
            if (selectedList.Count == 1)
            {
                Model.SurveyLineModel.Delete(selectedList[0]);
            } else if (selectedList.Count>0)
            {
                // multiple deletion
                if (User.Ask(Question.DeleteSurveyLines) != ModalMessageBox.Ok)
                {
                    return;
                }
                Model.SurveyLineModel.MultiDelete(selectedList);
            }

            // The undo buffer is replaced only after the lines were actually deleted.
            this.undoList = selectedList;
        }

        /// <summary>
        /// Adds each buffered line back through the model, clears the buffer, and calls Refresh
        /// once after all the adds.
        /// </summary>
        private void UndoDelete()
        {
            if (this.undoList == null) return;
            foreach(var line in this.undoList)
            {
                Model.Add(line);
            }
            this.undoList = null;
            Model.Refresh();
        }
            


        /// <summary>
        /// Fires on every selection change, including a cleared selection, in which case null is
        /// passed to Model.SelectLine.
        /// </summary>
        private void TheListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PlotSelectedItem();
        }

        private void PlotSelectedItem()
        {
            Model.SelectLine(TheListView.SelectedItem as SurveyLineVO);
        }

       
        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (IsSomethingSelected())
            {
                DeleteSelected();
            }
        }
        /// <summary>
        /// Plots the line first, then sends its start position to the go-to-location command.
        /// </summary>
        private void SelectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (IsSomethingSelected())
            {
                PlotSelectedItem();
                var line = TheListView.SelectedItem as SurveyLineVO;
                ViewCommands.GotoLatLonCommand.Execute(line?.StartPosition);
            }
        }
        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (IsSomethingSelected())
            {
                ViewCommands.ShowChangeSurveyLineDialogCommand.Execute(TheListView.SelectedItem as SurveyLineVO);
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

        private void ImportLinesButton_OnClick(object sender, RoutedEventArgs e)
        {
            ViewCommands.ShowImportFileCommand.Execute("Survey Line Marker");
        }

        private void ExportAllLinesButton_OnClick(object sender, RoutedEventArgs e)
        {
          // Exports every line in the model, not only the selected ones.
          this.Model.ExportSurveyLines(this.Model.SurveyLines.ToList());
        }

        /// <summary>
        /// Headers are matched by exact text, and any other column leaves SortOrder as it was; the
        /// event is not marked handled, so the grid's own sorting also runs.
        /// </summary>
        private void TheListView_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            var col = e.Column.Header as string;
            if (col != null)
            {
                switch (col)
                {
                    case "LINE":
                        Model.SortOrder = SurveyLine.SortOrder.Name;
                        break;
                    case "START":
                        Model.SortOrder = SurveyLine.SortOrder.StartTime;
                        break;
                    case "END":
                        Model.SortOrder = SurveyLine.SortOrder.EndTime;
                        break;
                }
            }
        }

        private void LineNumberingButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The null-conditional chain yields a nullable count, and only an actual count of zero
            // shows the message and stops.
            var selectedCount = TheListView?.SelectedItems?.OfType<SurveyLineVO>()?.ToList()?.Count;

            if (selectedCount == 0)
            {
                MessageBox.Show("Please select some lines to renumber");
                return;
            }

            var lcd = new LineCuttingDialog();
            lcd.ShowDialog();

            // A cancelled dialog leaves the lines unchanged; otherwise its prefix and first number
            // are applied to the selected lines in their selection order.
            if (lcd.IsCancelled) return;

            var prefix = lcd.Prefix;
            var firstNumber = lcd.FirstNumber;


            Model.NumberSurveyLines(TheListView.SelectedItems.OfType<SurveyLineVO>().ToList(), prefix, firstNumber);
        }

        private void SplitLinesMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsSomethingSelected())
            {
                // Only the primary selected item is split, even when several rows are selected.
                Model.SplitSelectedLine(TheListView.SelectedItem as SurveyLineVO);
            }
        }

        private void JoinLinesMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsSomethingSelected())
            {
                var yn = User.Ask(Question.JoinSurveyLines);

                // The join runs only when the answer equals true, and it then receives every
                // selected line as a single list.
                if (yn == true)
                {
                    var lines = TheListView.SelectedItems.Cast<SurveyLineVO>().Select(line => line).ToList();
                    SurveyCommands.JoinSurveyLinesCommand.Execute(lines);
                }
            }
        }
        #endregion // Control Event Handlers
    }
}
