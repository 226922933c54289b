/*
 * Window hosting the layback history grid: OK and Apply each run a command on the grid's view
 * model, save or apply respectively, and then close; Reset and Cancel do nothing.
 */
using System.Windows;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Layback;

public partial class LaybackHistoryWindow : Window
   {
   public LaybackHistoryWindow ()
      {
      InitializeComponent();
      }

   public LaybackChangeVO LaybackChange { get; set; }

   private void OKButton_Click (object sender, RoutedEventArgs e)
      {
      // If the grid has no view model nothing is saved, yet the window still closes.
      this.LaybackHistoryGrid.ViewModel?.SaveLaybackHistoryChangesCommand.Execute(null);

      this.Close();
      }

   private void ResetButton_Click (object sender, RoutedEventArgs e)
      {
      }


   private void CancelButton_Click (object sender, RoutedEventArgs e)
      {
      }

   private void ApplyButton_OnClick (object sender, RoutedEventArgs e)
      {
      this.LaybackHistoryGrid.ViewModel?.ApplyLaybackHistoryChangesCommand.Execute(null);

      this.Close();
      }
   }
